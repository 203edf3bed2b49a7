/*
 * Base class tying an extension to the host controller. The constructor keeps the id, device and
 * settings, and installs a default exception handler. Each configuration pass goes through
 * ApplyConfigurationItems. That method merges and validates the values in ATTRIBUTE, keeps the
 * errors in eDict, and switches console output when the debug flag changes. Subclasses supply
 * debuggingChanged, onInitialize and onUpdate. The public lower-case wrappers let other objects
 * reach the controller's protected property, action and event calls.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Support;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// Base of every extension the host loads: its device, settings, configuration and console.
    /// </summary>
    public abstract class CPLLCSDKExtension : DataDrivenConfigurationController, ICPLLCOwner
    {
        /// <summary>
        /// Prefix of every console line; toConsole prints "id - text".
        /// </summary>
        private readonly string id;

        public SOLNOTECBaseDevice Device { get; }
        public CPLLCSDKDeviceSettings Settings { get; }
        public CPLLCSDKAttributes ATTRIBUTE { get; } = new CPLLCSDKAttributes();

        /// <summary>
        /// toConsole while isTesting, else null.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public bool isTesting { get; private set; }

        /// <summary>
        /// The errors of the last configuration pass, by key.
        /// </summary>
        protected Dictionary<string, string> eDict = new Dictionary<string, string>();

        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, string id) : base(args, resources)
        {
            this.id = id;
            Device = device;
            Settings = settings;
            // Default handler prints the text, then e.ToString() with type, message and stack, as
            // two console lines; a caller may assign its own.
            onException = (text, e) =>
            {
                toConsole(text);
                toConsole(e.ToString());
            };
        }

        public void toConsole(string text)
        {
            CrestronConsole.PrintLine($"{id} - {text}");
        }

        /// <summary>
        /// Takes the values into ATTRIBUTE and follows IsDebug; the errors are kept in eDict.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // eDict is replaced wholesale each pass, so an error fixed in a later pass disappears
            // instead of lingering.
            eDict = ATTRIBUTE.apply(values);

            bool on = ATTRIBUTE.getBool(CPLLCSDKExtensionUI.KEYISdebug);
            // Only a change of the flag acts. isTesting starts false, so a first pass with debug
            // off does nothing and leaves onConsole null. Turning it on sets onConsole and calls
            // debuggingChanged(true) once; repeating the same value calls nothing.
            if (on != isTesting)
            {
                isTesting = on;
                onConsole = on ? toConsole : null;
                debuggingChanged(on);
            }
            return handleApplyConfigurationItemsReturn();
        }
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            // No errors gives null, not an empty set; otherwise a copy, so later changes to eDict
            // by a subclass don't alter what the host already received.
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(new Dictionary<string, string>(eDict));
        }

        public void invalidIPAddress()
        {
            toConsole("Invalid IP Address");
        }
        public void invalidToken()
        {
            toConsole("Invalid Token");
        }
        /// <summary>
        /// onEnd only forwards to the subclass's onUpdate.
        /// </summary>
        public void onEnd()
        {
            onUpdate();
        }

        public abstract void debuggingChanged(bool on);
        public abstract void onInitialize();
        public abstract void onUpdate();

        /// <summary>
        /// These four wrappers expose the controller's protected SetProperty, AddAction, AddEvent
        /// and RaiseEvent to callers outside the class hierarchy.
        /// </summary>
        public void setProperty(string key, object value) => SetProperty(key, value);
        public void addAction(string name, Action<string[]> action) => AddAction(name, action);
        public void addEvent(string name) => AddEvent(name);
        public void raiseEvent(string name, object value) => RaiseEvent(name, value);
    }
}
