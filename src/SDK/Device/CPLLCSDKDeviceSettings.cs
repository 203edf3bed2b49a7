/*
 * Plain fields an extension fills in to describe itself and its tile. Among the lists, isTcp with
 * defHost and defPort adds host and port attributes, hasActions and hasEvents decide whether
 * actions and events are registered, and coverType sets the cover of button lists.
 */
namespace SOLNOTEC.SDK.Device {
    /// <summary>
    /// What an extension tells the host about itself and how its tile is drawn.
    /// </summary>
    public class CPLLCSDKDeviceSettings {
        //Basic
        public bool isExtension;
        public string licenseKey;
        public string licenseBundle;
        public bool isDevice;
        public bool hasActions;
        public bool hasEvents;
        public bool isTcp;
        public string defHost;
        public int defPort;

        //UITile
        public string ui;
        public string coverType;
        public string uiTitle;
        public string iconClose;
        public bool promptScreen;
        public bool promptPin;
        public bool promptTileOnly;
        public bool promptClick;
        public bool promptFields;
        public bool promptAuto;
        public bool promptFeedback;
        public bool promptPolling;
        public bool promptIcons;
        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
    }
}
