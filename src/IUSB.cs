/*
 * Defines the platform USB service and the tree it reports. A USBInfo holds devices, and each
 * device holds interfaces with their endpoints, plus configurations. The view model calls
 * DeviceList with its key dictionary by ref, checks each key with IsDeviceGranted, and calls
 * SetDevicePermission when a device link is tapped. MainPage walks the returned tree to build
 * HTML.
 */
using System;
using System.Collections.Generic;

namespace SampleBatteryInfo
{
    public interface IUSB
    {
        /// <summary>
        /// The dictionary is passed by ref, so an implementation may fill it or swap in a new one;
        /// the view model later checks tapped keys against it before asking for permission.
        /// </summary>
        USBInfo DeviceList(ref Dictionary<string, string> devicesList);
        String SetDeviceConfiguration(string strDeviceKey, string ConfigurationId);

        bool IsDeviceGranted(String strDeviceKey);

        String SetDevicePermission(String strDeviceKey);
    }

    public class USBInfo
    {
        /// <summary>
        /// The counts here and in the classes below are strings held apart from their lists, so
        /// nothing in these types ties a count to the list's length.
        /// </summary>
        public string Device_Count { get; set; }
        /// <summary>
        /// Lists start empty rather than null, so MainPage's nested loops run without error over a
        /// device that reports nothing, unless a setter assigns null.
        /// </summary>
        public List<deviceinfo> Devices { get; set; } = new List<deviceinfo>() {};
    }
    public class deviceinfo
    {
        public string DeviceKey { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceProtocol { get; set; }
        public string Version { get; set; }
        public string Configuration_Count { get; set; }
        public string Interface_Count { get; set; }
        public List<interfaceinfo> Interfaces { get; set; } = new List<interfaceinfo>() { };
        public List<configurationinfo> Configurations { get; set; } = new List<configurationinfo>() { };
    }

    public class interfaceinfo
    {
        public String Class { get; set; }
        public String Handle { get; set; }
        public String Id { get; set; }
        public String InterfaceClass { get; set; }
        public String InterfaceProtocol { get; set; }
        public string Endpoint_Count { get; set; }
        public List<endpointinfo> Endpoints { get; set; } = new List<endpointinfo>() { };
    }

    public class endpointinfo
    {
        public String Address { get; set; }
        public String Attributes { get; set; }
        public String Handle { get; set; }
        public String Direction { get; set; }
        public String EndpointNumber { get; set; }
        public String Interval { get; set; }
        public String MaxPacketSize { get; set; }
        public String Type { get; set; }
    }

    public class configurationinfo
    {
        public String MaxPower { get; set; }
        public String Handle { get; set; }
        public String Id { get; set; }

    }
}
