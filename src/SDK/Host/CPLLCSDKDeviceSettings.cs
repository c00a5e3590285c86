/*
 * What a driver says of itself: its kind, licence, UI title and cover, which prompts its setup
 * shows and their defaults, and whether its applied values are saved. hasUi is true unless a
 * driver says otherwise; isTesting follows the debug switch. It lives beside CPLLCSDKExtension
 * because the drivers that fill it in name this namespace.
 */
namespace SOLNOTEC.SDK.Host
{
    public class CPLLCSDKDeviceSettings
    {
        public bool isExtension;
        public bool isDevice;
        public bool hasUi = true;
        public bool isTesting;
        public string licenseKey;
        public string licenseBundle;
        public bool useSaveState;
        public bool hasActions;
        public bool hasEvents;
        public string coverType;
        public string uiTitle;
        public bool promptScreen;
        public bool promptClick;
        public bool promptFields;
        public bool promptPin;
        public bool promptAuto;
        public bool promptFeedback;
        public bool promptTileOnly;
        public bool promptPolling;
        public bool promptIcons;
        public bool promptTempScale;
        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
        public bool hasAuto;
    }
}
