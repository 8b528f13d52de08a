// Replacement for the Xam.Plugin.Battery package (not served here): CrossBattery.Current with the readings
// the app takes on iOS. The phone head plugs its battery in.
using Plugin.Battery.Abstractions;

namespace Plugin.Battery
{
    public static class CrossBattery
    {
        public static IBattery Current { get; set; }
    }
}

namespace Plugin.Battery.Abstractions
{
    public enum BatteryStatus { Charging, Discharging, Full, NotCharging, Unknown }

    public enum PowerSource { Battery, Ac, Usb, Wireless, Other }

    public interface IBattery
    {
        int RemainingChargePercent { get; }
        BatteryStatus Status { get; }
        PowerSource PowerSource { get; }
    }
}
