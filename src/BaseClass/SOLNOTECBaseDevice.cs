using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A named device as the lists and the host see it.
    /// </summary>
    public class SOLNOTECBaseDevice
    {
        public Action<string> onConsole;

        public string Name { get; set; }
        public string URL { get; set; }
        public bool isAvailable { get; set; } = true;
    }

    /// <summary>
    /// A device that switches on and off and reports a level in percent.
    /// </summary>
    public abstract class SOLNOTECRelayDevice : SOLNOTECBaseDevice
    {
        public abstract bool isOn { get; }
        public abstract ushort Level { get; }
        public abstract void setRelay(bool on);
    }

    /// <summary>
    /// A device with named buttons; onButton is raised with the name of the button pressed.
    /// </summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public List<string> Buttons { get; set; } = new List<string>();
        public Action<string> onButton;
    }
}
