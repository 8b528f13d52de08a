// The stand-in phone: plays the part of the app's Android or iOS head. It starts Xamarin.Forms on a stand-in
// platform, registers the phone's stand-in services, starts the app and shows its page as text; each line
// typed taps what it names (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Plugin.Battery;
using SampleBatteryInfo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Program
    {
        /// <summary>The phone's state, read afresh at every reading from PHONE_FILE, else stubs/Phone/phone.json.</summary>
        public static JObject State => JObject.Parse(File.ReadAllText(
            Environment.GetEnvironmentVariable("PHONE_FILE") ?? Path.Combine("stubs", "Phone", "phone.json")));

        public static void Main()
        {
            var app = Start();
            Console.WriteLine(Screen(app));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Type(app, line))
                    Console.WriteLine($"Found nothing to tap: {line}");
                Console.WriteLine(Screen(app));
            }
            Environment.Exit(0);
        }

        public static App Start()
        {
            var platform = new Platform();
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            var battery = new Battery();
            DependencyService.RegisterSingleton<IBattery>(battery);
            CrossBattery.Current = battery;
            DependencyService.RegisterSingleton<IAppService>(new AppService());
            DependencyService.RegisterSingleton<IUSB>(new Usb());
            Hardware.Brightness = (float)State["Brightness"];

            var app = new App();
            app.SendStart();
            // A real head shows the page through a renderer that raises Appearing. Nothing is
            // rendered here, so Start sends Appearing by hand, once.
            app.MainPage.SendAppearing();
            return app;
        }

        /// <summary>The page as text: what is visible on it, then what the hardware did.</summary>
        public static string Screen(App app)
        {
            var screen = new StringBuilder();
            foreach (var element in Elements(app.MainPage))
                switch (element)
                {
                    case Label label when !(label.Parent is Layout<View> layout && layout.Children.Any(view => view is CheckBox)):
                        screen.AppendLine(label.Text);
                        break;
                    case CheckBox box:
                        screen.AppendLine($"[{(box.IsChecked ? "x" : " ")}] {Caption(box)}");
                        break;
                    case Button button:
                        screen.AppendLine($"({button.Text})");
                        break;
                    case WebView web:
                        screen.AppendLine((web.Source as HtmlWebViewSource)?.Html);
                        break;
                    case TextCell row:
                        screen.AppendLine($"USB: {row.Text} - {row.Detail}");
                        break;
                }
            return screen.Append($"Brightness {Hardware.Brightness}, torch {(Hardware.TorchOn ? "on" : "off")}, vibrations {Hardware.Vibrations}").ToString();
        }

        /// <summary>Taps what the line names; false when nothing on the page fits.</summary>
        public static bool Type(App app, string line)
        {
            if (line == "resume")
                app.SendResume();
            else if (line != "")
                return Elements(app.MainPage).ToList().Any(element => Tap(element, line));
            return true;
        }

        static bool Tap(Element element, string line)
        {
            switch (element)
            {
                case Button button when button.Text == line:
                    button.SendClicked();
                    return true;
                case CheckBox box when Caption(box) == line:
                    box.IsChecked = !box.IsChecked;
                    return true;
                case TextCell row when row.Text == line:
                    var list = (ListView)row.Parent;
                    ((IListViewController)list).NotifyRowTapped(list.TemplatedItems.IndexOf(row), row);
                    return true;
                case WebView web when line.StartsWith("#"):
                    ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, line));
                    return true;
            }
            return false;
        }

        static string Caption(CheckBox box) => ((Layout<View>)box.Parent).Children.OfType<Label>().First().Text;

        static IEnumerable<Element> Elements(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            var children = element is ListView list
                ? new Element[] { list.HeaderElement }.Concat(list.TemplatedItems)
                : ((IElementController)element).LogicalChildren;
            foreach (var child in children)
                foreach (var descendant in Elements(child))
                    yield return descendant;
        }
    }
}
