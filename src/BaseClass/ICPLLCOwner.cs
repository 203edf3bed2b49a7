using System;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Support;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// What a list needs from the extension that owns it.
    /// </summary>
    public interface ICPLLCOwner
    {
        CPLLCSDKDeviceSettings Settings { get; }
        CPLLCSDKAttributes ATTRIBUTE { get; }

        void setProperty(string key, object value);
        void addAction(string name, Action<string[]> action);
        void addEvent(string name);
        void raiseEvent(string name, object value);
        void onInitialize();
        void onUpdate();
    }
}
