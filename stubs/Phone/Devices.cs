// Stand-ins for the phone's services that its head registers: the battery (also answering for CrossBattery
// on iOS), the screen's brightness and the USB host. Their readings come from the phone file.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SampleBatteryInfo;
using Ios = Plugin.Battery.Abstractions;

namespace Phone
{
    class Battery : IBattery, Ios.IBattery
    {
        static JToken Reading => Program.State["Battery"];

        public int RemainingChargePercent => (int)Reading["RemainingChargePercent"];

        public BatteryStatus Status => Reading["Status"].ToObject<BatteryStatus>();

        public PowerSource PowerSource => Reading["PowerSource"].ToObject<PowerSource>();

        public string Temperature => (string)Reading["Temperature"];

        public string CurrentNow => (string)Reading["CurrentNow"];

        public string VoltageNow => (string)Reading["VoltageNow"];

        public BatteryInfo getBatteryInfo() => Reading.ToObject<BatteryInfo>();

        Ios.BatteryStatus Ios.IBattery.Status => Reading["Status"].ToObject<Ios.BatteryStatus>();

        Ios.PowerSource Ios.IBattery.PowerSource => Reading["PowerSource"].ToObject<Ios.PowerSource>();
    }

    class AppService : IAppService
    {
        public float SetBrightness(float factor)
        {
            var before = Hardware.Brightness;
            Hardware.Brightness = factor;
            return before;
        }
    }

    /// <summary>The USB host: the user accepts every permission dialog at once; granted keys are kept in memory.</summary>
    class Usb : IUSB
    {
        readonly HashSet<string> granted = new HashSet<string>();

        static List<deviceinfo> Attached => Program.State["UsbDevices"].ToObject<List<deviceinfo>>();

        public USBInfo DeviceList(ref Dictionary<string, string> devicesList)
        {
            var devices = Attached;
            devicesList.Clear();
            foreach (var device in devices)
                devicesList[device.DeviceKey] = device.DeviceName;
            return new USBInfo { Device_Count = devices.Count.ToString(), Devices = devices };
        }

        public string SetDeviceConfiguration(string strDeviceKey, string ConfigurationId) =>
            Attached.Any(device => device.DeviceKey == strDeviceKey) ? ConfigurationId : null;

        public bool IsDeviceGranted(string strDeviceKey) => granted.Contains(strDeviceKey);

        public string SetDevicePermission(string strDeviceKey)
        {
            Hardware.UsbPermissionDialogs++;
            granted.Add(strDeviceKey);
            return strDeviceKey;
        }
    }
}
