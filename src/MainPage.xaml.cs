/*
 * Shows battery readings and the device's IPv4 address on a page, and serves the same readings as
 * JSON over HTTP on port 5899 so another app on the network can read them. The constructor wires
 * the refresh button, looks up the address, starts the listener, and subscribes to an app-wide
 * appear message. GetBatteryInfo is the single place that fills the labels, called by the button,
 * the appear paths and each /battery request. On Android readings come from an IBattery dependency
 * service; on iOS they come from CrossBattery, which gives no temperature, current or voltage.
 */
using ISimpleHttpListener.Rx.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SimpleHttpListener.Rx.Extension;
using SimpleHttpListener.Rx.Model;
using SimpleHttpListener.Rx.Service;
using Plugin.Battery;

using Newtonsoft.Json;
using FormsToolkit;

using System.Threading;
using ISimpleHttpListener.Rx.Enum;
using Xamarin.Essentials;

namespace SampleBatteryInfo
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// View model kept so the appear message handler and OnAppearing can call GetUSBInfo on it.
        /// </summary>
        MainViewModel vm;

        /// <summary>
        /// The chained one-argument constructor runs before this body.
        /// </summary>
        public MainPage() : this(null)
        {
            // The view model gets this page's Navigation and also becomes the binding source for
            // the XAML.
            BindingContext = vm = new MainViewModel(Navigation);

            //get battery info
            getBatteryButton.Clicked += (sender, args) =>
            {
                GetBatteryInfo();
            };

            //for battery monitoring update
            String myIP = "";
            try
            {
                myIP = GetIPAddress();
            }
            catch (Exception)
            {
            }
            // The label tells the user which address the other app should connect to.
            MyIPAddress.Text = "For more detail analysis, please enter the following IP address in BRIVATRA Power Test App:" +
                "\n\n" + myIP + "\n" +
                "\n\nFor more information about BRIVATRA Power Suite Pro, please download the software at:" +
                "\n\nhttps://jalviria.example/download-center/";

            // Only the host part of this string is used; the port is fixed inside
            // StartBatteryService.
            StartBatteryService("http://" + myIP);

            //for MainPage appear. Solution for android battery info doesn't update
            MessagingService.Current.Unsubscribe(MessageKeys.OnAppear);
            // Unsubscribing first keeps at most one handler per key through this pair of calls, so
            // a rebuilt page does not refresh twice for one message.
            MessagingService.Current.Subscribe(MessageKeys.OnAppear,
                (s) =>
                {
                    GetBatteryInfo();
                    vm.GetUSBInfo();
                });
        }

        void GetBatteryInfo()
        {
            try
            {
                // Label changes must happen on the UI thread, and this method is also called from
                // request handling on the listener's thread. The block runs later, so exceptions
                // thrown inside it are not caught by the surrounding try.
                Device.BeginInvokeOnMainThread(() =>
                {
                    String chargeType="";
                    String remainingLevel = "";
                    String status = "";
                    String temperature = "";
                    String cur = "";
                    String vol = "";

                    // On any other platform all six strings stay empty, so labels show just their
                    // prefixes.
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            chargeType = DependencyService.Get<IBattery>().PowerSource.ToString();
                            remainingLevel = DependencyService.Get<IBattery>().RemainingChargePercent.ToString();
                            status = DependencyService.Get<IBattery>().Status.ToString();
                            temperature = DependencyService.Get<IBattery>().Temperature.ToString();
                            cur = DependencyService.Get<IBattery>().CurrentNow.ToString();
                            vol = DependencyService.Get<IBattery>().VoltageNow.ToString();
                            break;
                        case "iOS":
                            chargeType = CrossBattery.Current.PowerSource.ToString();
                            remainingLevel = CrossBattery.Current.RemainingChargePercent.ToString();
                            status = CrossBattery.Current.Status.ToString();
                            temperature = "N/A";
                            cur = "N/A";
                            vol = "N/A";
                            // These labels are hidden here and nothing in this class makes them
                            // visible again.
                            batteryTemperature.IsVisible = false;
                            batteryCurrent.IsVisible = false;
                            batteryVoltage.IsVisible = false;
                            break;
                    }

                    batteryLevel.Text = "Level: " + remainingLevel;
                    batteryStatus.Text = "Status: " + status;
                    batteryChargeType.Text = "ChargeType: " + chargeType;
                    batteryTemperature.Text = "Temperature: " + temperature;
                    batteryCurrent.Text = "Current (mA): " + cur;
                    batteryVoltage.Text = "Voltage (mV): " + vol;
                });
            }
            catch (Exception)
            {
            }
        }

        //Refresh battery info when page do appear
        protected override void OnAppearing()
        {
            // Calls the same pair of refreshes as the appear message handler in the constructor.
            base.OnAppearing();
            GetBatteryInfo();
            vm.GetUSBInfo();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        //Return IP address  
        protected string GetIPAddress()
        {
            // Platform check:
            // Android => "Android"
            // iOS => "iOS"
            if (Device.RuntimePlatform == "Android")
            {// Android Device

                // FirstOrDefault yields null when the host has no IPv4 entry, and ToString on it
                // then throws; the constructor's catch absorbs that.
                return Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
            else if (Device.RuntimePlatform == "iOS")
            {// iOS Device

                // Uses the first IPv4 unicast address of the interface named "en0"; First throws
                // if that interface or an IPv4 address is absent.
                return NetworkInterface.GetAllNetworkInterfaces().Where(x => x.Name.Equals("en0")).First().GetIPProperties().UnicastAddresses.
                    Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).First().Address.ToString();

            }
            else
            {// Other platforms
                return null;
            }
        }


        private void StartBatteryService(String IP = "http://localhost")
        {
            try { 
            var host = new Uri(IP);
            // Only the host name from the URI is converted to the address the listener binds to.
            var ipAddress = host.Host.GetIPv4Address();
                var port = 5899;

            var tcpListener = new TcpListener(ipAddress, port);
            // Turning off exclusive use lets other sockets share this address and port.
            tcpListener.ExclusiveAddressUse = false;
            var httpSender = new HttpSender();

            var cts = new CancellationTokenSource();

            // Each request's reply is built by SendResponseAsync, and Concat sends replies
            // strictly one at a time in arrival order, so a slow reply delays every later client.
            // A reply that fails (a client gone mid-response) is printed and the later ones still go out.
            tcpListener.ToHttpListenerObservable(cts.Token)
                .Do(r =>
                {
                    // Logs the caller's endpoint before its reply is built.
                    Console.WriteLine($"Remote Address: {r.RemoteIpEndPoint.Address}");
                    Console.WriteLine($"Remote Port: {r.RemoteIpEndPoint.Port}");
                    Console.WriteLine($"--------------***-------------");
                })
                .Select(r => Observable.FromAsync(() => SendResponseAsync(r, httpSender))
                    .Catch((Exception ex) => { Console.WriteLine($"Exception: {ex}"); return Observable.Empty<Unit>(); }))
                .Concat()
                .Subscribe(
                    r => Console.WriteLine($"Reply sent."),
                    ex => Console.WriteLine($"Exception: {ex}"),
                    () => Console.WriteLine("Completed."));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only requests of type TCP get a reply; any other type completes without sending
        /// anything.
        /// </summary>
        private async Task SendResponseAsync(IHttpRequestResponse request, HttpSender httpSender)
        {
            if (request.RequestType == RequestType.TCP)
            {
                string responseBody = "";
                HttpResponse response;
                // Paths match exactly and case-sensitively, so "/Battery" falls to the default
                // branch and gets "Invalid path".
                switch (request.Path)
                {
                    case "/battery":
                    case "/battery/":
                        switch (Device.RuntimePlatform)
                        {
                            case "Android":

                                // The object returned by the Android service is serialized as is,
                                // so its property names become the JSON keys.
                                responseBody = JsonConvert.SerializeObject(DependencyService.Get<IBattery>().getBatteryInfo());


                                // Wraps the data in an envelope, giving
                                // {"status":"OK","data":{...}}.
                                responseBody = "{\"status\":\"OK\"" + ",\"data\":" + responseBody + "}";
                                break;
                            case "iOS":

                                String chargeTypeiOS = CrossBattery.Current.PowerSource.ToString();
                                String remainingLeveliOS = CrossBattery.Current.RemainingChargePercent.ToString();
                                String statusiOS = CrossBattery.Current.Status.ToString();


                                // iOS fills the same shape as Android, with "N/A" temperature and
                                // empty current and voltage.
                                responseBody = JsonConvert.SerializeObject(new BatteryInfo
                                {
                                    Temperature = "N/A",
                                    RemainingChargePercent = remainingLeveliOS ?? "",
                                    Status = statusiOS,
                                    PowerSource = chargeTypeiOS,
                                    CurrentNow = "",
                                    VoltageNow = ""
                                });
                                responseBody = "{\"status\":\"OK\"" + ",\"data\":" + responseBody + "}";

                                break;
                        }
                        // Queues a label refresh so the screen matches what was just sent.
                        GetBatteryInfo();
                        break;
                    case "":
                    case "/":
                        // The data value is a quoted JSON string, so the envelope stays valid
                        // JSON.
                        responseBody = "\"Please select path\"";
                        responseBody = "{\"status\":\"error\"" + ",\"data\":" + responseBody + "}";
                        break;
                    default:
                        responseBody = "\"Invalid path\"";
                        responseBody = "{\"status\":\"error\"" + ",\"data\":" + responseBody + "}";

                        break;
                }


                // The JSON sits inside an HTML body, so a client must remove the tags before
                // parsing it.
                var sendResponseBody = "<html>\r\n" +
                                                    "<body>\r\n" +
                                                    responseBody + "\r\n" +
                                                    "</body>\r\n" +
                                                    "</html>";

                // The HTTP status is 200 for every path; errors are told apart only by the
                // "status" field in the body.
                response = new HttpResponse
                {
                    StatusCode = (int)HttpStatusCode.OK,
                    ResponseReason = HttpStatusCode.OK.ToString(),
                    Headers = new Dictionary<string, string>
                    {
                        {"Date", DateTime.UtcNow.ToString("r")},
                        {"Content-Type", "text/html; charset=UTF-8"}
                    },
                    Body = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sendResponseBody))
                };

                // The continuation does not need the captured context, since nothing after the
                // send touches the UI.
                await httpSender.SendTcpResponseAsync(request, response).ConfigureAwait(false);
            }
        }
    }
}
