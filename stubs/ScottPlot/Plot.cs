// Stand-in for ScottPlot's plot (4.x API): it keeps the plottables and the axis limits, and draws nothing.
using ScottPlot.Plottable;
using Color = System.Drawing.Color;

namespace ScottPlot
{
    /// <summary>
    /// An enum with only three members, while ScottPlot's Alignment has more.
    /// </summary>
    public enum Alignment
    {
        LowerLeft,
        LowerCenter,
        UpperLeft
    }

    public enum LineStyle
    {
        Dot,
        Dash
    }

    public class Axis
    {
        public Axis(int axisIndex)
        {
            AxisIndex = axisIndex;
        }

        public int AxisIndex { get; }

        /// <summary>
        /// An empty body: the text is dropped, while in ScottPlot it sets the label drawn beside
        /// the axis.
        /// </summary>
        public void Label(string label)
        {
        }

        public void Ticks(bool enable)
        {
        }
    }

    public class Plot
    {
        readonly List<IPlottable> plottables = new();
        readonly Dictionary<int, (double xMin, double xMax, double yMin, double yMax)> limits = new();

        public Axis LeftAxis { get; } = new Axis(0);
        public Axis RightAxis { get; } = new Axis(1);
        public Axis BottomAxis { get; } = new Axis(0);

        public void Clear()
        {
            plottables.Clear();
        }

        public void Add(IPlottable plottable)
        {
            plottables.Add(plottable);
        }

        public Text AddText(string label, double x, double y, float size, Color color)
        {
            var text = new Text { Label = label, X = x, Y = y, FontSize = size, Color = color };
            Add(text);
            return text;
        }

        public VLine AddVerticalLine(double x, Color color, float width, LineStyle style)
        {
            var line = new VLine { X = x, Color = color, LineWidth = width, LineStyle = style };
            Add(line);
            return line;
        }

        /// <summary>
        /// Keeps the limits for each y axis.
        /// </summary>
        public void SetAxisLimits(double xMin, double xMax, double yMin, double yMax, int yAxisIndex = 0)
        {
            limits[yAxisIndex] = (xMin, xMax, yMin, yMax);
        }

        internal (double xMin, double xMax, double yMin, double yMax) GetAxisLimits(int yAxisIndex = 0)
        {
            return limits.TryGetValue(yAxisIndex, out var kept) ? kept : (0, 1, 0, 1);
        }

        /// <summary>
        /// Draws nothing and returns nothing, while ScottPlot's Render draws the plot and returns
        /// it as a bitmap.
        /// </summary>
        public void Render()
        {
        }
    }
}
