using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using SampleBatteryInfo;
using Xunit;
using Program = Phone.Program;

// The app as the stand-in phone starts it, once per process (the service's port is fixed), on a phone file
// written here.
public class PhoneTests
{
    /// <summary>
    /// Static initializers run in textual order, so PhoneFile exists before Start uses it. Swapping
    /// these two lines would start the app with a null path.
    /// </summary>
    static readonly string PhoneFile = Path.GetTempFileName();
    static readonly App App = Start();

    static App Start()
    {
        Environment.SetEnvironmentVariable("PHONE_FILE", PhoneFile);
        // The file must hold readings before Program.Start, which reads Brightness from it and
        // shows the page, and the page reads the battery.
        WritePhone(50);
        return Program.Start();
    }

    /// <summary>
    /// Status and PowerSource are written as names, which Battery turns back into enums through
    /// ToObject. A key such as "021" gives the DeviceKey /dev/bus/usb/001/021 and the DeviceName
    /// "Device 021".
    /// </summary>
    static void WritePhone(int level, params string[] usbKeys) => File.WriteAllText(PhoneFile, JsonConvert.SerializeObject(new
    {
        Battery = new { RemainingChargePercent = level, Status = "Charging", PowerSource = "Usb", Temperature = "30.5", CurrentNow = "512", VoltageNow = "4105" },
        Brightness = 0.25,
        UsbDevices = usbKeys.Select(key => new
        {
            DeviceKey = "/dev/bus/usb/001/" + key,
            DeviceName = "Device " + key,
            Interfaces = new[] { new { Class = "HID", Endpoints = new[] { new { Address = "129" } } } },
            Configurations = new[] { new { MaxPower = "100" } }
        })
    }));

    static string Type(string line)
    {
        // Uses the line as the failure message, so a test fails when nothing on the page matches
        // what it taps.
        Assert.True(Program.Type(App, line), line);
        return Program.Screen(App);
    }

    /// <summary>
    /// Takes the first dotted quad that stands alone on a screen line. If there is none, Groups[1]
    /// is empty and the request in Get fails.
    /// </summary>
    static string Host => Regex.Match(Program.Screen(App), @"\n(\d+\.\d+\.\d+\.\d+)\n").Groups[1].Value;

    static string Get(string path) => new HttpClient().GetStringAsync($"http://{Host}:5899{path}").Result;

    [Fact]
    public void ReadingsShowWhenThePageAppears()
    {
        // Sending Disappearing and then Appearing around the rewrite means the page's reading must
        // show 11, which comes from the file rather than the value written at start.
        App.MainPage.SendDisappearing();
        WritePhone(11);
        App.MainPage.SendAppearing();
        var screen = Program.Screen(App);
        foreach (var label in new[] { "Level: 11", "Status: Charging", "ChargeType: Usb", "Temperature: 30.5", "Current (mA): 512", "Voltage (mV): 4105" })
            Assert.Contains(label + "\n", screen);
    }

    [Fact]
    public void GetBatteryInfoReadsAgain()
    {
        WritePhone(22);
        Assert.Contains("Level: 22\n", Type("Get Battery Info"));
    }

    [Fact]
    public void ResumeReadsAgain()
    {
        WritePhone(33);
        Assert.Contains("Level: 33\n", Type("resume"));
    }

    [Fact]
    public void OnIosReadingsComeFromCrossBatteryWithoutTemperatureCurrentVoltage()
    {
        var iosFile = Path.GetTempFileName();
        // The child process reads this copy, so later writes to the shared file do not change what
        // it sees.
        File.Copy(PhoneFile, iosFile, true);
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["PHONE_PLATFORM"] = "iOS";
        start.Environment["PHONE_FILE"] = iosFile;
        using var phone = Process.Start(start);
        // Closing stdin makes the child's Console.ReadLine return null. Main then exits after
        // printing the first screen, and ReadToEnd returns only that screen.
        phone.StandardInput.Close();
        var screen = phone.StandardOutput.ReadToEnd();
        Assert.Contains("Status: Charging\n", screen);
        Assert.Contains("ChargeType: Usb\n", screen);
        Assert.DoesNotContain("Temperature:", screen);
        Assert.DoesNotContain("Current (mA):", screen);
        Assert.DoesNotContain("Voltage (mV):", screen);
    }

    [Fact]
    public void IpLabelShowsTheAddressWithItsInstructions() =>
        Assert.Matches(@"IP address in BRIVATRA Power Test App:\n\n\d+\.\d+\.\d+\.\d+\n", Program.Screen(App));

