/*
 * A device shown as a list of buttons. The constructor builds the list through newList, which a
 * subclass overrides to build another kind of list.
 */
using System;
using SOLNOTEC.BaseClass;
using ZUM;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKDeviceButtonList
    {
        public Action<string> onConsole;
        protected readonly ICPLLCOwner _owner;
        protected readonly SOLNOTECListButtonsDevice _device;
        protected readonly CPLLCSDKExtensionUIButtonList _list;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            _owner = owner;
            _device = device;
            _list = newList(item, number);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(_owner, _device.coverType, 100, item, number);
        }
    }
}
