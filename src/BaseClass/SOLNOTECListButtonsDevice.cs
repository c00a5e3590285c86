/*
 * A device shown as a list of buttons; coverType is the tile cover its list uses.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public string coverType;
    }
}
