// Stand-in for the platform half of Xamarin.Essentials that a phone head brings (the served package's
// netstandard assembly throws for these): the members the app calls, acting on the stand-in phone's
// torch and vibrator. The app compiles against the served package; the stand-in phone loads this one.
using System;
using System.Threading;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Flashlight
    {
        public static Task TurnOnAsync()
        {
            Hardware.TorchOn = true;
            return Task.CompletedTask;
        }

        public static Task TurnOffAsync()
        {
            Hardware.TorchOn = false;
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => Interlocked.Increment(ref Hardware.Vibrations);
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class PermissionException : UnauthorizedAccessException { }
}

namespace Phone
{
    /// <summary>The stand-in phone's hardware: its screen's brightness, its torch, its vibrator and the USB permission dialogs it showed.</summary>
    public static class Hardware
    {
        public static float Brightness;
        public static bool TorchOn;
        public static int Vibrations;
        public static int UsbPermissionDialogs;
    }
}
