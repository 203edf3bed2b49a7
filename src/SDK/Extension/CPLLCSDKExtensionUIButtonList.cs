using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A list of named buttons as the host shows it: slot i of item is {item}{i}.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly ICPLLCOwner owner;
        protected readonly string item;
        protected readonly int number;
        private readonly string cover;
        private readonly int size;

        public List<string> Buttons { get; set; } = new List<string>();
        public Action<string> onPress;

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string cover, int size, string item, int number)
        {
            this.owner = owner;
            this.cover = cover;
            this.size = size;
            this.item = item;
            this.number = number;
        }

        /// <summary>
        /// Raises onPress with the name of that button; a slot without a button does nothing.
        /// </summary>
        public virtual void press(int index)
        {
            if (index < Buttons.Count)
                onPress?.Invoke(Buttons[index]);
        }
        public virtual void updateUI()
        {
            owner.setProperty($"{item}.Cover", cover);
            owner.setProperty($"{item}.Size", size);
            for (int i = 0; i < number; i++)
            {
                owner.setProperty($"{item}{i}.Name", i < Buttons.Count ? Buttons[i] : string.Empty);
            }
        }
    }

    /// <summary>
    /// A button list in which only the Current button is selected.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public string Current { get; private set; } = string.Empty;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string cover, int size, string item, int number) : base(owner, cover, size, item, number) { }

        public override void press(int index)
        {
            if (index < Buttons.Count)
                setMode(Buttons[index]);
            base.press(index);
        }
        /// <summary>
        /// Makes mode Current without pressing it.
        /// </summary>
        public void setMode(string mode)
        {
            Current = mode;
            updateUI();
        }
        public override void updateUI()
        {
            base.updateUI();
            for (int i = 0; i < number; i++)
            {
                owner.setProperty($"{item}{i}.Selected", i < Buttons.Count && Buttons[i] == Current);
            }
            owner.setProperty($"{item}.Current", Current);
        }
    }
}
