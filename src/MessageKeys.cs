/*
 * Gathers 36 message-name string constants in one static class, so senders and subscribers can
 * share a name instead of repeating a literal. Every value is distinct. None of them is the
 * USBInfoChanged literal that MainPage and MainViewModel use.
 */
namespace SampleBatteryInfo
{
    public static class MessageKeys
    {
        /// <summary>
        /// All values in this group except OnAppear follow the navigate_ pattern.
        /// </summary>
        public const string OnAppear = "OnAppear";
        public const string NavigateToEvent = "navigate_event";
        public const string NavigateToSession = "navigate_session";
        public const string NavigateToSpeaker = "navigate_speaker";
        public const string NavigateToSponsor = "navigate_sponsor";
        public const string NavigateToImage = "navigate_image";
        public const string NavigateLogin = "navigate_login";
        public const string NavigateTutorial = "navigate_tutorial";

        /// <summary>
        /// Values mix snake_case and PascalCase, so code that spells a key by hand must match it as
        /// written, for example ResetPasscode and not reset_passcode.
        /// </summary>
        public const string Error = "error";
        public const string TokenExpired = "token_expired";
        public const string ResetPasscode = "ResetPasscode";


        public const string Connection = "connection";
        public const string PositionChanged = "position_changed";
        public const string LocationServiceChanged = "location_service_changed";
        public const string LoggedIn = "loggedin";
        public const string SkippedLoggIn = "SkippedLoggIn";
        
        /// <summary>
        /// Here the constant name and its value differ: Rate holds navigate_rate, just as Scanned,
        /// Scan and Search below carry the navigate_ prefix.
        /// </summary>
        public const string Rate = "navigate_rate";
        public const string Loggedout = "loggedout";

        public const string Message = "message";
        public const string Question = "question";
        public const string Choice = "choice";

        public const string Scanned = "navigate_scanned";

        public const string Scan = "navigate_scan";
        public const string FilterChanged = "filter_changed";

        public const string Notification = "notification";

        public const string ShowMenu = "ShowMenu";
        public const string ShowPay = "ShowPay";
        public const string ShowHome = "ShowHome";

        public const string UpdateNotificationCount = "UpdateNotificationCount";

        public const string SetBarHeight = "SetBarHeight";

        public const string Search = "navigate_search";

        public const string HideMenu = "HideMenu";
        public const string ReloadCategories = "ReloadCategories";

        public const string CheckNotificationParam = "CheckNotificationParam";

        public const string ImageUpdated = "ImageUpdated";
        public const string SortingChanged = "SortingChanged";
    }
}
