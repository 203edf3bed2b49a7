/*
 * Holds a relay list's flags, command, state, event, tile and sub-item settings as plain settable
 * properties; the constructor stores neither argument, so every property starts at its default
 * (false, 0 or null) until the caller sets it.
 */
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// How the host draws and drives a list of relays; CPLLCSDKDeviceListRelays publishes it at Link.
    /// </summary>
    public class CPLLCSDKExtensionUIListRelays
    {
        public CPLLCSDKExtensionUIListRelays(string item, int number) { }

        public bool fromDevice { get; set; }
        public bool hasCycle { get; set; }
        public bool hasSubItems { get; set; }
        public int SubMax { get; set; }
        public string CommandOn { get; set; }
        public string CommandOff { get; set; }
        public string StateOn { get; set; }
        public string StateOff { get; set; }
        public string EventOn { get; set; }
        public string EventOff { get; set; }
        public string TileOn { get; set; }
        public string SubAllOn { get; set; }
        public string SubAllOff { get; set; }
        public string SubIconOn { get; set; }
        public string SubIconOff { get; set; }
    }
}
