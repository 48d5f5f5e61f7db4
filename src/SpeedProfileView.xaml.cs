/*
 * Draws a motor speed-profile curve on a ScottPlot chart inside a WPF user control and lets the
 * user edit it by dragging its points. The constructor subscribes to the shared view model, the
 * speed-profile database object, the basic-settings object and the app context. A change to any
 * watched property calls UpdatePlot, which rebuilds the point arrays, guide lines and labels from
 * the stored values according to the profile mode and curve mode. Dragging runs the other way:
 * Scatter_Dragged converts the dragged point back to stored duty and speed values and then redraws
 * once. InitPlot has to run before any redraw, because it creates the line and text objects that
 * UpdatePlot only repositions and shows or hides.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Color = System.Drawing.Color;

namespace MotorTuning;

/// <summary>
/// Interaction logic for SpeedProfileView.xaml
/// </summary>
public partial class SpeedProfileView : UserControl
{
    /// <summary>
    /// Binds the control to the application-wide model and database objects, subscribes to their
    /// change events, and builds the chart's fixed set of plottables.
    /// </summary>
    public SpeedProfileView()
    {
        this.InitializeComponent();
        // These are shared static instances from App, so this view reads and writes the same
        // objects that other views use.
        var model = App.SpeedProfileViewModel;
        var db = App.TuningContext.DBAll.SpeedProfile;
        var db_basic = App.TuningContext.DBAll.BasicSettings;

        // The anonymous object exposes these members to XAML bindings by property name; the
        // Temperature entry refers to the same basic-settings object held in db_basic.
        this.DataContext = new
        {
            model,
            db,
            Temperature = App.TuningContext.DBAll.BasicSettings,
            App.TuningContext,
            App.BasicSettingsViewModel
        };
        // Each subscription funnels into UpdatePlot, filtered by the trigger-name arrays near the
        // end of the class.
        model.PropertyChanged += Model_PropertyChanged;
        db.PropertyChanged += Db_PropertyChanged;
        db_basic.PropertyChanged += Db_basic_PropertyChanged;
        App.TuningContext.PropertyChanged += Context_PropertyChanged;
        // Must follow InitializeComponent, because plot1 is the chart control created from the
        // XAML.
        InitPlot();
    }

    /// <summary>
    /// Redraws when the UI language changes; every other context property is ignored here.
    /// </summary>
    private void Context_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TuningContext.UILanguage))
        {
            UpdatePlot();
        }
    }


    /// <summary>
    /// Point slots for the single Linear curve: 0 Off1, 1 Low, then for each of A to F a stair slot
    /// followed by the breakpoint itself (2/3, 4/5, 6/7, 8/9, 10/11, 12/13), then 14 stair before
    /// High, 15 High, 16 Off2. Unused slots hold NaN.
    /// </summary>
    double[] dataX = new double[17];
    double[] dataY = new double[17];
    
    /// <summary>
    /// Forward-curve slots in TwoDirection mode: 0 Off1, 1 Low, 2 stair before A, 3 A, 4 stair
    /// before B, 5 B, 6 C drawn at B's speed.
    /// </summary>
    double[] dataForwardX = new double[7];
    double[] dataForwardY = new double[7];

    /// <summary>
    /// Reverse-curve slots in TwoDirection mode: 0 D, 1 E drawn at D's speed, 2 stair before F, 3
    /// F, 4 stair before High, 5 High, 6 Off2.
    /// </summary>
    double[] dataReverseX = new double[7];
    double[] dataReverseY = new double[7];

    /// <summary>
    /// Horizontal guides, one per speed level; Linear uses indices 0 to 7 for Low, A to F and High,
    /// while TwoDirection uses 0 to 5.
    /// </summary>
    ScottHLineEx[] hLines = new ScottHLineEx[8];
    Text[] hTexts = new Text[8];
    /// <summary>
    /// Vertical guides in the fixed order Off1, Low, A, B, C, D, E, F, High, Off2, each paired with
    /// the vTexts entry at the same index.
    /// </summary>
    VLine[] vLines = new VLine[10];
    Text[] vTexts = new Text[10];

    /// <summary>
    /// These initial instances are placeholders; InitPlot replaces both with objects that have been
    /// added to the plot.
    /// </summary>
    Text speedIndicatorText = new();
    VLine speedIndicatorLine = new();

    /// <summary>
    /// OnNaN = Ignore makes the scatter skip the NaN slots, so breakpoints that are not in use
    /// leave no point and no segment.
    /// </summary>
    ScatterPlotDraggable scatterForward = new(Array.Empty<double>(), Array.Empty<double>(), null, null)
    { DragEnabled = true, Color = Color.Blue, OnNaN = ScatterPlot.NanBehavior.Ignore };
    
    /// <summary>
    /// This curve is moved onto the right axis in InitPlot, so it scales against its own y axis.
    /// </summary>
    ScatterPlotDraggable scatterReverse = new(Array.Empty<double>(), Array.Empty<double>(), null, null)
    { DragEnabled = true, OnNaN = ScatterPlot.NanBehavior.Ignore, Color = Color.Red };

    /// <summary>
    /// Runs once from the constructor. It adds the two scatters, creates hidden guide lines and
    /// labels, and sets up the mouse handlers; it leaves no curve data, because UpdatePlot fills
    /// that in later.
    /// </summary>
    void InitPlot()
    {
        var model = App.SpeedProfileViewModel;
        // Starts from an empty plot, so the plottables added below are the only ones present.
        plot1.Plot.Clear();

        // Both scatters share one drag handler, which tells them apart by the sender.
        scatterForward.Dragged += Scatter_Dragged;
        plot1.Plot.SetAxisLimits(0, 100, 0, model.MaxSpeedValueSlider);
        plot1.Plot.Add(scatterForward);
        scatterReverse.YAxisIndex = plot1.Plot.RightAxis.AxisIndex;
        scatterReverse.Dragged += Scatter_Dragged;
        plot1.Plot.RightAxis.Ticks(true);
        plot1.Plot.SetAxisLimits(0, 100, 0, model.MaxSpeedValueSlider, yAxisIndex: plot1.Plot.RightAxis.AxisIndex);
        plot1.Plot.Add(scatterReverse);


        for (int i = 0; i < hLines.Length; i++)
        {
            // Every guide is created hidden with Y = 0; UpdatePlot only moves it and toggles
            // IsVisible, and never adds or removes plottables. The position label prints the value
            // with two decimals.
            hLines[i] = new ScottHLineEx()
            {
                Y = 0,
                Color = Color.Red,
                PositionLabelBackground = Color.Red,
                PositionLabel = true,
                LineWidth = 1,
                LineStyle = LineStyle.Dot,
                Label = null,
                IsVisible = false,
                PositionLabelAxis = plot1.Plot.LeftAxis,
                PositionFormatter = (double y) => $"{y:F2}"
            };
            // Adding each line before its text puts the label above the line in draw order.
            plot1.Plot.Add(hLines[i]);

            // The "1" label at the origin is a placeholder; UpdatePlot sets the real position and
            // caption.
            hTexts[i] = plot1.Plot.AddText("1", 0, 0, size: 12, Color.Red);
            hTexts[i].Alignment = Alignment.LowerLeft;
        }
        for (int i = 0; i < vLines.Length; i++)
        {
            // Vertical guides label their x position on the bottom axis, again with two decimals.
            vLines[i] = new VLine()
            {
                X = 0,
                Color = Color.Red,
                PositionLabelBackground = Color.Red,
                PositionLabel = true,
                LineWidth = 1,
                LineStyle = LineStyle.Dot,
                Label = null,
                IsVisible = false,
                PositionLabelAxis = plot1.Plot.BottomAxis,
                PositionFormatter = (double y) => $"{y:F2}"
            };
            plot1.Plot.Add(vLines[i]);

            vTexts[i] = plot1.Plot.AddText("1", 0, 0, size: 12, Color.Red);
            vTexts[i].Alignment = Alignment.UpperLeft;
            // A rotation of -90 turns each duty caption to run along its vertical guide.
            vTexts[i].Rotation = -90;
        }
        
        // The green text and dashed line make up the hover indicator that Plot1_MouseMove moves;
        // the enter and leave handlers show and hide them.
        speedIndicatorText = plot1.Plot.AddText("1", 0, 0, size: 12, Color.Green);
        speedIndicatorLine = plot1.Plot.AddVerticalLine(0, Color.Green, 1, LineStyle.Dash);
        speedIndicatorLine.PositionLabel = true;
        speedIndicatorLine.PositionLabelBackground = Color.Green;

        // Pan and every zoom gesture are turned off, so the axis limits set by UpdatePlot stay
        // fixed and mouse drags only move curve points.
        plot1.Configuration.Pan = false;
        plot1.Configuration.Zoom = false;
        plot1.Configuration.ScrollWheelZoom = false;
        plot1.Configuration.DoubleClickBenchmark = false;
        plot1.Configuration.MiddleClickDragZoom = false;

        // Removes the chart's built-in right-click handler, so right-clicking the plot does
        // nothing.
        plot1.RightClicked -= this.plot1.DefaultRightClickEvent;
        // Hover, double-click, enter and leave all use the primary axes through
        // GetMouseCoordinates.
        plot1.MouseMove += this.Plot1_MouseMove;
        plot1.MouseDoubleClick += Plot1_MouseDoubleClick;
        plot1.MouseLeave += Plot1_MouseLeave;
        plot1.MouseEnter += Plot1_MouseEnter;

        // Draws the empty, configured chart once; the curve appears only after the first
        // UpdatePlot call.
        plot1.Refresh();
    }

    /// <summary>
    /// Only flips visibility; the indicator appears on screen at the next Refresh, which the
    /// following MouseMove performs.
    /// </summary>
    private void Plot1_MouseEnter(object sender, MouseEventArgs e)
    {
        speedIndicatorText.IsVisible = true;
        speedIndicatorLine.IsVisible = true;
    }

    /// <summary>
    /// Hides the indicator without refreshing, so the change shows at the next redraw.
    /// </summary>
    private void Plot1_MouseLeave(object sender, MouseEventArgs e)
    {
        speedIndicatorText.IsVisible = false;
        speedIndicatorLine.IsVisible = false;
    }

    /// <summary>
    /// Sends the x coordinate under the pointer as the speed command. It is in bottom-axis units, a
    /// percentage or, in analog input mode, the 0.15 to 4.65 range set by UpdatePlot.
    /// </summary>
    private void Plot1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var (mouseX, _) = plot1.GetMouseCoordinates();
        // I2cSpeedCommand is not in basic_db_trigger_name, so this write does not trigger a
        // redraw.
        App.TuningContext.DBAll.BasicSettings.I2cSpeedCommand = mouseX;
    }

    /// <summary>
    /// Tracks the pointer: looks up the profile speed at the pointer's duty and places the green
    /// label and dashed line at that height.
    /// </summary>
    private void Plot1_MouseMove(object sender, MouseEventArgs e)
    {
        var (mouseX, _) = plot1.GetMouseCoordinates();
        var model = App.SpeedProfileViewModel;
        // Math.Abs turns a negative result from GetSpeedAtDuty into its magnitude, so the
        // indicator always sits at or above zero.
        double speedAtMouse = Math.Abs(model.GetSpeedAtDuty(mouseX));
        // Converts to the displayed unit so the marker lines up with the curve, which is plotted
        // with the same ToUISpeed(..., true) conversion.
        double uiSpeedAtMouse = model.ToUISpeed(speedAtMouse, true);
        speedIndicatorText.X = mouseX;
        speedIndicatorText.Y = uiSpeedAtMouse;
        speedIndicatorText.Label = $"{uiSpeedAtMouse:N1}";
        speedIndicatorLine.X = mouseX;
        // Setting Max ends the dashed line at the curve. For example, a speed of 1200 at the
        // pointer draws the line from the bottom up to y = 1200.
        speedIndicatorLine.Max = uiSpeedAtMouse;

        // Refreshes on every mouse move, which is how hover changes reach the screen.
        plot1.Refresh();
    }

    /// <summary>
    /// Runs while a point is dragged. It writes the new position of that point back into the
    /// speed-profile database using the slot layouts documented on the data arrays.
    /// </summary>
    private void Scatter_Dragged(object? sender, EventArgs e)
    {
        var model = App.SpeedProfileViewModel;
        var db = App.TuningContext.DBAll.SpeedProfile;
        // With these handlers detached, the several database writes below do not each call
        // UpdatePlot; the basic-settings handler stays attached, but nothing here writes to that
        // object.
        model.PropertyChanged -= Model_PropertyChanged;
        db.PropertyChanged -= Db_PropertyChanged;

        // The dragged coordinates are read from the arrays that UpdatePlot gave the scatter
        // through Update, where the drag has already moved the point.
        if (sender is ScatterPlotDraggable scatter)
        {
            // Only the Linear and TwoDirection modes write anything; in other modes the drag is
            // simply redrawn away by the UpdatePlot call at the end.
            switch (db.SpeedProfileMode)
            {
                case SpeedProfileMode.Linear:
                    // CurrentIndex is the slot of the dragged point. The even stair slots 4 to 14
                    // have no case, so dragging them writes nothing and the redraw returns them to
                    // their place.
                    switch (scatter.CurrentIndex)
                    {
                        // Slot 0 is Off1. When the low clamp is on, it is pinned at x = 0, so its
                        // drag is discarded and the redraw snaps it back.
                        case 0:
                            if (!db.DutyLowClampMode)
                            {
                                // Drag Off1 set DBDutyOff1
                                db.DutyOff1 = model.ToDBDuty(dataX[0]);
                                // Off1 and Low share SpeedLow, so dragging either one vertically
                                // moves both.
                                db.SpeedLow = model.ToDBSpeed(dataY[0]);
                            }
                            break;
                        // Slot 1 is the Low breakpoint: x sets DutyLow and y sets SpeedLow.
                        case 1:
                            db.DutyLow = model.ToDBDuty(dataX[1]);
                            db.SpeedLow = model.ToDBSpeed(dataY[1]);
                            break;
                        // Slot 2 is the stair point before A. It exists only when DutyMinStair is
                        // set and is drawn at SpeedLow, so only its height is stored.
                        case 2:
                            {
                                db.SpeedLow = model.ToDBSpeed(dataY[2]);
                            }
                            break;
                        // Slot 3 is breakpoint A; cases 5, 7, 9, 11 and 13 repeat this for B to F
                        // on their odd slots.
                        case 3:
                            {
                                if (model.ToDBDuty(dataX[3]) != double.NaN)
                                {
                                    db.DutyA = model.ToDBDuty(dataX[3]);
                                    db.SpeedA = model.ToDBSpeed(dataY[3]);
                                }
                                else
                                {
                                    db.DutyA = 0;
                                }
                            }
                            break;
                        case 5:
                            {
                                if (model.ToDBDuty(dataX[5]) != double.NaN)
                                {
                                    db.DutyB = model.ToDBDuty(dataX[5]);
                                    db.SpeedB = model.ToDBSpeed(dataY[5]);
                                }
                                else
                                {
                                    db.DutyB = 0;
                                }
                            }
                            break;
                        case 7:
                            {
                                if (model.ToDBDuty(dataX[7]) != double.NaN)
                                {
                                    db.DutyC = model.ToDBDuty(dataX[7]);
                                    db.SpeedC = model.ToDBSpeed(dataY[7]);
                                }
                                else
                                {
                                    db.DutyC = 0;
                                }
                            }
                            break;
                        case 9:
                            {
                                if (model.ToDBDuty(dataX[9]) != double.NaN)
                                {
                                    db.DutyD = model.ToDBDuty(dataX[9]);
                                    db.SpeedD = model.ToDBSpeed(dataY[9]);
                                }
                                else
                                {
                                    db.DutyD = 0;
                                }
                            }
                            break;
                        case 11:
                            {
                                if (model.ToDBDuty(dataX[11]) != double.NaN)
                                {
                                    db.DutyE = model.ToDBDuty(dataX[11]);
                                    db.SpeedE = model.ToDBSpeed(dataY[11]);
                                }
                                else
                                {
                                    db.DutyE = 0;
                                }
                            }
                            break;
                        case 13:
                            {
                                if (model.ToDBDuty(dataX[13]) != double.NaN)
                                {
                                    db.DutyF = model.ToDBDuty(dataX[13]);
                                    db.SpeedF = model.ToDBSpeed(dataY[13]);
                                }
                                else
                                {
                                    db.DutyF = 0;
                                }
                            }
                            break;
                        // Slot 15 is the High breakpoint and sets both DutyHigh and SpeedHigh.
                        case 15:
                            {
                                db.DutyHigh = model.ToDBDuty(dataX[15]);
                                db.SpeedHigh = model.ToDBSpeed(dataY[15]);
                            }
                            break;
                        // Slot 16 is Off2. Like Off1 it is ignored while its clamp is on, because
                        // it is then pinned at x = 100; it shares SpeedHigh with the High point.
                        case 16:
                            {
                                if (!db.DutyHighClampMode)
                                {
                                    db.DutyOff2 = model.ToDBDuty(dataX[16]);
                                    db.SpeedHigh = model.ToDBSpeed(dataY[16]);
                                }
                            }
                            break;
                    }
                    break;
                case SpeedProfileMode.TwoDirection:
                    // The two curves index into different arrays, so the sender decides which slot
                    // table applies.
                    if (scatter == scatterForward)
                    {
                        switch (scatter.CurrentIndex)
                        {
                            // Forward slots: 0 Off1, 1 Low, 3 A, 5 B, 6 C. The stair slots 2 and 4
                            // have no case and are restored by the redraw.
                            case 0:
                                if (!db.DutyLowClampMode)
                                {
                                    // Drag Off1 set DBDutyOff1
                                    db.DutyOff1 = model.ToDBDuty(dataForwardX[0]);
                                    db.SpeedLow = model.ToDBSpeed(dataForwardY[0]);
                                }
                                break;
                            case 1:
                                db.DutyLow = model.ToDBDuty(dataForwardX[1]);
                                db.SpeedLow = model.ToDBSpeed(dataForwardY[1]);
                                break;
                            case 3:
                                db.DutyA = model.ToDBDuty(dataForwardX[3]);
                                db.SpeedA = model.ToDBSpeed(dataForwardY[3]);
                                break;
                            case 5:
                                db.DutyB = model.ToDBDuty(dataForwardX[5]);
                                db.SpeedB = model.ToDBSpeed(dataForwardY[5]);
                                break;
                            // Point 6 is drawn at B's speed, so its vertical position is stored
                            // into SpeedB while its x sets DutyC.
                            case 6:
                                db.DutyC = model.ToDBDuty(dataForwardX[6]);
                                db.SpeedB = model.ToDBSpeed(dataForwardY[6]);
                                break;

                        }
                    }
                    else if (scatter == scatterReverse)
                    {
                        // Reverse slots: 0 D, 1 E, 3 F, 5 High, 6 Off2. The stair slots 2 and 4
                        // are not written.
                        switch (scatter.CurrentIndex)
                        {
                            case 0:
                                db.DutyD = model.ToDBDuty(dataReverseX[0]);
                                db.SpeedD = model.ToDBSpeed(dataReverseY[0]);
                                break;
                            case 1:
                                db.DutyE = model.ToDBDuty(dataReverseX[1]);
                                db.SpeedE = model.ToDBSpeed(dataReverseY[1]);
                                break;
                            case 3:
                                db.DutyF = model.ToDBDuty(dataReverseX[3]);
                                db.SpeedF = model.ToDBSpeed(dataReverseY[3]);
                                break;
                            case 5:
                                db.DutyHigh = model.ToDBDuty(dataReverseX[5]);
                                db.SpeedHigh = model.ToDBSpeed(dataReverseY[5]);
                                break;
                            // Off2 on the reverse curve follows the same clamp rule as slot 16 of
                            // the Linear curve.
                            case 6:
                                if (!db.DutyHighClampMode)
                                {
                                    db.DutyOff2 = model.ToDBDuty(dataReverseX[6]);
                                    db.SpeedHigh = model.ToDBSpeed(dataReverseY[6]);
                                }
                                break;
                        }
                    }

                    break;
            }

        }

        // Re-subscribes before the redraw so later external changes update the chart again.
        // UpdatePlot then rebuilds everything from the stored values, so the points show what was
        // actually saved.
        model.PropertyChanged += Model_PropertyChanged;
        db.PropertyChanged += Db_PropertyChanged;
        UpdatePlot();
    }

    /// <summary>
    /// Hides every overlay and clears the axis captions when no curve is shown (No Curve mode or no
    /// speed loop). The axis limits are still set at the end of UpdatePlot.
    /// </summary>
    void ClearPlot()
    {
        hLines.ToList().ForEach(line => line.IsVisible = false);
        // Resets Min, which TwoDirection mode sets on guides 3 to 5 so they start at the
        // reverse-curve duties.
        hLines.ToList().ForEach(line => line.Min = 0);
        vLines.ToList().ForEach(line => line.IsVisible = false);
        hTexts.ToList().ForEach(text => text.IsVisible = false);
        vTexts.ToList().ForEach(text => text.IsVisible = false);
        scatterForward.IsVisible = false;
        scatterReverse.IsVisible = false;
        // The right axis is used only by the reverse curve, so its ticks are hidden along with it.
        plot1.Plot.RightAxis.Ticks(false);
        plot1.Plot.LeftAxis.Label("");
        plot1.Plot.BottomAxis.Label("");
        plot1.Plot.RightAxis.Label("");
    }

    /// <summary>
    /// Rebuilds the whole chart from the current database and model values. The curve mode and
    /// profile mode choose the branch, and every branch ends with the same axis-limit and refresh
    /// steps. The method keeps no state between calls; every overlay it uses is reset before being
    /// set again.
    /// </summary>
    void UpdatePlot()
    {
        var db = App.TuningContext.DBAll.SpeedProfile;
        var model = App.SpeedProfileViewModel;
        var db_basic = App.TuningContext.DBAll.BasicSettings;

        // No Curve mode hides the curve whatever the profile mode is.
        if (db.CurveMode == CurveMode.NoCurve)
        {
            // After ClearPlot the method still falls through to the axis-limit and refresh code at
            // the end.
            ClearPlot();
        }
        else switch (db.SpeedProfileMode)
        {
            // With no speed loop there is no curve to draw, so the chart is cleared exactly as in
            // No Curve mode.
            case SpeedProfileMode.NoSpeedLoop:
                ClearPlot();
                break;
            case SpeedProfileMode.Linear:

                // Analog input mode takes precedence over the curve mode for the labels: its
                // bottom axis is a voltage, and it always shows output duty on the left.
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode)
                {
                    plot1.Plot.LeftAxis.Label("Output Duty (%)");
                    plot1.Plot.BottomAxis.Label("Input Voltage");
                    plot1.Plot.RightAxis.Label("");
                }
                else if (db.CurveMode == CurveMode.PwmRemap)
                {
                    plot1.Plot.LeftAxis.Label("Output Duty (%)");
                    plot1.Plot.BottomAxis.Label("Input Duty");
                    plot1.Plot.RightAxis.Label("");
                }
                else if (db.CurveMode == CurveMode.PowerLoop)
                {
                    plot1.Plot.LeftAxis.Label("Output Power (mW)");
                    plot1.Plot.BottomAxis.Label("Input Duty");
                    plot1.Plot.RightAxis.Label("");
                }
                else if (db.CurveMode == CurveMode.CurrentLoop)
                {
                    plot1.Plot.LeftAxis.Label("Output Current (A)");
                    plot1.Plot.BottomAxis.Label("Input Duty");
                    plot1.Plot.RightAxis.Label("");
                }
                else
                {
                    // The speed label follows SpeedViewType: Electrical gives Hz, and anything
                    // else gives RPM.
                    plot1.Plot.LeftAxis.Label(db_basic.SpeedViewType == SpeedViewType.Electrical ? "Motor Electrical Frequency (Hz)" : "Motor Mechanical Frequency (RPM)");
                    plot1.Plot.BottomAxis.Label("Input Duty");
                    plot1.Plot.RightAxis.Label("");
                }


                // Starts from all guides hidden and reset; the steps below show only the ones that
                // belong to active breakpoints.
                hLines.ToList().ForEach(line => line.IsVisible = false);
                hLines.ToList().ForEach(line => line.Min = 0);
                vLines.ToList().ForEach(line => line.IsVisible = false);
                hTexts.ToList().ForEach(text => text.IsVisible = false);
                hTexts.ToList().ForEach(text => text.X = 0);
                // Restores the left-side alignment and x = 0 that TwoDirection mode changes on
                // some of the horizontal captions.
                hTexts.ToList().ForEach(text => text.Alignment = Alignment.LowerLeft);
                vTexts.ToList().ForEach(text => text.IsVisible = false);
                // Every slot starts as NaN, and NaN points are ignored, so a breakpoint that is
                // skipped below simply leaves a gap in the curve.
                for (int i = 0; i < dataX.Length; i++)
                {
                    dataX[i] = double.NaN;
                    dataY[i] = double.NaN;
                }

                // Linear mode shows only the forward curve against the left axis.
                scatterForward.IsVisible = true;
                scatterReverse.IsVisible = false;
                plot1.Plot.RightAxis.Ticks(false);


                // Stair handling: when a breakpoint's stair flag is set, a pending point is
                // inserted at the next used breakpoint's duty with the earlier speed. For example,
                // Low (20, 1000) with DutyMinStair, then A (50, 3000), gives (20, 1000), (50,
                // 1000), (50, 3000): a flat run and then a vertical step.
                bool stairPending = false;
                double speedLastStair = 0;

                // With the low clamp on, the curve starts at the left edge (x = 0) at the low
                // speed instead of at Off1.
                dataX[0] = db.DutyLowClampMode ? 0 : model.ToUIDuty(db.DutyOff1);
                dataY[0] = model.ToUISpeed(db.SpeedLow, true);
                dataX[1] = model.ToUIDuty(db.DutyLow);
                dataY[1] = model.ToUISpeed(db.SpeedLow, true);
                // Here the pending speed is stored already converted to UI units, so it is used
                // directly below.
                if (db.DutyMinStair)
                {
                    stairPending = true;
                    speedLastStair = model.ToUISpeed(db.SpeedLow, true);
                }

                // A UI duty of exactly 0 marks the breakpoint as unused. Its slots stay NaN, and a
                // pending stair carries on to the next used breakpoint; with A unused and B at 60,
                // the step from Low lands at slot 4 at x = 60.
                if (model.ToUIDuty(db.DutyA) != 0)
                {
                    // The pending stair is consumed before A's own flag is checked, so A's stair
                    // applies to the breakpoint after A.
                    if (stairPending)
                    {
                        dataX[2] = model.ToUIDuty(db.DutyA);
                        dataY[2] = speedLastStair;
                        stairPending = false;
                    }

                    // Sets the stair that the next used breakpoint, or High at slot 14, will
                    // consume.
                    if (db.DutyAStair)
                    {
                        stairPending = true;
                        speedLastStair = model.ToUISpeed(db.SpeedA, true);
                    }
                    dataX[3] = model.ToUIDuty(db.DutyA);
                    dataY[3] = model.ToUISpeed(db.SpeedA, true);
                }
                if (model.ToUIDuty(db.DutyB) != 0)
                {
                    if (stairPending)
                    {
                        dataX[4] = model.ToUIDuty(db.DutyB);
                        dataY[4] = speedLastStair;
                        stairPending = false;
                    }

                    if (db.DutyBStair)
                    {
                        stairPending = true;
                        speedLastStair = model.ToUISpeed(db.SpeedB, true);
                    }

                    dataX[5] = model.ToUIDuty(db.DutyB);
                    dataY[5] = model.ToUISpeed(db.SpeedB, true);
                }
                if (model.ToUIDuty(db.DutyC) != 0)
                {
                    if (stairPending)
                    {
                        dataX[6] = model.ToUIDuty(db.DutyC);
                        dataY[6] = speedLastStair;
                        stairPending = false;
                    }
                    if (db.DutyCStair)
                    {
                        stairPending = true;
                        speedLastStair = model.ToUISpeed(db.SpeedC, true);
                    }

                    dataX[7] = model.ToUIDuty(db.DutyC);
                    dataY[7] = model.ToUISpeed(db.SpeedC, true);
                }
                if (model.ToUIDuty(db.DutyD) != 0)
                {
                    if (stairPending)
                    {
                        dataX[8] = model.ToUIDuty(db.DutyD);
                        dataY[8] = speedLastStair;
                        stairPending = false;
                    }
                    if (db.DutyDStair)
                    {
                        stairPending = true;
                        speedLastStair = model.ToUISpeed(db.SpeedD, true);
                    }

                    dataX[9] = model.ToUIDuty(db.DutyD);
                    dataY[9] = model.ToUISpeed(db.SpeedD, true);
                }
                if (model.ToUIDuty(db.DutyE) != 0)
                {
                    if (stairPending)
                    {
                        dataX[10] = model.ToUIDuty(db.DutyE);
                        dataY[10] = speedLastStair;
                        stairPending = false;
                    }
                    if (db.DutyEStair)
                    {
                        stairPending = true;
                        speedLastStair = model.ToUISpeed(db.SpeedE, true);
                    }

                    dataX[11] = model.ToUIDuty(db.DutyE);
                    dataY[11] = model.ToUISpeed(db.SpeedE, true);
                }
                if (model.ToUIDuty(db.DutyF) != 0)
                {
                    if (stairPending)
                    {
                        dataX[12] = model.ToUIDuty(db.DutyF);
                        dataY[12] = speedLastStair;
                        stairPending = false;
                    }
                    if (db.DutyFStair)
                    {
                        stairPending = true;
                        speedLastStair = model.ToUISpeed(db.SpeedF, true);
                    }

                    dataX[13] = model.ToUIDuty(db.DutyF);
                    dataY[13] = model.ToUISpeed(db.SpeedF, true);
                }
                // A stair still pending after F ends at High's duty, drawn in slot 14.
                if (stairPending)
                {
                    dataX[14] = model.ToUIDuty(db.DutyHigh);
                    dataY[14] = speedLastStair;
                }
                // High and Off2 are always plotted; they are the right end of the curve.
                dataX[15] = model.ToUIDuty(db.DutyHigh);
                dataY[15] = model.ToUISpeed(db.SpeedHigh, true);
                // With the high clamp on, the curve runs flat to the right edge at 100 instead of
                // ending at Off2.
                dataX[16] = db.DutyHighClampMode ? 100.0 : model.ToUIDuty(db.DutyOff2);
                dataY[16] = model.ToUISpeed(db.SpeedHigh, true);



                // Update gives the scatter these arrays, which is why Scatter_Dragged reads
                // dragged positions from dataX and dataY.
                scatterForward.Update(dataX, dataY);

                // Each horizontal guide runs from Min, reset to 0 above, out to its breakpoint's
                // duty, so it reaches from the left axis to the point.
                hLines[0].Max = model.ToUIDuty(db.DutyLow);
                hLines[0].Y = model.ToUISpeed(db.SpeedLow, true);
                hLines[0].IsVisible = true;

                hTexts[0].Y = model.ToUISpeed(db.SpeedLow, true);
                hTexts[0].Label = model.SpeedLowName;
                hTexts[0].IsVisible = true;

                // The guide for an unused breakpoint is hidden; its caption is already hidden from
                // the reset at the top of this branch.
                if (model.ToUIDuty(db.DutyA) == 0)
                {
                    hLines[1].IsVisible = false;
                }
                else
                {
                    hLines[1].Y = model.ToUISpeed(db.SpeedA, true);
                    hLines[1].Max = model.ToUIDuty(db.DutyA);
                    hLines[1].IsVisible = true;
                    hLines[1].PositionLabel = true;

                    hTexts[1].Y = model.ToUISpeed(db.SpeedA, true);
                    hTexts[1].Label = model.SpeedAName;
                    hTexts[1].IsVisible = true;
                }


                if (model.ToUIDuty(db.DutyB) == 0)
                {
                    hLines[2].IsVisible = false;
                }
                else
                {
                    hLines[2].Y = model.ToUISpeed(db.SpeedB, true);
                    hLines[2].Max = model.ToUIDuty(db.DutyB);
                    hLines[2].IsVisible = true;
                    // Puts the position label back on the left axis, since TwoDirection mode moves
                    // it to the opposite axis for guides 3 to 5.
                    hLines[2].PositionLabelOppositeAxis = false;

                    hTexts[2].Y = model.ToUISpeed(db.SpeedB, true);
                    hTexts[2].Label = model.SpeedBName;
                    hTexts[2].IsVisible = true;
                }

                if (model.ToUIDuty(db.DutyC) == 0)
                {
                    hLines[3].IsVisible = false;
                }
                else
                {
                    hLines[3].Y = model.ToUISpeed(db.SpeedC, true);
                    hLines[3].Max = model.ToUIDuty(db.DutyC);
                    hLines[3].IsVisible = true;
                    hLines[3].PositionLabelOppositeAxis = false;

                    hTexts[3].Y = model.ToUISpeed(db.SpeedC, true);
                    hTexts[3].Label = model.SpeedCName;
                    hTexts[3].IsVisible = true;
                }


                if (model.ToUIDuty(db.DutyD) == 0)
                {
                    hLines[4].IsVisible = false;
                }
                else
                {
                    hLines[4].Y = model.ToUISpeed(db.SpeedD, true);
                    hLines[4].Max = model.ToUIDuty(db.DutyD);
                    hLines[4].IsVisible = true;
                    hLines[4].PositionLabelOppositeAxis = false;

                    hTexts[4].Y = model.ToUISpeed(db.SpeedD, true);
                    hTexts[4].Label = model.SpeedDName;
                    hTexts[4].IsVisible = true;
                }

                if (model.ToUIDuty(db.DutyE) == 0)
                {
                    hLines[5].IsVisible = false;
                }
                else
                {
                    hLines[5].Y = model.ToUISpeed(db.SpeedE, true);
                    hLines[5].Max = model.ToUIDuty(db.DutyE);
                    hLines[5].IsVisible = true;
                    hLines[5].PositionLabelOppositeAxis = false;

                    hTexts[5].Y = model.ToUISpeed(db.SpeedE, true);
                    hTexts[5].Label = model.SpeedEName;
                    hTexts[5].IsVisible = true;
                }

                if (model.ToUIDuty(db.DutyF) == 0)
                {
                    hLines[6].IsVisible = false;
                }
                else
                {
                    hLines[6].Y = model.ToUISpeed(db.SpeedF, true);
                    hLines[6].Max = model.ToUIDuty(db.DutyF);
                    hLines[6].IsVisible = true;
                    hLines[6].PositionLabelOppositeAxis = false;

                    hTexts[6].Y = model.ToUISpeed(db.SpeedF, true);
                    hTexts[6].Label = model.SpeedFName;
                    hTexts[6].IsVisible = true;
                }

                // High's guide is always shown, since High is always part of the curve.
                hLines[7].Y = model.ToUISpeed(db.SpeedHigh, true);
                hLines[7].Max = model.ToUIDuty(db.DutyHigh);
                hLines[7].IsVisible = true;
                hLines[7].PositionLabelOppositeAxis = false;
                hLines[7].PositionLabel = true;

                hTexts[7].Y = model.ToUISpeed(db.SpeedHigh, true);
                hTexts[7].Label = model.SpeedHighName;
                hTexts[7].IsVisible = true;


                // Off1
                if (db.DutyLowClampMode)
                {
                    // The Off1 guide is hidden in clamp mode because the first point is then
                    // pinned at x = 0, not at Off1.
                    vLines[0].IsVisible = false;
                    vTexts[0].IsVisible = false;
                }
                else
                {
                    vLines[0].X = model.ToUIDuty(db.DutyOff1);
                    vLines[0].Max = model.ToUISpeed(db.SpeedLow, true);
                    vLines[0].IsVisible = true;
                    vLines[0].PositionLabel = true;

                    vTexts[0].X = model.ToUIDuty(db.DutyOff1);
                    vTexts[0].Label = model.DutyOff1Name;
                    vTexts[0].IsVisible = true;
                }

                // Low
                vLines[1].X = model.ToUIDuty(db.DutyLow);
                // Each vertical guide rises to its breakpoint's speed, so it meets the curve point
                // at the top.
                vLines[1].Max = model.ToUISpeed(db.SpeedLow, true);
                vLines[1].IsVisible = true;
                vTexts[1].X = model.ToUIDuty(db.DutyLow);
                vTexts[1].Label = model.DutyLowName;
                vTexts[1].IsVisible = true;

                // A
                if (model.ToUIDuty(db.DutyA) == 0)
                {
                    vLines[2].IsVisible = false;
                    vTexts[2].IsVisible = false;
                }
                else
                {
                    vLines[2].X = model.ToUIDuty(db.DutyA);
                    vLines[2].Max = model.ToUISpeed(db.SpeedA, true);
                    vLines[2].IsVisible = true;
                    vTexts[2].X = model.ToUIDuty(db.DutyA);
                    vTexts[2].Label = model.DutyAName;
                    vTexts[2].IsVisible = true;
                }

                // B
                if (model.ToUIDuty(db.DutyB) == 0)
                {
                    vLines[3].IsVisible = false;
                    vTexts[3].IsVisible = false;
                }
                else
                {
                    vLines[3].X = model.ToUIDuty(db.DutyB);
                    vLines[3].Max = model.ToUISpeed(db.SpeedB, true);
                    vLines[3].IsVisible = true;
                    vTexts[3].X = model.ToUIDuty(db.DutyB);
                    vTexts[3].Label = model.DutyBName;
                    vTexts[3].IsVisible = true;
                }

                // C
                if (model.ToUIDuty(db.DutyC) == 0)
                {
                    vLines[4].IsVisible = false;
                    vTexts[4].IsVisible = false;
                }
                else
                {
                    vLines[4].X = model.ToUIDuty(db.DutyC);
                    vLines[4].Max = model.ToUISpeed(db.SpeedC, true);
                    vLines[4].IsVisible = true;
                    vTexts[4].X = model.ToUIDuty(db.DutyC);
                    vTexts[4].Label = model.DutyCName;
                    vTexts[4].IsVisible = true;
                }

                // D
                if (model.ToUIDuty(db.DutyD) == 0)
                {
                    vLines[5].IsVisible = false;
                    vTexts[5].IsVisible = false;
                }
                else
                {
                    vLines[5].X = model.ToUIDuty(db.DutyD);
                    vLines[5].Max = model.ToUISpeed(db.SpeedD, true);
                    vLines[5].IsVisible = true;
                    vTexts[5].X = model.ToUIDuty(db.DutyD);
                    vTexts[5].Label = model.DutyDName;
                    vTexts[5].IsVisible = true;
                }

                // E
                if (model.ToUIDuty(db.DutyE) == 0)
                {
                    vLines[6].IsVisible = false;
                    vTexts[6].IsVisible = false;
                }
                else
                {
                    vLines[6].X = model.ToUIDuty(db.DutyE);
                    vLines[6].Max = model.ToUISpeed(db.SpeedE, true);
                    vLines[6].IsVisible = true;
                    vTexts[6].X = model.ToUIDuty(db.DutyE);
                    vTexts[6].Label = model.DutyEName;
                    vTexts[6].IsVisible = true;
                }


                // F
                if (model.ToUIDuty(db.DutyF) == 0)
                {
                    vLines[7].IsVisible = false;
                    vTexts[7].IsVisible = false;
                }
                else
                {
                    vLines[7].X = model.ToUIDuty(db.DutyF);
                    vLines[7].Max = model.ToUISpeed(db.SpeedF, true);
                    vLines[7].IsVisible = true;
                    vTexts[7].X = model.ToUIDuty(db.DutyF);
                    vTexts[7].Label = model.DutyFName;
                    vTexts[7].IsVisible = true;
                }

                // High
                vLines[8].X = model.ToUIDuty(db.DutyHigh);
                // High's vertical guide is always drawn, as is Low's.
                vLines[8].Max = model.ToUISpeed(db.SpeedHigh, true);
                vLines[8].IsVisible = true;
                vTexts[8].X = model.ToUIDuty(db.DutyHigh);
                vTexts[8].Label = model.DutyHighName;
                vTexts[8].IsVisible = true;

                // Off2
                if (db.DutyHighClampMode)
                {
                    vLines[9].IsVisible = false;
                    vTexts[9].IsVisible = false;
                }
                else
                {
                    vLines[9].X = model.ToUIDuty(db.DutyOff2);
                    vLines[9].Max = model.ToUISpeed(db.SpeedHigh, true);
                    vLines[9].IsVisible = true;
                    vTexts[9].X = model.ToUIDuty(db.DutyOff2);
                    vTexts[9].Label = model.DutyOff2Name;
                    vTexts[9].IsVisible = true;
                }
                break;
            // Two curves: the forward one (Off1, Low, A, B, C) against the left axis and the
            // reverse one (D, E, F, High, Off2) against the right axis.
            case SpeedProfileMode.TwoDirection:
                // Only PwmRemap and the speed case label the right axis; the power and current
                // cases leave its caption as it was.
                if (db.CurveMode == CurveMode.PwmRemap)
                {
                    plot1.Plot.LeftAxis.Label("Output Duty (%)");
                    plot1.Plot.RightAxis.Label("Output Duty (%)");
                }
                else if (db.CurveMode == CurveMode.PowerLoop)
                {
                    plot1.Plot.LeftAxis.Label("Output Power (mW)");
                }
                else if (db.CurveMode == CurveMode.CurrentLoop)
                {
                    plot1.Plot.LeftAxis.Label("Output Current (A)");
                }
                else
                {
                    plot1.Plot.LeftAxis.Label(db_basic.SpeedViewType == SpeedViewType.Electrical ? "Motor Electrical Frequency (Hz)" : "Motor Mechanical Frequency (RPM)");
                    plot1.Plot.RightAxis.Label(db_basic.SpeedViewType == SpeedViewType.Electrical ? "Motor Electrical Frequency (Hz)" : "Motor Mechanical Frequency (RPM)");
                }

                // The bottom caption is the same for all curve modes in this branch.
                plot1.Plot.BottomAxis.Label("Input Duty");


                // Hides everything first; the steps below then turn on the guides this layout
                // uses.
                hLines.ToList().ForEach(line => line.IsVisible = false);
                vLines.ToList().ForEach(line => line.IsVisible = false);
                hTexts.ToList().ForEach(text => text.IsVisible = false);
                hTexts.ToList().ForEach(text => text.X = 0);
                vTexts.ToList().ForEach(text => text.IsVisible = false);
                scatterForward.IsVisible = true;
                // Turns step rendering off for the forward curve, so its points are joined by
                // straight segments.
                scatterForward.StepDisplay = false;
                scatterReverse.IsVisible = true;


                // Right-axis ticks are shown because the reverse curve is scaled against that
                // axis.
                plot1.Plot.RightAxis.Ticks(true);
                // Both pairs of arrays have 7 slots, so one loop sets all four to NaN.
                for (int i = 0; i < dataForwardX.Length; i++)
                {
                    dataForwardX[i] = double.NaN;
                    dataForwardY[i] = double.NaN;
                    dataReverseX[i] = double.NaN;
                    dataReverseY[i] = double.NaN;
                }
                // Unlike the Linear branch, the pending speed here is kept in database units and
                // converted when it is placed.
                bool stairPendingTwoDirection = false;
                double speedLastStairTwoDirection = 0;

                // The first two forward points follow the same clamp and Low rules as slots 0 and
                // 1 in Linear mode.
                dataForwardX[0] = db.DutyLowClampMode ? 0 : model.ToUIDuty(db.DutyOff1);
                dataForwardY[0] = model.ToUISpeed(db.SpeedLow, true);
                dataForwardX[1] = model.ToUIDuty(db.DutyLow);
                dataForwardY[1] = model.ToUISpeed(db.SpeedLow, true);
                if (db.DutyMinStair)
                {
                    stairPendingTwoDirection = true;
                    speedLastStairTwoDirection = db.SpeedLow;
                }

                // A is optional, as in Linear mode, but B and C are always plotted on the forward
                // curve.
                if (model.ToUIDuty(db.DutyA) != 0)
                {
                    if (stairPendingTwoDirection)
                    {
                        dataForwardX[2] = model.ToUIDuty(db.DutyA);
                        dataForwardY[2] = model.ToUISpeed(speedLastStairTwoDirection, true);
                        stairPendingTwoDirection = false;
                    }

                    dataForwardX[3] = model.ToUIDuty(db.DutyA);
                    dataForwardY[3] = model.ToUISpeed(db.SpeedA, true);
                    if (db.DutyAStair)
                    {
                        stairPendingTwoDirection = true;
                        speedLastStairTwoDirection = db.SpeedA;
                    }
                }
                // Any stair still pending after A (or after Low, when A is unused) lands at B's
                // duty in slot 4.
                if (stairPendingTwoDirection)
                {
                    dataForwardX[4] = model.ToUIDuty(db.DutyB);
                    dataForwardY[4] = model.ToUISpeed(speedLastStairTwoDirection, true);
                    stairPendingTwoDirection = false;
                }
                dataForwardX[5] = model.ToUIDuty(db.DutyB);
                dataForwardY[5] = model.ToUISpeed(db.SpeedB, true);
                // C is drawn at B's speed, so the forward curve ends with a flat segment from B to
                // C.
                dataForwardX[6] = model.ToUIDuty(db.DutyC);
                dataForwardY[6] = model.ToUISpeed(db.SpeedB, true);


                // The reverse curve starts with no pending stair of its own.
                stairPendingTwoDirection = false;
                speedLastStairTwoDirection = 0;
                // D and E share D's speed, so the reverse curve opens with a flat segment from D
                // to E.
                dataReverseX[0] = model.ToUIDuty(db.DutyD);
                dataReverseY[0] = model.ToUISpeed(db.SpeedD, true);
                dataReverseX[1] = model.ToUIDuty(db.DutyE);
                dataReverseY[1] = model.ToUISpeed(db.SpeedD, true);
                // E's stair flag carries D's speed, the level of the E point, on to F or High.
                if (db.DutyEStair)
                {
                    stairPendingTwoDirection = true;
                    speedLastStairTwoDirection = db.SpeedD;
                }

                // F is optional; D, E, High and Off2 are always plotted on the reverse curve.
                if (model.ToUIDuty(db.DutyF) != 0)
                {
                    if (stairPendingTwoDirection)
                    {
                        dataReverseX[2] = model.ToUIDuty(db.DutyF);
                        dataReverseY[2] = model.ToUISpeed(speedLastStairTwoDirection, true);
                        stairPendingTwoDirection = false;
                    }

                    dataReverseX[3] = model.ToUIDuty(db.DutyF);
                    dataReverseY[3] = model.ToUISpeed(db.SpeedF, true);
                    if (db.DutyFStair)
                    {
                        stairPendingTwoDirection = true;
                        speedLastStairTwoDirection = db.SpeedF;
                    }
                }
                // A stair still pending after F lands at High's duty in slot 4.
                if (stairPendingTwoDirection)
                {
                    dataReverseX[4] = model.ToUIDuty(db.DutyHigh);
                    dataReverseY[4] = model.ToUISpeed(speedLastStairTwoDirection, true);
                    stairPendingTwoDirection = false;
                }
                dataReverseX[5] = model.ToUIDuty(db.DutyHigh);
                dataReverseY[5] = model.ToUISpeed(db.SpeedHigh, true);
                // With the high clamp on, the reverse curve runs flat to the right edge at 100.
                dataReverseX[6] = db.DutyHighClampMode ? 100.0 : model.ToUIDuty(db.DutyOff2);
                dataReverseY[6] = model.ToUISpeed(db.SpeedHigh, true);



                // Both scatters now hold these arrays, and Scatter_Dragged reads drags back from
                // them.
                scatterForward.Update(dataForwardX, dataForwardY);
                scatterReverse.Update(dataReverseX, dataReverseY);



                // Guides 0 to 2 belong to the forward curve and run from the left axis out to Low,
                // A and B.
                hLines[0].Max = model.ToUIDuty(db.DutyLow);
                hLines[0].Y = model.ToUISpeed(db.SpeedLow, true);
                hLines[0].IsVisible = true;

                hTexts[0].Y = model.ToUISpeed(db.SpeedLow, true);
                hTexts[0].Label = model.SpeedLowName;
                hTexts[0].IsVisible = true;

                hLines[1].Max = model.ToUIDuty(db.DutyA);
                hLines[1].Y = model.ToUISpeed(db.SpeedA, true);
                hLines[1].IsVisible = true;

                hTexts[1].Y = model.ToUISpeed(db.SpeedA, true);
                hTexts[1].Label = model.SpeedAName;
                hTexts[1].IsVisible = true;

                hLines[2].Max = model.ToUIDuty(db.DutyB);
                hLines[2].Y = model.ToUISpeed(db.SpeedB, true);
                hLines[2].IsVisible = true;

                hTexts[2].Y = model.ToUISpeed(db.SpeedB, true);
                hTexts[2].Label = model.SpeedBName;
                hTexts[2].IsVisible = true;

                // Guides 3 to 5 belong to the reverse curve. Each starts at its breakpoint's duty
                // and extends to 200, past the 100 axis limit, so it reaches the right edge, and
                // it labels its value on the opposite (right) axis.
                hLines[3].Max = 200;
                hLines[3].Min = model.ToUIDuty(db.DutyE);
                hLines[3].Y = model.ToUISpeed(db.SpeedD, true);
                hLines[3].IsVisible = true;
                hLines[3].PositionLabelOppositeAxis = true;

                hTexts[3].Y = model.ToUISpeed(db.SpeedE, true);
                hTexts[3].Label = model.SpeedEName;
                // These captions sit centred at x = 100, the right edge of the duty axis, next to
                // where their guides end.
                hTexts[3].X = 100;
                hTexts[3].Alignment = Alignment.LowerCenter;
                hTexts[3].IsVisible = true;

                hLines[4].Min = model.ToUIDuty(db.DutyF);
                hLines[4].Max = 200;
                hLines[4].Y = model.ToUISpeed(db.SpeedF, true);
                hLines[4].IsVisible = true;
                hLines[4].PositionLabelOppositeAxis = true;

                hTexts[4].Y = model.ToUISpeed(db.SpeedF, true);
                hTexts[4].Label = model.SpeedFName;
                hTexts[4].X = 100;
                hTexts[4].Alignment = Alignment.LowerCenter;
                hTexts[4].IsVisible = true;

                hLines[5].Min = model.ToUIDuty(db.DutyHigh);
                hLines[5].Max = 200;
                hLines[5].Y = model.ToUISpeed(db.SpeedHigh, true);
                hLines[5].IsVisible = true;
                hLines[5].PositionLabelOppositeAxis = true;
                hTexts[5].Y = model.ToUISpeed(db.SpeedHigh, true);
                hTexts[5].Label = model.SpeedHighName;
                hTexts[5].X = 100;
                hTexts[5].Alignment = Alignment.LowerCenter;
                hTexts[5].IsVisible = true;


                // Off1 follows the same clamp rule as in Linear mode.
                if (db.DutyLowClampMode)
                {
                    vLines[0].IsVisible = false;
                    vTexts[0].IsVisible = false;
                }
                else
                {
                    vLines[0].X = model.ToUIDuty(db.DutyOff1);
                    vLines[0].Max = model.ToUISpeed(db.SpeedLow, true);
                    vLines[0].IsVisible = true;
                    vTexts[0].X = model.ToUIDuty(db.DutyOff1);
                    vTexts[0].Label = model.DutyOff1Name;
                    vTexts[0].IsVisible = true;
                }

                // low
                vLines[1].X = model.ToUIDuty(db.DutyLow);
                vLines[1].Max = model.ToUISpeed(db.SpeedLow, true);
                vLines[1].IsVisible = true;
                vTexts[1].X = model.ToUIDuty(db.DutyLow);
                vTexts[1].Label = model.DutyLowName;
                vTexts[1].IsVisible = true;

                // A
                vLines[2].X = model.ToUIDuty(db.DutyA);
                vLines[2].Max = model.ToUISpeed(db.SpeedA, true);
                vLines[2].IsVisible = true;
                vTexts[2].X = model.ToUIDuty(db.DutyA);
                vTexts[2].Label = model.DutyAName;
                vTexts[2].IsVisible = true;

                // B
                vLines[3].X = model.ToUIDuty(db.DutyB);
                vLines[3].Max = model.ToUISpeed(db.SpeedB, true);
                vLines[3].IsVisible = true;
                vTexts[3].X = model.ToUIDuty(db.DutyB);
                vTexts[3].Label = model.DutyBName;
                vTexts[3].IsVisible = true;

                // C
                vLines[4].X = model.ToUIDuty(db.DutyC);
                // C's vertical guide ends at B's speed, matching the height at which point 6 of
                // the forward curve is drawn.
                vLines[4].Max = model.ToUISpeed(db.SpeedB, true);
                vLines[4].IsVisible = true;
                vTexts[4].X = model.ToUIDuty(db.DutyC);
                vTexts[4].Label = model.DutyCName;
                vTexts[4].IsVisible = true;

                // D
                vLines[5].X = model.ToUIDuty(db.DutyD);
                vLines[5].Max = model.ToUISpeed(db.SpeedD, true);
                vLines[5].IsVisible = true;
                vTexts[5].X = model.ToUIDuty(db.DutyD);
                vTexts[5].Label = model.DutyDName;
                vTexts[5].IsVisible = true;

                // E
                vLines[6].X = model.ToUIDuty(db.DutyE);
                // E's vertical guide ends at D's speed, matching reverse point 1.
                vLines[6].Max = model.ToUISpeed(db.SpeedD, true);
                vLines[6].IsVisible = true;
                vTexts[6].X = model.ToUIDuty(db.DutyE);
                vTexts[6].Label = model.DutyEName;
                vTexts[6].IsVisible = true;


                // F
                vLines[7].X = model.ToUIDuty(db.DutyF);
                vLines[7].Max = model.ToUISpeed(db.SpeedF, true);
                vLines[7].IsVisible = true;
                vTexts[7].X = model.ToUIDuty(db.DutyF);
                vTexts[7].Label = model.DutyFName;
                vTexts[7].IsVisible = true;

                vLines[8].X = model.ToUIDuty(db.DutyHigh);
                vLines[8].Max = model.ToUISpeed(db.SpeedHigh, true);
                vLines[8].IsVisible = true;
                vTexts[8].X = model.ToUIDuty(db.DutyHigh);
                vTexts[8].Label = model.DutyHighName;
                vTexts[8].IsVisible = true;

                if (db.DutyHighClampMode)
                {
                    vLines[9].IsVisible = false;
                    vTexts[9].IsVisible = false;
                }
                else
                {
                    vLines[9].X = model.ToUIDuty(db.DutyOff2);
                    vLines[9].Max = model.ToUISpeed(db.SpeedHigh, true);
                    vLines[9].IsVisible = true;
                    vTexts[9].X = model.ToUIDuty(db.DutyOff2);
                    vTexts[9].Label = model.DutyOff2Name;
                    vTexts[9].IsVisible = true;
                }
                break;
        }

        // Both y axes get the same 0 to MaxSpeedValueSlider range, so forward and reverse values
        // line up at equal heights.
        if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode)
        {
            // In analog input mode the x range is 0.15 to 4.65 in voltage units.
            plot1.Plot.SetAxisLimits(0.15, 4.65, 0, model.MaxSpeedValueSlider);
            plot1.Plot.SetAxisLimits(0.15, 4.65, 0, model.MaxSpeedValueSlider, yAxisIndex: plot1.Plot.RightAxis.AxisIndex);
        }
        else
        {
            // Otherwise the x axis is the 0 to 100 duty range.
            plot1.Plot.SetAxisLimits(0, 100, 0, model.MaxSpeedValueSlider);
            plot1.Plot.SetAxisLimits(0, 100, 0, model.MaxSpeedValueSlider, yAxisIndex: plot1.Plot.RightAxis.AxisIndex);
        }

        // Renders the plot with the settings above, before the control refreshes.
        plot1.Plot.Render();


        // Dispatcher.Invoke runs Refresh on the thread that owns the control and waits for it to
        // finish; when called from that thread it runs directly.
        Dispatcher.Invoke(() => plot1.Refresh());

    }

    /// <summary>
    /// Only MaxSpeedValueSlider causes a redraw, because it sets the y-axis range.
    /// </summary>
    static string[] view_model_trigger_name = new string[]{
            nameof(SpeedProfileViewModel.MaxSpeedValueSlider),
        };
    /// <summary>
    /// Redraws only for the names listed above. A null PropertyName, the usual signal that all
    /// properties changed, matches no entry, so it does not redraw.
    /// </summary>
    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (view_model_trigger_name.Contains(e.PropertyName))
        {
            UpdatePlot();
        }
    }

    /// <summary>
    /// Every stored duty, speed, stair flag, clamp flag and mode that UpdatePlot reads; a property
    /// left out of this list would change without the chart following it.
    /// </summary>
    static string[] speed_db_trigger_name = new string[]{
            nameof(DBSpeedProfile.DutyHighClampMode),
            nameof(DBSpeedProfile.DutyLowClampMode),
            nameof(DBSpeedProfile.SpeedProfileMode),
            nameof(DBSpeedProfile.CurveMode),

            nameof(DBSpeedProfile.DutyLow),
            nameof(DBSpeedProfile.DutyHigh),
            nameof(DBSpeedProfile.DutyA),
            nameof(DBSpeedProfile.DutyB),
            nameof(DBSpeedProfile.DutyC),
            nameof(DBSpeedProfile.DutyD),
            nameof(DBSpeedProfile.DutyE),
            nameof(DBSpeedProfile.DutyF),

            nameof(DBSpeedProfile.DutyOff1),
            nameof(DBSpeedProfile.DutyOff2),
            nameof(DBSpeedProfile.DutyMinStair),
            nameof(DBSpeedProfile.DutyAStair),
            nameof(DBSpeedProfile.DutyBStair),
            nameof(DBSpeedProfile.DutyCStair),
            nameof(DBSpeedProfile.DutyDStair),
            nameof(DBSpeedProfile.DutyEStair),
            nameof(DBSpeedProfile.DutyFStair),

            nameof(DBSpeedProfile.SpeedHigh),
            nameof(DBSpeedProfile.SpeedLow),
            nameof(DBSpeedProfile.SpeedA),
            nameof(DBSpeedProfile.SpeedB),
            nameof(DBSpeedProfile.SpeedC),
            nameof(DBSpeedProfile.SpeedD),
            nameof(DBSpeedProfile.SpeedE),
            nameof(DBSpeedProfile.SpeedF),
        };
    /// <summary>
    /// Scatter_Dragged detaches this handler while it writes, so drags redraw only once, at the end
    /// of that handler.
    /// </summary>
    private void Db_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (speed_db_trigger_name.Contains(e.PropertyName))
        {
            UpdatePlot();
        }
    }

    /// <summary>
    /// Basic settings that change the chart's axes or units. MaxSpeed and CorrectionCoefficientGain
    /// are not read here, but a change to either still triggers a full rebuild through UpdatePlot.
    /// </summary>
    static string[] basic_db_trigger_name = new string[]{
            nameof(DBBasicSettings.MaxSpeed),
            nameof(DBBasicSettings.SpeedViewType),
            nameof(DBBasicSettings.CorrectionCoefficientGain),
            nameof(DBBasicSettings.SpeedInputMode),
        };
    private void Db_basic_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A match on any listed name rebuilds the whole chart; all other basic-settings changes,
        // such as the speed command set by a double-click, are ignored.
        if (basic_db_trigger_name.Contains(e.PropertyName))
        {
            UpdatePlot();
        }
    }
}
