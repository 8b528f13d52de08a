/*
 * Describes a battery source. It gives typed charge, status and power-source values, string
 * readings for temperature, current and voltage, and a BatteryInfo snapshot.
 */
using System;

namespace SampleBatteryInfo
{
    public enum PowerSource
    {
        Battery,
        Ac,
        Usb,
        Wireless,
        Other
    }

    public enum BatteryStatus
    {
        Charging,
        Discharging,
        Full,
        NotCharging,
        Unknown
    }

    public interface IBattery
    {
        int RemainingChargePercent { get; }
        
        BatteryStatus Status { get; }

        PowerSource PowerSource { get; }

        String Temperature { get; }

        String CurrentNow { get; }

        String VoltageNow { get; }

        BatteryInfo getBatteryInfo();

    }

    /// <summary>
    /// Every field is a string, including the percent, status and power source, so the snapshot
    /// carries text rather than the int and enum values of IBattery.
    /// </summary>
    public class BatteryInfo
    {
        public string RemainingChargePercent { get; set; }
        public string Status { get; set; }
        public string PowerSource { get; set; }
        public string Temperature { get; set; }
        public string CurrentNow { get; set; }
        public string VoltageNow { get; set; }
    }
}
