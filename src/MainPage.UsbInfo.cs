/*
 * Builds an HTML report of the attached USB devices whenever a MainViewModel sends USBInfoChanged.
 * For each message it walks the sender's mUSBInfo tree into one HTML string, binds the list view
 * to the sender's lstDevices, and loads the HTML into the WebView children of the list header. A
 * Navigating handler on those WebViews turns taps on device links into calls to the view model's
 * item and permission methods.
 */
using System.ComponentModel;
using System.Net;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using MvvmHelpers;
using System.Linq;

namespace SampleBatteryInfo
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Null until the first message; after that it holds the handler attached last, so the next
        /// message can detach it, and removing null does nothing.
        /// </summary>
        EventHandler<WebNavigatingEventArgs> usbLinkHandler;

        public MainPage(INavigation navigation)
        {            
            InitializeComponent();
            // Reads the sender's mUSBInfo, so GetUSBInfo must set it before it sends the message.
            MessagingCenter.Subscribe<MainViewModel>(this, "USBInfoChanged", (sender) =>
            {
                // Each reported value is HTML-encoded before insertion, so a name containing < or
                // & shows as text instead of markup.
                String tempUSBInfo = @"Device_Count:" + WebUtility.HtmlEncode(sender.mUSBInfo.Device_Count) + @"<br>";

                foreach (deviceinfo device in sender.mUSBInfo.Devices)
                {
                    // The anchor's href is "#item_url_" plus the key, and the handler reads the
                    // key back as the text after the last underscore. For example, key dev1
                    // round-trips, but key a_b comes back as b.
                    tempUSBInfo += @"<h3><a href=""#item_url_" + WebUtility.HtmlEncode(device.DeviceKey) + @""">DeviceKey:" + WebUtility.HtmlEncode(device.DeviceKey) + @"</a></h3>";
                    tempUSBInfo += @"DeviceId:" + WebUtility.HtmlEncode(device.DeviceId) + @"<br>";
                    tempUSBInfo += @"DeviceName:" + WebUtility.HtmlEncode(device.DeviceName) + @"<br>";
                    tempUSBInfo += @"DeviceProtocol:" + WebUtility.HtmlEncode(device.DeviceProtocol) + @"<br>";
                    tempUSBInfo += @"ProductId:" + WebUtility.HtmlEncode(device.ProductId) + @"<br>";
                    tempUSBInfo += @"ProductName:" + WebUtility.HtmlEncode(device.ProductName) + @"<br>";
                    tempUSBInfo += @"SerialNumber:" + WebUtility.HtmlEncode(device.SerialNumber) + @"<br>";
                    tempUSBInfo += @"VendorId:" + WebUtility.HtmlEncode(device.VendorId) + @"<br>";
                    tempUSBInfo += @"Version:" + WebUtility.HtmlEncode(device.Version) + @"<br>";
                    tempUSBInfo += @"Configuration_Count:" + WebUtility.HtmlEncode(device.Configuration_Count) + @"<br>";
                    tempUSBInfo += @"Interface_Count:" + WebUtility.HtmlEncode(device.Interface_Count) + @"<br>";

                    // Each device's interfaces, with their endpoints, come before its
                    // configurations: h3 per device, h4 per interface or configuration, h5 per
                    // endpoint.
                    foreach (interfaceinfo intf in device.Interfaces)
                    {
                        tempUSBInfo += @"<h4>Class:" + WebUtility.HtmlEncode(intf.Class) + @"</h4>";
                        tempUSBInfo += @"Handle:" + WebUtility.HtmlEncode(intf.Handle) + @"<br>";
                        tempUSBInfo += @"Id:" + WebUtility.HtmlEncode(intf.Id) + @"<br>";
                        tempUSBInfo += @"InterfaceClass:" + WebUtility.HtmlEncode(intf.InterfaceClass) + @"<br>";
                        tempUSBInfo += @"InterfaceProtocol:" + WebUtility.HtmlEncode(intf.InterfaceProtocol) + @"<br>";
                        tempUSBInfo += @"Endpoint_Count:" + WebUtility.HtmlEncode(intf.Endpoint_Count) + @"<br>";

                        foreach (endpointinfo ept in intf.Endpoints)
                        {
                            tempUSBInfo += @"<h5>Address:" + WebUtility.HtmlEncode(ept.Address) + @"</h5>";
                            tempUSBInfo += @"Attributes:" + WebUtility.HtmlEncode(ept.Attributes) + @"<br>";
                            tempUSBInfo += @"Handle:" + WebUtility.HtmlEncode(ept.Handle) + @"<br>";
                            tempUSBInfo += @"Direction:" + WebUtility.HtmlEncode(ept.Direction) + @"<br>";
                            tempUSBInfo += @"EndpointNumber:" + WebUtility.HtmlEncode(ept.EndpointNumber) + @"<br>";
                            tempUSBInfo += @"Interval:" + WebUtility.HtmlEncode(ept.Interval) + @"<br>";
                            tempUSBInfo += @"MaxPacketSize:" + WebUtility.HtmlEncode(ept.MaxPacketSize) + @"<br>";
                            tempUSBInfo += @"Type:" + WebUtility.HtmlEncode(ept.Type) + @"<br>";
                        }                        
                    }

                    foreach (configurationinfo conf in device.Configurations)
                    {
                        tempUSBInfo += @"<h4>MaxPower:" + WebUtility.HtmlEncode(conf.MaxPower) + @"</h4>";
                        tempUSBInfo += @"Handle:" + WebUtility.HtmlEncode(conf.Handle) + @"<br>";
                        tempUSBInfo += @"Id:" + WebUtility.HtmlEncode(conf.Id) + @"<br>";
                    }

                }

                // These rows come from GetUSBInfo, which builds them from the same mUSBInfo.
                UsbListView.ItemsSource = sender.lstDevices;
                UsbListView.RefreshAllowed = true;

                if (UsbListView.Header != null)
                {
                    // The header must be a StackLayout; the cast throws InvalidCastException for
                    // any other header type.
                    foreach (var item in ((StackLayout)UsbListView.Header).Children)
                    {
                        if (item is WebView htmlView)
                        {
                            // The handler of the previous message is taken off, so one link tap runs the actions once.
                            htmlView.Navigating -= usbLinkHandler;
                            // The lambda captures sender, so taps act on the view model that sent
                            // this message.
                            usbLinkHandler = (s, e) =>
                            {
                                // Only device anchors are handled; other navigations go through
                                // untouched.
                                if (e.Url.Contains("#item_url_"))
                                {
                                    // Navigation is cancelled on Android and iOS so the fragment
                                    // link does not move the page; Android cancels before the view
                                    // model calls and iOS after them.
                                    if (Device.RuntimePlatform == Device.Android)
                                    {
                                        e.Cancel = true;
                                    }

                                    sender.ExecuteItemTap(e.Url.Split('_').Last());
                                    
                                    // Permission is requested only for keys present in
                                    // arrUSBDevices, the dictionary passed by ref to DeviceList.
                                    if (sender.arrUSBDevices.ContainsKey(e.Url.Split('_').Last()))
                                        sender.ExecutePermissionTap(e.Url.Split('_').Last());

                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        e.Cancel = true;
                                    }
                                }
                            };
                            htmlView.Navigating += usbLinkHandler;
                            // The HTML is loaded after the handler is attached, so links on the
                            // new page go to the new handler.
                            htmlView.Source = new HtmlWebViewSource { Html = tempUSBInfo };
                        }
                    }

                }
                
            });
        }
    }
}
