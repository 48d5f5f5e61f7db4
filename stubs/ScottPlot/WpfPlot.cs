// Stand-in for ScottPlot's WPF control: it keeps what the program sets and draws nothing.
using System.Windows.Controls;
using System.Windows.Input;

namespace ScottPlot
{
    public class Configuration
    {
        public bool Pan { get; set; } = true;
        public bool Zoom { get; set; } = true;
        public bool ScrollWheelZoom { get; set; } = true;
        public bool DoubleClickBenchmark { get; set; } = true;
        public bool MiddleClickDragZoom { get; set; } = true;
    }

    public class WpfPlot : UserControl
    {
        public Plot Plot { get; } = new Plot();
        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// Nothing raises it in the stand-in.
        /// </summary>
        public event EventHandler? RightClicked;

        public void DefaultRightClickEvent(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Maps the mouse position over the control linearly onto the limits of the first axes.
        /// </summary>
        public (double x, double y) GetMouseCoordinates()
        {
            var position = Mouse.GetPosition(this);
            var (xMin, xMax, yMin, yMax) = Plot.GetAxisLimits();
            double x = ActualWidth > 0 ? xMin + position.X / ActualWidth * (xMax - xMin) : xMin;
            double y = ActualHeight > 0 ? yMax - position.Y / ActualHeight * (yMax - yMin) : yMin;
            return (x, y);
        }

        public void Refresh()
        {
        }
    }
}
