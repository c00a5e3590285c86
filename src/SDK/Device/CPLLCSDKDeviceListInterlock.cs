/*
 * Wraps a button-list device so its list is an interlock list, exposing that list's current mode
 * and passing mode changes to it, with console messages along the way.
 */
using SOLNOTEC.SDK.Extension;
using ZUM;

namespace SOLNOTEC.SDK.Device
{
  public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
  {
    public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
    {
    }

    protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
    {
      onConsole?.Invoke($"{_device.Name} is creating {item} + {number}");
      return new CPLLCSDKExtensionUIListInterlock(_owner, _device.coverType, 100, item, number);
    }

    public string Current
    {
      // Gives an empty string when the list is missing, is not an interlock list, or has no
      // current mode.
      get => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
    }

    public void setMode(string mode)
    {
      // Logged before the cast, so the message appears even if the list cannot take the mode.
      onConsole?.Invoke("Setting " + _device.Name + " mode to " + mode);
      (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
    }
  }
}
