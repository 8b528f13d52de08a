using FormsToolkit;
using Xamarin.Forms;

namespace SampleBatteryInfo
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();
        }

        //the page reads the battery again when the app comes back
        protected override void OnResume()
        {
            MessagingService.Current.SendMessage(MessageKeys.OnAppear);
        }
    }
}
