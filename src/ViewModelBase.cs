/*
 * Gives view models an optional navigation reference and defines the USB list row, whose key, name
 * and status start as empty strings.
 */
using MvvmHelpers;
using Xamarin.Forms;

namespace SampleBatteryInfo
{
    public class ViewModelBase : BaseViewModel
    {
        protected INavigation Navigation { get; }

        public ViewModelBase(INavigation navigation = null)
        {
            Navigation = navigation;
        }
    }

    public class listDeviceItem
    {
        public string deviceKey { get; set; } = "";
        public string deviceName { get; set; } = "";
        public string deviceStatus { get; set; } = "";
    }
}
