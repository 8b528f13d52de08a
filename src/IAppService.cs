/*
 * Platform contract for setting screen brightness; the view model stores the returned float to
 * restore later.
 */
namespace SampleBatteryInfo
{
    public interface IAppService
    {
        float SetBrightness(float factor);
    }
}
