/*
 * Defines a vertical AxisLine whose X property reads and writes the base Position; the constructor
 * fixes the orientation and ToString reports the position.
 */
using ScottPlot;

namespace ScottPlot.Plottable
{
    class ScottVLineEx : AxisLine
    {
        /// <summary>
        /// X axis position
        /// </summary>
        public double X
        {
            get { return Position; }
            set { Position = value; }
        }

        public override string ToString()
        {
            return $"Vertical line at X={X}";
        }


        public ScottVLineEx() : base(isHorizontal: false)
        {
        }
    }
}
