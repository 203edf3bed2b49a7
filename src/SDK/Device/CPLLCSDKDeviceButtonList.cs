/*
 * Binds a device's button names to a host button list. The constructor shares the device's Buttons
 * list with the UI list and forwards each press to the device's onButton. establishActions
 * registers one Press action per slot, and updateUI publishes the names.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device {
    /// <summary>
    /// Shows the buttons of a device; pressing one raises the device's onButton.
    /// </summary>
    public class CPLLCSDKDeviceButtonList {
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECListButtonsDevice device;
        private readonly string item;
        private readonly int number;

        protected CPLLCSDKExtensionUIButtonList _list;
        public Action<string> onConsole;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number) {
            this.owner = owner;
            this.device = device;
            this.item = item;
            this.number = number;

            // newList is virtual and called from this constructor, so an override runs before the
            // derived class's own constructor body has set its fields.
            _list = newList(item, number);
            // The same list instance is shared, so names added to device.Buttons later appear on
            // the next updateUI.
            _list.Buttons = device.Buttons;
            // device.onButton is read when the press happens, so a handler assigned after
            // construction still receives it.
            _list.onPress = name => device.onButton?.Invoke(name);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number) {
            // The cover comes from the owner's settings, which must therefore be available while
            // this constructor runs.
            return new CPLLCSDKExtensionUIButtonList(getOwner(), getSettings().coverType, 100, item, number);
        }

        public ICPLLCOwner getOwner() => owner;
        public SOLNOTECListButtonsDevice getDevice() => device;
        public CPLLCSDKDeviceSettings getSettings() => owner.Settings;

        /// <summary>
        /// {item}{i}.Press presses button i.
        /// </summary>
        public void establishActions() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceButtonList)} - {nameof(establishActions)} {item}");
            for (int i = 0; i < number; i++) {
                // Copying the loop variable gives each action its own slot; a press on a slot past
                // the last button is ignored by the list.
                int index = i;
                owner.addAction($"{item}{i}.Press", parameters => _list.press(index));
            }
        }

        public void updateUI() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceButtonList)} - {nameof(updateUI)} {item}");
            _list.updateUI();
        }
    }
}
