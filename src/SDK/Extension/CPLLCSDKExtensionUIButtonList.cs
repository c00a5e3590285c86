/*
 * A list of number buttons for one item, named "item 1" to "item number", shown in the owner's UI
 * state under the item's name. The interlock list keeps exactly one button selected: setMode
 * selects one by name, Current names it, and an unknown name changes nothing.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.Extension;

namespace ZUM
{
    public class CPLLCSDKExtensionUIButtonList
    {
        public readonly List<string> Buttons = new List<string>();
        public readonly string coverType;
        /// <summary>The id of the list's first button in the host's UI.</summary>
        public readonly int firstId;
        protected readonly ICPLLCOwner owner;
        protected readonly string item;

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int firstId, string item, int number)
        {
            this.owner = owner;
            this.coverType = coverType;
            this.firstId = firstId;
            this.item = item;
            for (int i = 1; i <= number; i++) { Buttons.Add($"{item} {i}"); }
            owner.setProperty(item, string.Join(", ", Buttons));
        }
    }

    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public string Current { get; private set; }

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int firstId, string item, int number) : base(owner, coverType, firstId, item, number)
        {
            Current = Buttons.Count > 0 ? Buttons[0] : null;
            owner.setProperty(item + " Current", Current);
        }

        public void setMode(string mode)
        {
            if (!Buttons.Contains(mode)) { return; }
            Current = mode;
            owner.setProperty(item + " Current", Current);
            owner.raiseUIChanged();
        }
    }
}
