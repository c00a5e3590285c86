/*
 * A setpoint range: its bounds, its step and the current value.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECRange
    {
        public double min;
        public double max;
        public double step;
        public double value;
    }
}
