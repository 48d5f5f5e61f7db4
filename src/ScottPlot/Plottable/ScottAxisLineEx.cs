using ScottPlot;
using Color = System.Drawing.Color;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// A guide line across the plot, horizontal or vertical, that spans only from Min to Max and
    /// can show its position as a label on an axis.
    /// </summary>
    class ScottAxisLineEx : IPlottable
    {
        /// <summary>
        /// Y for a horizontal line, X for a vertical one.
        /// </summary>
        public double Position { get; set; }
        public double Min { get; set; } = double.NegativeInfinity;
        public double Max { get; set; } = double.PositiveInfinity;
        public readonly bool IsHorizontal;
        public Color Color { get; set; } = Color.Black;
        public float LineWidth { get; set; } = 1;
        public LineStyle LineStyle { get; set; }
        public string? Label { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool PositionLabel { get; set; }
        public Color PositionLabelBackground { get; set; } = Color.Black;
        public Axis? PositionLabelAxis { get; set; }
        public Func<double, string> PositionFormatter { get; set; } = position => position.ToString("F2");
        /// <summary>
        /// Shows the position label on the axis opposite PositionLabelAxis.
        /// </summary>
        public bool PositionLabelOppositeAxis { get; set; }

        public ScottAxisLineEx(bool isHorizontal)
        {
            IsHorizontal = isHorizontal;
        }
    }
}
