// Stand-in for ScottPlot's plottables (4.x API): they keep what is set and draw nothing.
using Color = System.Drawing.Color;

namespace ScottPlot.Plottable
{
    public interface IPlottable
    {
        bool IsVisible { get; set; }
    }

    public class Text : IPlottable
    {
        public string Label { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        public float FontSize { get; set; }
        public Color Color { get; set; }
        public Alignment Alignment { get; set; }
        public float Rotation { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    /// <summary>
    /// A horizontal or vertical guide line that spans only from Min to Max.
    /// </summary>
    public abstract class AxisLine : IPlottable
    {
        /// <summary>
        /// The isHorizontal flag is ignored here, while in ScottPlot it decides whether the line
        /// runs across or up the plot.
        /// </summary>
        protected AxisLine(bool isHorizontal)
        {
        }

        /// <summary>
        /// Y for a horizontal line, X for a vertical one.
        /// </summary>
        public double Position { get; set; }
        public double Min { get; set; } = double.NegativeInfinity;
        public double Max { get; set; } = double.PositiveInfinity;
        public Color Color { get; set; }
        public float LineWidth { get; set; } = 1;
        public LineStyle LineStyle { get; set; }
        public string? Label { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool PositionLabel { get; set; }
        public Color PositionLabelBackground { get; set; }
        public Axis? PositionLabelAxis { get; set; }
        public Func<double, string> PositionFormatter { get; set; } = position => position.ToString();
        public bool PositionLabelOppositeAxis { get; set; }
    }

    public class VLine : AxisLine
    {
        public VLine() : base(isHorizontal: false)
        {
        }

        public double X
        {
            get => Position;
            set => Position = value;
        }
    }

    public class ScatterPlot : IPlottable
    {
        public enum NanBehavior
        {
            Ignore
        }

        /// <summary>
        /// The error arrays are ignored here, while ScottPlot uses them for error bars around each
        /// point.
        /// </summary>
        public ScatterPlot(double[] xs, double[] ys, double[]? errorX, double[]? errorY)
        {
            Update(xs, ys);
        }

        public double[] Xs { get; private set; } = Array.Empty<double>();
        public double[] Ys { get; private set; } = Array.Empty<double>();
        public Color Color { get; set; }
        public NanBehavior OnNaN { get; set; }
        public int YAxisIndex { get; set; }
        public bool StepDisplay { get; set; }
        public bool IsVisible { get; set; } = true;

        public void Update(double[] xs, double[] ys)
        {
            Xs = xs;
            Ys = ys;
        }
    }

    public class ScatterPlotDraggable : ScatterPlot
    {
        public ScatterPlotDraggable(double[] xs, double[] ys, double[]? errorX, double[]? errorY)
            : base(xs, ys, errorX, errorY)
        {
        }

        public bool DragEnabled { get; set; }

        /// <summary>
        /// Index of the point being dragged.
        /// </summary>
        public int CurrentIndex { get; }

        /// <summary>
        /// Nothing raises it in the stand-in.
        /// </summary>
        public event EventHandler? Dragged;
    }
}
