/*
 * Names shared by extensions and the host, so that both build keys and values from the same
 * strings. KEYHost and KEYPort are the attribute keys the relay list registers for TCP devices.
 */
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Icons, commands, states, events, covers and configuration keys the host knows by name.
    /// </summary>
    public static class CPLLCSDKExtensionUI
    {
        public const string ICONEmpty = "";
        public const string ICONShade = "Shade";
        public const string ICONShadeLiftSetting = "ShadeLiftSetting";

        public const string COMMANDOn = "On";
        public const string COMMANDOff = "Off";
        /// <summary>
        /// These differ from COMMANDOn and COMMANDOff only by the case of their names; their values
        /// are "AllOn" and "AllOff".
        /// </summary>
        public const string COMMANDON = "AllOn";
        public const string COMMANDOFF = "AllOff";

        public const string STATELevel = "Level";
        public const string STATELevelFraction = "LevelFraction";

        /// <summary>
        /// Same value as STATELevel, so a key built with either gives the same string.
        /// </summary>
        public const string EVENTLevel = "Level";
        public const string EVENTFB = "Feedback";

        public const string COVERTileFull = "TileFull";

        public const string KEYHost = "Host";
        public const string KEYPort = "Port";
        public const string KEYUSERName = "UserName";
        public const string KEYUSERPassword = "UserPassword";
        public const string KEYTileRefreshRate = "TileRefreshRate";
        public const string KEYISdebug = "IsDebug";
    }
}
