using MvvmHelpers;
using Plugin.Battery;
using Xamarin.Essentials;
using System;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;


namespace SampleBatteryInfo
{
    public class MainViewModel : ViewModelBase
    {
        public USBInfo mUSBInfo { get; set; }

        public Dictionary<string, string> arrUSBDevices = new Dictionary<string, string>() { };

        /// <summary>
        /// Brightness to restore when full brightness is switched off; used only if the switch is
        /// cleared before ever being set.
        /// </summary>
        float OldBrightness = 0.3f;


        ObservableCollection<listDeviceItem> m_lstDevices;

        public ObservableCollection<listDeviceItem> lstDevices
        {
            get { return m_lstDevices; }
            set { SetProperty(ref m_lstDevices, value); }
        }

        volatile bool StartVibrate = false;
        volatile Thread mThread;

        /// <summary>
        /// Setting true saves the current brightness and forces full brightness; setting false
        /// restores the saved value.
        /// </summary>
        public bool _IsBrightnessChecked = false;
        public bool IsBrightnessChecked
        {
            get { return _IsBrightnessChecked; }
            set
            {
                SetProperty(ref _IsBrightnessChecked, value);
                if (_IsBrightnessChecked)
                {
                    // A missing service implementation makes the next line throw.
                    IAppService appservice = DependencyService.Get<IAppService>(); // returns `null` on GTK & WPF
                    OldBrightness = appservice.SetBrightness(1);
                }
                else
                {
                    IAppService appservice = DependencyService.Get<IAppService>(); // returns `null` on GTK & WPF
                    appservice.SetBrightness(OldBrightness);
                }
            }
        }

        public bool _IsTorchlightChecked = false;
        public bool IsTorchlightChecked {
            get { return _IsTorchlightChecked; }
            set
            {
                SetProperty(ref _IsTorchlightChecked, value);
                if (_IsTorchlightChecked)
                {
                    // TurnOnAsync is not awaited, so failures raised after its first await do not
                    // reach these handlers.
                    try
                    {
                        Xamarin.Essentials.Flashlight.TurnOnAsync();
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        // Handle not supported on device exception
                    }
                    catch (PermissionException pEx)
                    {
                        // Handle permission exception
                    }
                    catch (Exception ex)
                    {
                        // Unable to turn on/off flashlight
                    }
                }
                else
                {
                    // Not awaited and not wrapped, so a failure here goes unobserved.
                    Xamarin.Essentials.Flashlight.TurnOffAsync();
                }
            }

        }

        public bool _IsVibrateChecked = false;
        public bool IsVibrateChecked {
            get { return _IsVibrateChecked; }
            set
            {
                SetProperty(ref _IsVibrateChecked, value);
                if (_IsVibrateChecked)
                {
                    // Each switch to true starts a new thread; a loop still running from before
                    // sees that it is no longer mThread and ends.
                    StartVibrate = true;
                    mThread = new Thread(new ThreadStart(this.VibrateLoop));
                    mThread.Start();
                }
                else
                {
                    StartVibrate = false;
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and vibrates once a second until StartVibrate turns false or a
        /// newer loop starts; both are read at most one second late.
        /// </summary>
        void VibrateLoop()
        {
            while (StartVibrate && mThread == Thread.CurrentThread)
            {
                try
                {
                    Vibration.Vibrate();
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    // Feature not supported on device
                }
                catch (PermissionException pEx)
                {
                    // Permission not granted
                }
                catch (Exception ex)
                {
                    // Unable to turn on / off
                }
                Thread.Sleep(1000);
            }
        }

        public ICommand CommandItemTap => cmdItemTap ?? (cmdItemTap = new Command(async (p) => await ExecuteItemTap(p as string)));
        ICommand cmdItemTap;

        public ICommand CommandPermissionTap => cmdPermissionTap ?? (cmdPermissionTap = new Command(async (p) => await ExecutePermissionTap(p as string)));
        ICommand cmdPermissionTap;

        public async Task<bool> ExecuteItemTap(string id)
        {
            bool IsAttached = false;

            try
            {
                // Throws KeyNotFoundException for an unknown key, which the catch below turns into false.
                _ = arrUSBDevices[id];

                foreach (deviceinfo item in mUSBInfo.Devices)
                    if (item.DeviceKey == id)
                    {
                        IsAttached = true;
                        break;
                    }
            }
            catch (Exception)
            {
                IsAttached = false;
            }

            return IsAttached;
        }

        /// <summary>
        /// Lists the attached devices with their permission status, then sends USBInfoChanged.
        /// </summary>
        public void GetUSBInfo()
        {
            IUSB usbServices = DependencyService.Get<IUSB>(); // returns `null` on GTK & WPF

            mUSBInfo = usbServices.DeviceList(ref arrUSBDevices);
            var devices = new ObservableCollection<listDeviceItem>();
            foreach (deviceinfo device in mUSBInfo.Devices)
                devices.Add(new listDeviceItem
                {
                    deviceKey = device.DeviceKey,
                    deviceName = device.DeviceName,
                    deviceStatus = usbServices.IsDeviceGranted(device.DeviceKey) ? "granted" : "not granted"
                });
            lstDevices = devices;
            MessagingCenter.Send(this, "USBInfoChanged");
        }

        public async Task<bool> ExecutePermissionTap(string id)
        {
            IUSB usbServices = DependencyService.Get<IUSB>(); // returns `null` on GTK & WPF

            // Throws NullReferenceException when no IUSB implementation is registered.
            usbServices.SetDevicePermission(id);

            return true;
        }
        public object Flashlight { get; private set; }

        public MainViewModel(INavigation navigation) : base(navigation)
        {

        }

        public string USBDataText
        {
            get { return mUSBDataText; }
            set { SetProperty(ref mUSBDataText, value); }
        }

        string mUSBDataText = "";
    }
}