    [Fact]
    public void ServiceAnswersTheReadingsAndRefreshesTheLabels()
    {
        WritePhone(44);
        // Clients that reset their connection while the request is read, and while its reply is sent.
        foreach (var (request, wait) in new[] { ("GET /batt", 300), ("GET /battery HTTP/1.1\r\n\r\n", 0) })
        {
            // A zero linger makes Dispose send a reset. "GET /batt" has no line end, so the reset
            // arrives while the listener is still reading the request. The full request is reset
            // at once, so the reset arrives while the reply is being written.
            using var client = new Socket(SocketType.Stream, ProtocolType.Tcp) { LingerState = new LingerOption(true, 0) };
            client.Connect(Host, 5899);
            client.Send(Encoding.ASCII.GetBytes(request));
            Thread.Sleep(wait);
        }
        // Checks that the service still answers after both resets. The reply gives every reading
        // as a JSON string.
        Assert.Contains("{\"status\":\"OK\",\"data\":{\"RemainingChargePercent\":\"44\",\"Status\":\"Charging\",\"PowerSource\":\"Usb\",\"Temperature\":\"30.5\",\"CurrentNow\":\"512\",\"VoltageNow\":\"4105\"}}", Get("/battery"));
        Assert.Contains("Level: 44\n", Program.Screen(App));
    }

    [Fact]
    public void ServiceAnswersAnErrorForNoPathAndAnUnknownPath()
    {
        Assert.Contains("{\"status\":\"error\",\"data\":\"Please select path\"}", Get("/"));
        Assert.Contains("{\"status\":\"error\",\"data\":\"Invalid path\"}", Get("/nothing"));
    }

    [Fact]
    public void MaxBrightnessSetsOneAndRestoresTheBrightnessBefore()
    {
        Assert.Contains("Brightness 1,", Type("Max Brightness"));
        // The second tap restores the 0.25 that Start read from the file.
        Assert.Contains("Brightness 0.25,", Type("Max Brightness"));
    }

    [Fact]
    public void TorchlightTurnsOnAndOff()
    {
        Assert.Contains("torch on", Type("Turn On Torchlight"));
        Assert.Contains("torch off", Type("Turn On Torchlight"));
    }

    [Fact]
    public void VibrationRepeatsWhileCheckedAndStopsWhenUnchecked()
    {
        int before = Phone.Hardware.Vibrations;
        Type("Enable Vibration");
        Thread.Sleep(1500);
        // Both counts are differences from the shared counter, because other tests also vibrate.
        Assert.True(Phone.Hardware.Vibrations - before >= 2);
        Type("Enable Vibration");
        Thread.Sleep(1100);
        // The count taken 1.1 s after unchecking must stay the same for another 1.2 s.
        int stopped = Phone.Hardware.Vibrations;
        Thread.Sleep(1200);
        Assert.Equal(stopped, Phone.Hardware.Vibrations);
    }

    [Fact]
    public void UsbDevicesAreListedInTheHtmlAndTheRows()
    {
        WritePhone(50, "021");
        var screen = Type("resume");
        Assert.Contains("Device_Count:1<br><h3><a href=\"#item_url_/dev/bus/usb/001/021\">DeviceKey:/dev/bus/usb/001/021</a></h3>", screen);
        Assert.Contains("<h4>Class:HID</h4>", screen);
        Assert.Contains("<h5>Address:129</h5>", screen);
        Assert.Contains("<h4>MaxPower:100</h4>", screen);
        Assert.Contains("USB: Device 021 - not granted\n", screen);
    }

    [Fact]
    public void TappingARowOrALinkGrantsThatDeviceAndAnUnattachedKeyNothing()
    {
        WritePhone(50, "031", "032");
        Type("resume");
        Type("resume");
        // The dialog counter is shared across tests, so only the increase is compared.
        int dialogs = Phone.Hardware.UsbPermissionDialogs;
        Type("Device 031");
        Type("#item_url_/dev/bus/usb/001/032");
        // Key 033 is not attached yet. The assertions below expect this tap to open no dialog and
        // to leave 033 ungranted once it is attached.
        Type("#item_url_/dev/bus/usb/001/033");
        Assert.Equal(dialogs + 2, Phone.Hardware.UsbPermissionDialogs);
        WritePhone(50, "031", "032", "033");
        var screen = Type("resume");
        Assert.Contains("USB: Device 031 - granted\n", screen);
        Assert.Contains("USB: Device 032 - granted\n", screen);
        Assert.Contains("USB: Device 033 - not granted\n", screen);
    }
}
