/*
 * Defines a horizontal AxisLine whose Y property reads and writes the base Position; the
 * constructor fixes the orientation and ToString reports the position.
 */
using ScottPlot;

namespace ScottPlot.Plottable
{
    class ScottHLineEx : AxisLine
    {
        /// <summary>
        /// Y axis position
        /// </summary>
        public double Y
        {
            get { return Position; }
            set { Position = value; }
        }

        public override string ToString()
        {
            return $"Horizontal line at Y={Y}";
        }

        public ScottHLineEx() : base(isHorizontal: true)
        {

        }
    }
}
