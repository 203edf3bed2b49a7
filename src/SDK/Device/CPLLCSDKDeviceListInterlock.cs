/*
 * Gives a button-list device an interlock list, built by the newList override, and reads or
 * changes that list through casts of the inherited _list.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device {
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList {

        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
            : base(owner, device, item, number) { }

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number) {
            onConsole?.Invoke(string.Format("Prepare Time For New List, Name {0}, Item {1}, Number {2}", getDevice().Name, item, number)); 
            return new CPLLCSDKExtensionUIListInterlock(getOwner(), getSettings().coverType, 100, item: item, number: number);
        }

        /// <summary>
        /// Empty when _list is null, is not an interlock list, or has no current value.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

        /// <summary>
        /// The change is logged even when the cast fails and no mode is set.
        /// </summary>
        public void setMode(string mode) {
            onConsole?.Invoke(@"[The '" + getDevice().Name + @"' List Mode is changed to: " + mode );
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
