/*
 * Exposes the speed-profile page's bindable state on top of the shared tuning database reached
 * through App.TuningContext.DBAll, which holds the SpeedProfile and BasicSettings objects. Change
 * notifications from both objects go into one handler. That handler re-raises notifications for
 * the properties derived here: the localized point labels, the enable flags of the optional curve
 * points A to F, the slider maximum and the computed DutySpeed. GetSpeedAtDuty evaluates the
 * configured curve by piecewise linear interpolation over breakpoints built from the Off, Low, A–F
 * and High points. ToUISpeed/ToDBSpeed and ToUIDuty/ToDBDuty convert between stored values and
 * displayed units. Apart from two fixed caption tables and the live motor frequency, every getter
 * reads the database afresh on each call, so results follow its current state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;




namespace MotorTuning
{
    internal class SpeedProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing value for LiveMotorFrequency; it is the only value this class stores that does
        /// not come from the database or a fixed caption table.
        /// </summary>
        private double liveMotorFrequency;

        /// <summary>
        /// These shortcuts resolve through App.TuningContext on every access, so they follow
        /// whatever objects DBAll holds at that moment rather than objects captured at
        /// construction.
        /// </summary>
        DBSpeedProfile db_speed { get { return App.TuningContext.DBAll.SpeedProfile; } }
        DBBasicSettings db_basic { get { return App.TuningContext.DBAll.BasicSettings; } }

        /// <summary>
        /// Builds a new dictionary on every read, mapping each divider item to its ratio caption.
        /// Ratios that do not end as short decimals are written as fractions (5/3, 4/3, 1/3).
        /// Entries are added from the largest ratio, 5, down to the smallest, 0.25.
        /// </summary>
        public Dictionary<FgDividerItem, string> SpeedPinFreqWithCaptions { get
            {
                // The keys are distinct, which matters because Dictionary.Add throws on a
                // duplicate key.
                Dictionary<FgDividerItem, string> SpeedPinFreqWithCaptions = new Dictionary<FgDividerItem, string>();
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV5_1X, "5");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV4_1X, "4");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV3_1X, "3");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV5_2X, "2.5");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV4_2X, "2");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV5_3X, "5/3");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV3_2X, "1.5");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV4_3X, "4/3");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV5_4X, "1.25");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV1_1X, "1");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV3_4X, "0.75");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV1_2X, "0.5");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV1_3X, "1/3");
                SpeedPinFreqWithCaptions.Add(FgDividerItem.DIV1_4X, "0.25");
                return SpeedPinFreqWithCaptions;
            }
        }

        /// <summary>
        /// Rebuilt on each read, so every caption is looked up in Application.Current.Resources at
        /// read time rather than once at construction.
        /// </summary>
        public Dictionary<CurveMode, string> CurveModeWithCaptions
        {
            get
            {
                // The cast to string expects each resource value to be a string; a resource of
                // another type under one of these keys would throw here.
                Dictionary<CurveMode, string> CurveModeWithCaptions = new Dictionary<CurveMode, string>();
                CurveModeWithCaptions.Add(CurveMode.NoCurve, (string)Application.Current.Resources["langNo Curve"]);
                CurveModeWithCaptions.Add(CurveMode.SpeedLoop, (string)Application.Current.Resources["langSpeed Loop"]);
                CurveModeWithCaptions.Add(CurveMode.PwmRemap, (string)Application.Current.Resources["langPWM Remap"]);
                CurveModeWithCaptions.Add(CurveMode.PowerLoop, (string)Application.Current.Resources["langPower Loop"]);
                CurveModeWithCaptions.Add(CurveMode.CurrentLoop, (string)Application.Current.Resources["langCurrent Loop"]);
                return CurveModeWithCaptions;
            }
        }
        /// <summary>
        /// Only Linear and TwoDirection get captions here; GetSpeedAtDuty also has a NoSpeedLoop
        /// case, which this list does not offer.
        /// </summary>
        public Dictionary<SpeedProfileMode, string> SpeedProfileModeWithCaptions
        {
            get
            {
                // Like the other caption getters, this one returns a new dictionary on each read.
                Dictionary<SpeedProfileMode, string> SpeedProfileModeWithCaptions = new Dictionary<SpeedProfileMode, string>();
                SpeedProfileModeWithCaptions.Add(SpeedProfileMode.Linear, (string)Application.Current.Resources["langLinear"]);
                SpeedProfileModeWithCaptions.Add(SpeedProfileMode.TwoDirection, (string)Application.Current.Resources["langTwo Direction"]);
                return SpeedProfileModeWithCaptions;
            }
        }

        /// <summary>
        /// The setter discards any assigned value. The table is built once per instance in the
        /// field below, and the same dictionary is returned on every read.
        /// </summary>
        public Dictionary<SpeedLoopAccelerate, string> SpeedLoopAccelerateWithCaptions {
            get { return _SpeedLoopAccelerateWithCaptions; }
            set { }
        }
        /// <summary>
        /// Six acceleration steps, each double the one before, from 1X to 32X.
        /// </summary>
        Dictionary<SpeedLoopAccelerate, string> _SpeedLoopAccelerateWithCaptions = new Dictionary<SpeedLoopAccelerate, string>() { { SpeedLoopAccelerate.Accelerate_1X, "1X" },
                                                                                                        { SpeedLoopAccelerate.Accelerate_2X, "2X" },
                                                                                                        { SpeedLoopAccelerate.Accelerate_4X, "4X" },
                                                                                                        { SpeedLoopAccelerate.Accelerate_8X, "8X" },
                                                                                                        { SpeedLoopAccelerate.Accelerate_16X, "16X" },
                                                                                                        { SpeedLoopAccelerate.Accelerate_32X, "32X" }};

       /// <summary>
       /// Same pattern as the acceleration table: fixed captions and a setter that does nothing.
       /// </summary>
       public Dictionary<ClockModeStartFreq, string> ClockModeStartFreqWithCaptions { get { return _ClockModeStartFreqWithCaptions; } set { } }
        /// <summary>
        /// The start frequencies go up in steps of 10 to 60, then jump to 80 and 100.
        /// ClockModeShutdownFrequency handles each of these same eight values.
        /// </summary>
        Dictionary<ClockModeStartFreq, string> _ClockModeStartFreqWithCaptions = new Dictionary<ClockModeStartFreq, string>() {{ClockModeStartFreq.StartFreq_10,"10"},
                                                                                                                                {ClockModeStartFreq.StartFreq_20,"20"},
                                                                                                                                  {ClockModeStartFreq.StartFreq_30,"30"},
                                                                                                                                      {ClockModeStartFreq.StartFreq_40,"40"},
                                                                                                                                          {ClockModeStartFreq.StartFreq_50,"50"},
                                                                                                                                              {ClockModeStartFreq.StartFreq_60,"60"},
                                                                                                                                                  {ClockModeStartFreq.StartFreq_80,"80"},
                                                                                                                                                    {ClockModeStartFreq.StartFreq_100,"100"},
                                                                                                                                                        };



        /// <summary>
        /// Hooks one handler to both database objects. Changes on either are then turned into
        /// notifications for the derived properties here; for example MaxSpeed and SpeedInputMode
        /// are read from BasicSettings and CurveMode from SpeedProfile.
        /// </summary>
        public SpeedProfileViewModel()
        {
            App.TuningContext.DBAll.BasicSettings.PropertyChanged += SpeedProfile_PropertyChanged;
            App.TuningContext.DBAll.SpeedProfile.PropertyChanged += SpeedProfile_PropertyChanged;
        
  
        }

        /// <summary>
        /// Turns a database property name into the names of this view model's properties that
        /// depend on it. The checks are separate ifs, not else-ifs, so one name can raise several
        /// notifications; DutyA, for example, raises SpeedAEnabled and also DutySpeed through the
        /// prefix test below. Names are compared as plain strings, so renaming a database property
        /// stops its refresh without any compile error.
        /// </summary>
        private void SpeedProfile_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // MaxSpeed starts with neither prefix tested below, so this branch is the one that
            // raises both dependants for it.
            if (e.PropertyName == "MaxSpeed")
            {
                OnPropertyChanged("MaxSpeedValueSlider");  OnPropertyChanged("DutySpeed");
            }
            // A point's enable flag is derived from its duty being non-zero. Any duty edit can
            // therefore flip the checkbox state, including the edits made by the enable setters
            // themselves.
            if (e.PropertyName == "DutyA") OnPropertyChanged("SpeedAEnabled");
            if (e.PropertyName == "DutyB") OnPropertyChanged("SpeedBEnabled");
            if (e.PropertyName == "DutyC") OnPropertyChanged("SpeedCEnabled");
            if (e.PropertyName == "DutyD") OnPropertyChanged("SpeedDEnabled");
            if (e.PropertyName == "DutyE") OnPropertyChanged("SpeedEEnabled");
            if (e.PropertyName == "DutyF") OnPropertyChanged("SpeedFEnabled");
            // DutySpeed reads the whole curve: every point (High and Low among them), offset,
            // clamp mode and stair.
            if (e.PropertyName != null && (e.PropertyName.StartsWith("Duty") || e.PropertyName.StartsWith("Speed"))) OnPropertyChanged("DutySpeed");
            // The duty labels read the speed input mode (voltage or duty).
            if (e.PropertyName == "SpeedInputMode") TriggerAllPropertiesChanged();

            // Switching either mode changes which resource key every label getter picks, and which
            // branch MaxSpeedValueSlider and ToUISpeed take, so all of them are raised together.
            if (e.PropertyName == "SpeedProfileMode" || e.PropertyName == "CurveMode")
            {
                OnPropertyChanged("DutySpeed");
                OnPropertyChanged("MaxSpeedValueSlider");

                // Output-side labels for every point, from the High and Low ends to A through F.
                OnPropertyChanged("SpeedHighName");
                OnPropertyChanged("SpeedLowName");
                OnPropertyChanged("SpeedAName");
                OnPropertyChanged("SpeedBName");
                OnPropertyChanged("SpeedCName");
                OnPropertyChanged("SpeedDName");
                OnPropertyChanged("SpeedEName");
                OnPropertyChanged("SpeedFName");

                // Input-side labels. These also depend on SpeedInputMode, whose change triggers
                // the full refresh above.
                OnPropertyChanged("DutyOff1Name");
                OnPropertyChanged("DutyOff2Name");
                OnPropertyChanged("DutyAName");
                OnPropertyChanged("DutyBName");
                OnPropertyChanged("DutyCName");
                OnPropertyChanged("DutyDName");
                OnPropertyChanged("DutyEName");
                OnPropertyChanged("DutyFName");
                OnPropertyChanged("DutyHighName");
                OnPropertyChanged("DutyLowName");

                // The enable flags depend only on the duties, but they are raised again here so
                // bound controls re-read them after a mode switch.
                OnPropertyChanged("SpeedAEnabled");
                OnPropertyChanged("SpeedBEnabled");
                OnPropertyChanged("SpeedCEnabled");
                OnPropertyChanged("SpeedDEnabled");
                OnPropertyChanged("SpeedEEnabled");
                OnPropertyChanged("SpeedFEnabled");
            }


            // DutySpeed evaluates the curve at I2cSpeedCommand. That name starts with neither
            // prefix, so it needs its own check for the displayed speed to move with a new
            // command.
            if (e.PropertyName == "I2cSpeedCommand") OnPropertyChanged("DutySpeed");

            // The shutdown frequency is a fixed function of the start frequency, so it is re-read
            // whenever the start frequency changes.
            if (e.PropertyName == "ClockModeStartFreq") OnPropertyChanged("ClockModeShutdownFrequency");
        }

        /// <summary>
        /// Label for the highest output point. NoCurve yields an empty label. SpeedLoop picks a
        /// label by profile mode, and PwmRemap, PowerLoop and CurrentLoop name the output quantity
        /// (duty, power or current). A curve mode outside these returns the literal "(null)", and a
        /// profile mode other than Linear or TwoDirection returns an empty string.
        /// </summary>
        public string SpeedHighName
        {
            get
            {
                // Only the profile is read here. Output labels do not depend on the speed input
                // mode, so BasicSettings is not consulted.
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                // NoCurve is checked first, so with no curve every output label is blank, whatever
                // the profile mode.
                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode== CurveMode.SpeedLoop)
                {

                        switch (db.SpeedProfileMode)
                        {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed High"]; 
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langReverse Speed High"];
                        default:
                            return "";
                        }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty High"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power High"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current High"];
                else return "(null)";


            }
        }

        /// <summary>
        /// Same decision order as SpeedHighName, with the Low keys for Linear and for the three
        /// output-based curve modes.
        /// </summary>
        public string SpeedLowName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed Low"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langForward Speed High"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty Low"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power Low"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current Low"];
                else return "(null)";
            }
        }


        /// <summary>
        /// Same decision order as SpeedHighName. In TwoDirection mode, A, B and C use Forward keys
        /// and D, E and F use Reverse keys. This matches GetSpeedAtDuty, where A to C shape the
        /// curve up to DutyC and D to F shape it from DutyD.
        /// </summary>
        public string SpeedAName
        {
            get
            {
                var ctx =App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed A"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langForward Speed A"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty A"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power A"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current A"];
                else return "(null)";


            }
        }


        /// <summary>
        /// Point B label; same branches as SpeedAName, with the B keys for Linear and the output
        /// modes.
        /// </summary>
        public string SpeedBName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed B"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langForward Speed Low"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty B"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power B"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current B"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point C label, the last point of the forward side in TwoDirection mode.
        /// </summary>
        public string SpeedCName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed C"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langForward Speed Low"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty C"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power C"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current C"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point D label, the first point of the reverse side in TwoDirection mode.
        /// </summary>
        public string SpeedDName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed D"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langReverse Speed Low"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty D"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power D"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current D"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point E label; same branches as SpeedDName, with the E keys for Linear and the output
        /// modes.
        /// </summary>
        public string SpeedEName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed E"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langReverse Speed Low"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty E"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power E"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current E"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point F label, the last optional point before High.
        /// </summary>
        public string SpeedFName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langSpeed F"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langReverse Speed F"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langOutput Duty F"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langOutput Power F"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langOutput Current F"];
                else return "(null)";
            }
        }

        /// <summary>
        /// Input-side labels differ from the output ones in two ways. First, after the NoCurve
        /// check, analog speed input overrides the curve mode and yields a voltage label, matching
        /// ToUIDuty, which shows duties as volts in that mode. Second, PwmRemap, PowerLoop and
        /// CurrentLoop share a single key per point.
        /// </summary>
        public string DutyOff1Name
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;
                if (db.CurveMode == CurveMode.NoCurve) return "";
                // db_basic reads the same BasicSettings object whose SpeedInputMode ToUIDuty
                // checks, so labels and displayed values switch to voltage together.
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) {  return (string)Application.Current.Resources["langInput Voltage Off"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty Off1"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty Off1"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap)        return (string)Application.Current.Resources["langInput Duty Off"];
                else if (db.CurveMode == CurveMode.PowerLoop)       return (string)Application.Current.Resources["langInput Duty Off"];
                else if (db.CurveMode == CurveMode.CurrentLoop)     return (string)Application.Current.Resources["langInput Duty Off"];
                else return "(null)";
            }
        }


        /// <summary>
        /// Label for the Low (start) duty point; same order as DutyOff1Name, with the Start keys
        /// for Linear and the input-duty modes.
        /// </summary>
        public string DutyLowName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;
                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage Start"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty Start"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty Low"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty Start"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty Start"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty Start"];
                else return "(null)";
            }
        }

        /// <summary>
        /// Point A input label; analog input gives a voltage label, otherwise the key depends on
        /// curve and profile mode.
        /// </summary>
        public string DutyAName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage A"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty A"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty A"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty A"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty A"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty A"];
                else return "(null)";
            }
        }


        /// <summary>
        /// Point B input label; the same branches as DutyAName with the B keys.
        /// </summary>
        public string DutyBName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage B"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty B"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty B"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty B"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty B"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty B"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point C input label. In TwoDirection mode DutyC also marks where GetSpeedAtDuty stops
        /// using the forward-side curve.
        /// </summary>
        public string DutyCName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage C"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty C"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty C"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty C"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty C"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty C"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point D input label. In TwoDirection mode DutyD marks where the reverse-side curve
        /// begins.
        /// </summary>
        public string DutyDName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage D"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty D"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty D"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty D"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty D"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty D"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point E input label; the same branches as DutyAName with the E keys.
        /// </summary>
        public string DutyEName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage E"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty E"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty E"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty E"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty E"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty E"];
                else return "(null)";
            }
        }
        /// <summary>
        /// Point F input label; the same branches as DutyAName with the F keys.
        /// </summary>
        public string DutyFName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langInput Voltage F"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty F"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty F"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langInput Duty F"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langInput Duty F"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langInput Duty F"];
                else return "(null)";
            }
        }


        /// <summary>
        /// For PwmRemap, PowerLoop and CurrentLoop this reuses the Linear SpeedLoop key langDuty
        /// High, not an Input Duty key. DutyOff2Name does the same with langDuty Off2.
        /// </summary>
        public string DutyHighName
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;


                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) { return (string)Application.Current.Resources["langVoltage High"]; }
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty High"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty High"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langDuty High"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langDuty High"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langDuty High"];
                else return "(null)";
            }
        }

        /// <summary>
        /// Label for the upper cut-off duty. In GetSpeedAtDuty, duties at or above this value take
        /// the High clamp result.
        /// </summary>
        public string DutyOff2Name
        {
            get
            {
                var ctx = App.TuningContext; DBSpeedProfile db = ctx.DBAll.SpeedProfile;
                if (db.CurveMode == CurveMode.NoCurve) return "";
                if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) return (string)Application.Current.Resources["langVoltage Off2"];
                else if (db.CurveMode == CurveMode.SpeedLoop)
                {

                    switch (db.SpeedProfileMode)
                    {
                        case SpeedProfileMode.Linear: return (string)Application.Current.Resources["langDuty Off2"];
                        case SpeedProfileMode.TwoDirection: return (string)Application.Current.Resources["langTwoDirectionDuty Off2"];
                        default:
                            return "";
                    }
                }
                else if (db.CurveMode == CurveMode.PwmRemap) return (string)Application.Current.Resources["langDuty Off2"];
                else if (db.CurveMode == CurveMode.PowerLoop) return (string)Application.Current.Resources["langDuty Off2"];
                else if (db.CurveMode == CurveMode.CurrentLoop) return (string)Application.Current.Resources["langDuty Off2"];
                else return "(null)";
            }
        }

        /// <summary>
        /// Maps each start frequency to a value 5 below it: StartFreq_30 gives 25 and StartFreq_100
        /// gives 95. An enum value outside the eight cases leaves freq at 0.
        /// </summary>
        public int ClockModeShutdownFrequency
        {
            get
            {
                int freq = 0;
                switch (App.TuningContext.DBAll.SpeedProfile.ClockModeStartFreq)
                {
                    case ClockModeStartFreq.StartFreq_10: freq = 5; break;
                    case ClockModeStartFreq.StartFreq_20: freq = 15; break;
                    case ClockModeStartFreq.StartFreq_30: freq = 25; break;
                    case ClockModeStartFreq.StartFreq_40: freq = 35; break;
                    case ClockModeStartFreq.StartFreq_50: freq = 45; break;
                    case ClockModeStartFreq.StartFreq_60: freq = 55; break;
                    case ClockModeStartFreq.StartFreq_80: freq = 75; break;
                    case ClockModeStartFreq.StartFreq_100: freq = 95; break;
                }
                return freq;
            }
        }

        /// <summary>
        /// Upper bound for the max-speed slider, in displayed units. The branch order matters.
        /// PwmRemap comes first with a fixed 100. Power and current loops convert MaxSpeed through
        /// ToUISpeed without the correction coefficient. Electrical view shows MaxSpeed raw. Every
        /// remaining case, NoCurve or SpeedLoop with mechanical view, converts to rpm.
        /// </summary>
        public double MaxSpeedValueSlider
        {
            get
            {
                // Stays 0 only when the mechanical branch meets zero pole pairs.
                double UiMaxSpeed = 0;
                TuningContext ctx = App.TuningContext;
                DBSpeedProfile sp = ctx.DBAll.SpeedProfile;
                DBBasicSettings bs = ctx.DBAll.BasicSettings;
                // The conversion goes through App.SpeedProfileViewModel rather than this instance.
                // ToUISpeed reads only the shared database, so either instance gives the same
                // number.
                var spvm = App.SpeedProfileViewModel;

                // Mechanical example: MaxSpeed 100 with 4 pole pairs gives 100 * 60 / 4 = 1500.
                // Zero pole pairs gives 0 instead of a division by zero.
                if (ctx.DBAll.SpeedProfile.CurveMode == CurveMode.PwmRemap)  UiMaxSpeed = 100;
                else if (sp.CurveMode == CurveMode.PowerLoop || sp.CurveMode == CurveMode.CurrentLoop) UiMaxSpeed = spvm.ToUISpeed(bs.MaxSpeed, false); //Calculate power or current
                else if (bs.SpeedViewType == SpeedViewType.Electrical) UiMaxSpeed = bs.MaxSpeed; //existing maxSpeed otherwise
                else UiMaxSpeed = App.TuningContext.DBAll.BasicSettings.PolePairs == 0 ? 0 : ((bs.MaxSpeed) * 60 / App.TuningContext.DBAll.BasicSettings.PolePairs); //SpeedLoopMechanical     
                return UiMaxSpeed;
            }
        }

        /// <summary>
        /// A point counts as enabled exactly when its stored duty is non-zero; there is no separate
        /// flag. A point whose duty is typed as 0 therefore reads as disabled.
        /// </summary>
        public bool SpeedAEnabled
        {
            get { return App.TuningContext.DBAll.SpeedProfile.DutyA != 0.0; }
            // Enabling places the new point halfway, in both duty and speed, between its nearest
            // enabled neighbours. On the left that is DutyLow/SpeedLow, because A has no lower
            // optional point. On the right it is the first non-zero of B to F, else
            // DutyHigh/SpeedHigh. Disabling zeroes both the duty and the speed.
            set
            {
                DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
                double left_duty = 0, right_duty = 0, left_speed = 0, right_speed = 0;

                // Example: DutyLow 20 / SpeedLow 100 and DutyB 60 / SpeedB 500 give DutyA 40 and
                // SpeedA 300.
                if(value == true)
                {
                    left_duty = sp.DutyLow;
                    // The right neighbour is searched upward from B, so points that are already
                    // enabled further out are skipped in favour of the closest one.
                    if (sp.DutyB != 0) { right_duty = sp.DutyB; right_speed = sp.SpeedB; }
                    else if (sp.DutyC != 0) { right_duty = sp.DutyC; right_speed = sp.SpeedC; }
                    else if (sp.DutyD != 0) { right_duty = sp.DutyD; right_speed = sp.SpeedD; }
                    else if (sp.DutyE != 0) { right_duty = sp.DutyE; right_speed = sp.SpeedE; }
                    else if (sp.DutyF != 0) { right_duty = sp.DutyF; right_speed = sp.SpeedF; }
                    else { right_duty = sp.DutyHigh; right_speed = sp.SpeedHigh; }

                    left_speed = sp.SpeedLow;

                    // Duty is written before speed. If the profile reports the DutyA change, the
                    // handler above raises SpeedAEnabled and DutySpeed at once.
                    sp.DutyA = (left_duty + right_duty) / 2.0;
                    sp.SpeedA = (right_speed + left_speed) / 2.0;

                }
                else
                {
                    // Zeroing the duty is what disables the point; the speed is cleared as well,
                    // so a later enable starts from a fresh midpoint.
                    sp.DutyA = 0.0;
                    sp.SpeedA = 0.0;

                }
                // Raised here whether or not the profile's own notification already reached the
                // handler.
                OnPropertyChanged("SpeedAEnabled");
            }
        }

        /// <summary>
        /// Same midpoint rule as SpeedAEnabled. The left neighbour is A if enabled, else Low; the
        /// right neighbour is the first enabled of C to F, else High.
        /// </summary>
        public bool SpeedBEnabled
        {
            get { return App.TuningContext.DBAll.SpeedProfile.DutyB != 0.0; }
            set
            {
                DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
                double left_duty = 0, right_duty = 0, left_speed = 0, right_speed = 0;

                // Example: A and C to F disabled, DutyLow 20/SpeedLow 100, DutyHigh 80/SpeedHigh
                // 900 give DutyB 50 and SpeedB 500.
                if (value == true)
                {
                    //Left Duty
                    if (sp.DutyA != 0) { left_duty = sp.DutyA; left_speed = sp.SpeedA; }
                    else { left_duty = sp.DutyLow; left_speed = sp.SpeedLow; }
                    //Right Duty
                    if (sp.DutyC != 0) { right_duty = sp.DutyC; right_speed = sp.SpeedC; }
                    else if (sp.DutyD != 0) { right_duty = sp.DutyD; right_speed = sp.SpeedD; }
                    else if (sp.DutyE != 0) { right_duty = sp.DutyE; right_speed = sp.SpeedE; }
                    else if (sp.DutyF != 0) { right_duty = sp.DutyF; right_speed = sp.SpeedF; }
                    else { right_duty = sp.DutyHigh; right_speed = sp.SpeedHigh; }

                    // The midpoint lies strictly between its neighbours only if their duties
                    // differ; equal neighbours give the same duty again.
                    sp.DutyB = (left_duty + right_duty) / 2.0;
                    sp.SpeedB = (right_speed + left_speed) / 2.0;

                }
                else
                {
                    sp.DutyB = 0.0;
                    sp.SpeedB = 0.0;

                }
                OnPropertyChanged("SpeedBEnabled");
            }
        }

        /// <summary>
        /// The left neighbour is searched downward through B, A, then Low; the right neighbour
        /// upward through D, E, F, then High.
        /// </summary>
        public bool SpeedCEnabled
        {
            get { return App.TuningContext.DBAll.SpeedProfile.DutyC != 0.0; }
            set
            {
                DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
                double left_duty = 0, right_duty = 0, left_speed = 0, right_speed = 0;

                // Example: B enabled at 40/300 and D enabled at 60/700 give DutyC 50 and SpeedC
                // 500.
                if (value == true)
                {
                    //Left Duty
                    if(sp.DutyB != 0) { left_duty = sp.DutyB; left_speed = sp.SpeedB; }
                    else if (sp.DutyA != 0) { left_duty = sp.DutyA; left_speed = sp.SpeedA; }
                    else { left_duty = sp.DutyLow; left_speed = sp.SpeedLow; }
                    //Right Duty
                    if (sp.DutyD != 0) { right_duty = sp.DutyD; right_speed = sp.SpeedD; }
                    else if (sp.DutyE != 0) { right_duty = sp.DutyE; right_speed = sp.SpeedE; }
                    else if (sp.DutyF != 0) { right_duty = sp.DutyF; right_speed = sp.SpeedF; }
                    else { right_duty = sp.DutyHigh; right_speed = sp.SpeedHigh; }

                    sp.DutyC = (left_duty + right_duty) / 2.0;
                    sp.SpeedC = (right_speed + left_speed) / 2.0;

                }
                else
                {
                    sp.DutyC = 0.0;
                    sp.SpeedC = 0.0;

                }
                OnPropertyChanged("SpeedCEnabled");
            }
        }

        /// <summary>
        /// The left search runs C, B, A, Low and the right search runs E, F, High; the enabled
        /// points closest to D on each side win.
        /// </summary>
        public bool SpeedDEnabled
        {
            get { return App.TuningContext.DBAll.SpeedProfile.DutyD != 0.0; }
            set
            {
                DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
                double left_duty = 0, right_duty = 0, left_speed = 0, right_speed = 0;

                if (value == true)
                {
                    //Left Duty
                    if (sp.DutyC != 0) { left_duty = sp.DutyC; left_speed = sp.SpeedC; }
                    else if (sp.DutyB != 0) { left_duty = sp.DutyB; left_speed = sp.SpeedB; }
                    else if (sp.DutyA != 0) { left_duty = sp.DutyA; left_speed = sp.SpeedA; }
                    else { left_duty = sp.DutyLow; left_speed = sp.SpeedLow; }
                    //Right Duty
                    if (sp.DutyE != 0) { right_duty = sp.DutyE; right_speed = sp.SpeedE; }
                    else if (sp.DutyF != 0) { right_duty = sp.DutyF; right_speed = sp.SpeedF; }
                    else { right_duty = sp.DutyHigh; right_speed = sp.SpeedHigh; }

                    sp.DutyD = (left_duty + right_duty) / 2.0;
                    sp.SpeedD = (right_speed + left_speed) / 2.0;

                }
                else
                {
                    sp.DutyD = 0.0;
                    sp.SpeedD = 0.0;

                }
                OnPropertyChanged("SpeedDEnabled");
            }
        }

        /// <summary>
        /// The left search runs D, C, B, A, Low; on the right only F is checked before falling back
        /// to High.
        /// </summary>
        public bool SpeedEEnabled
        {
            get { return App.TuningContext.DBAll.SpeedProfile.DutyE != 0.0; }
            set
            {
                DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
                double left_duty = 0, right_duty = 0, left_speed = 0, right_speed = 0;

                if (value == true)
                {
                    //Left Duty
                    if (sp.DutyD != 0) { left_duty = sp.DutyD; left_speed = sp.SpeedD; }
                    else if (sp.DutyC != 0) { left_duty = sp.DutyC; left_speed = sp.SpeedC; }
                    else if (sp.DutyB != 0) { left_duty = sp.DutyB; left_speed = sp.SpeedB; }
                    else if (sp.DutyA != 0) { left_duty = sp.DutyA; left_speed = sp.SpeedA; }
                    else { left_duty = sp.DutyLow; left_speed = sp.SpeedLow; }
                    //Right Duty
                    if (sp.DutyF != 0) { right_duty = sp.DutyF; right_speed = sp.SpeedF; }
                    else { right_duty = sp.DutyHigh; right_speed = sp.SpeedHigh; }

                    sp.DutyE = (left_duty + right_duty) / 2.0;
                    sp.SpeedE = (right_speed + left_speed) / 2.0;

                }
                else
                {
                    sp.DutyE = 0.0;
                    sp.SpeedE = 0.0;

                }
                OnPropertyChanged("SpeedEEnabled");
            }
        }

        /// <summary>
        /// F has no optional point above it, so its right neighbour is always High. Example: only E
        /// enabled at 60/600 with High at 80/900 gives DutyF 70 and SpeedF 750.
        /// </summary>
        public bool SpeedFEnabled
        {
            get { return App.TuningContext.DBAll.SpeedProfile.DutyF != 0.0; }
            set
            {
                DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
                double left_duty = 0, right_duty = 0, left_speed = 0, right_speed = 0;

                if (value == true)
                {
                    //Left Duty
                    if (sp.DutyE != 0) { left_duty = sp.DutyE; left_speed = sp.SpeedE; }
                    else if (sp.DutyD != 0) { left_duty = sp.DutyD; left_speed = sp.SpeedD; }
                    else if (sp.DutyC != 0) { left_duty = sp.DutyC; left_speed = sp.SpeedC; }
                    else if (sp.DutyB != 0) { left_duty = sp.DutyB; left_speed = sp.SpeedB; }
                    else if (sp.DutyA != 0) { left_duty = sp.DutyA; left_speed = sp.SpeedA; }
                    else { left_duty = sp.DutyLow; left_speed = sp.SpeedLow; }
                    //Right Duty
                    right_duty = sp.DutyHigh; right_speed = sp.SpeedHigh;
                    
                    sp.DutyF = (left_duty + right_duty) / 2.0;
                    sp.SpeedF = (right_speed + left_speed) / 2.0;

                }
                else
                {
                    sp.DutyF = 0.0;
                    sp.SpeedF = 0.0;

                }
                OnPropertyChanged("SpeedFEnabled");
            }
        }

        /// <summary>
        /// Evaluates the configured curve at duty_percent and returns speed in stored units;
        /// DutySpeed passes the result through ToUISpeed. Outside the Off1..Off2 window the result
        /// is a clamp value when the matching clamp mode is set, else 0: SpeedLow below Off1,
        /// SpeedHigh at or above Off2. Inside the window, parallel duty and speed breakpoint lists
        /// are built, and the first segment with axisDuty[i] &lt;= duty &lt; axisDuty[i+1] is
        /// interpolated linearly.
        /// </summary>
        public double GetSpeedAtDuty(double duty_percent)
        {
            var ctx = App.TuningContext;
            DBSpeedProfile sp = ctx.DBAll.SpeedProfile;

            // Stays 0 for NoSpeedLoop, for any unlisted profile mode, and when no segment contains
            // the duty.
            double speed = 0;

            List<double> axisDuty = new List<double>();
            List<double> axisSpeed = new List<double>();

            switch (sp.SpeedProfileMode)
            {
                case SpeedProfileMode.Linear:
                    {
                        //Off1
                        if (duty_percent < sp.DutyOff1) speed = sp.DutyLowClampMode ? sp.SpeedLow : 0.0;
                        //Off2
                        else if (duty_percent >= sp.DutyOff2) speed = sp.DutyHighClampMode ? sp.SpeedHigh : 0.0;
                        else //Speed calculation
                        {

                            // The curve starts flat: from DutyOff1 to DutyLow the speed is
                            // SpeedLow at both ends.
                            axisDuty.Add(sp.DutyOff1); axisDuty.Add(sp.DutyLow);     axisSpeed.Add(sp.SpeedLow);    axisSpeed.Add(sp.SpeedLow);

                            // Stair handling: when a point's Stair flag is set, the next
                            // breakpoint is preceded by an extra breakpoint at the same duty
                            // carrying the earlier speed, so the curve holds flat and then steps.
                            // Example: Low 20/100 with DutyMinStair and A at 40/300 give
                            // breakpoints (20,100), (40,100), (40,300); duty 30 then yields 100
                            // instead of 200.
                            bool write_stair = false; double last_stair_speed = 0; 
                            if (sp.DutyMinStair) { write_stair = true; last_stair_speed = sp.SpeedLow; }

                            // Disabled points (duty 0) are left out entirely, so the curve joins
                            // the nearest enabled points directly.
                            if (sp.DutyA != 0)
                            {
                                // The inserted stair breakpoint and the real one share a duty,
                                // which makes a zero-width segment. The half-open test duty >= a
                                // && duty < b can never match it, so the division by their zero
                                // difference is never evaluated.
                                if (write_stair) { axisDuty.Add(sp.DutyA); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyA); axisSpeed.Add(sp.SpeedA);
                                if (sp.DutyAStair) { write_stair = true; last_stair_speed = sp.SpeedA; }
                            }

                            if (sp.DutyB != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyB); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyB); axisSpeed.Add(sp.SpeedB);
                                if (sp.DutyBStair) { write_stair = true; last_stair_speed = sp.SpeedB; }
                            }

                            if (sp.DutyC != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyC); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyC); axisSpeed.Add(sp.SpeedC);
                                if (sp.DutyCStair) { write_stair = true; last_stair_speed = sp.SpeedC; }
                            }

                            if (sp.DutyD != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyD); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyD); axisSpeed.Add(sp.SpeedD);
                                if (sp.DutyDStair) { write_stair = true; last_stair_speed = sp.SpeedD; }
                            }

                            if (sp.DutyE != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyE); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyE); axisSpeed.Add(sp.SpeedE);
                                if (sp.DutyEStair) { write_stair = true; last_stair_speed = sp.SpeedE; }
                            }

                            if (sp.DutyF != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyF); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyF); axisSpeed.Add(sp.SpeedF);
                                if (sp.DutyFStair) { write_stair = true; last_stair_speed = sp.SpeedF; }
                            }

                            // A stair still pending after the last enabled point, or after Low
                            // when none is enabled, is closed at DutyHigh.
                            if (write_stair) { axisDuty.Add(sp.DutyHigh); axisSpeed.Add(last_stair_speed); }

                            // The tail of the curve reaches SpeedHigh at DutyHigh and holds it
                            // flat to DutyOff2.
                            axisDuty.Add(sp.DutyHigh); axisDuty.Add(sp.DutyOff2);    axisSpeed.Add(sp.SpeedHigh); axisSpeed.Add(sp.SpeedHigh);     axisSpeed.Add(sp.SpeedHigh);

                            // Worked example without stairs: Off1 10, Low 20/100, A 40/300, High
                            // 80/900, Off2 90. Duty 30 falls in [20,40): 100 + (300 - 100) * (30 -
                            // 20) / (40 - 20) = 200. Duty 60 falls in [40,80): 300 + 600 * 20 / 40
                            // = 600. Breakpoints must rise in duty for a segment to be found.
                            for (int i = 0; i < axisDuty.Count - 1; i++)
                            {
                                if(duty_percent >= axisDuty[i] && duty_percent < axisDuty[i+1])
                                {
                                    speed = (axisSpeed[i] + ((axisSpeed[i+1] - axisSpeed[i]) * ((duty_percent - axisDuty[i]) / (axisDuty[i + 1] - axisDuty[i]))));
                                    break;
                                }
                            }
                        }
                    }  
                    break;

                // TwoDirection splits the window in two. Up to DutyC, the lower curve built from
                // Low, A, B and C is used; from DutyD, the upper curve built from D, E, F and
                // High. Between DutyC and DutyD no branch assigns speed, so it stays 0.
                case SpeedProfileMode.TwoDirection:
                    {
                        // The clamp tests come first, so a duty below Off1 or at or above Off2
                        // never reaches either curve.
                        if(duty_percent < sp.DutyOff1) //Off1
                        {
                            speed = sp.DutyLowClampMode ? sp.SpeedLow : 0.0;
                        }
                        else if (duty_percent >= sp.DutyOff2)//Off2
                        {
                            speed = sp.DutyHighClampMode ? sp.SpeedHigh : 0.0;
                        }
                        else if (duty_percent <= sp.DutyC)
                        {
                            // The lower curve begins flat from DutyOff1 to DutyLow at SpeedLow, as
                            // in Linear mode.
                            axisDuty.Add(sp.DutyOff1);    axisDuty.Add(sp.DutyLow);
                            axisSpeed.Add(sp.SpeedLow);  axisSpeed.Add(sp.SpeedLow);

                            bool write_stair = false; double last_stair_speed = 0;
                            // In the lower curve, stairs are honoured only after Low and after A.
                            if (sp.DutyMinStair) { write_stair = true; last_stair_speed = sp.SpeedLow; }

                            if (sp.DutyA != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyA); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyA);    axisSpeed.Add(sp.SpeedA);
                                if (sp.DutyAStair) { write_stair = true; last_stair_speed = sp.SpeedA; }
                            }

                            if (sp.DutyB != 0)
                            {
                                if (write_stair) { axisDuty.Add(sp.DutyB); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                axisDuty.Add(sp.DutyB);    axisSpeed.Add(sp.SpeedB);
                            }
                            if (sp.DutyC != 0)            { axisDuty.Add(sp.DutyC); axisSpeed.Add(sp.SpeedB); }

                            // Same half-open segment search as in the Linear case.
                            for (int i = 0; i < axisDuty.Count - 1; i++)
                            {
                                if(duty_percent >= axisDuty[i] && duty_percent < axisDuty[i + 1])
                                {
                                    speed = (axisSpeed[i] + ((axisSpeed[i + 1] - axisSpeed[i]) * ((duty_percent- axisDuty[i]) / (axisDuty[i + 1]- axisDuty[i]))));
                                    break;
                                }
                            }
                        }
                        else if (duty_percent >= sp.DutyD)
                        {
                            // The upper curve has no flat lead-in; when D is enabled it starts at
                            // DutyD.
                            bool write_stair = false; double last_stair_speed = 0;

                            if (sp.DutyD != 0) {                           axisDuty.Add(sp.DutyD);  axisSpeed.Add(sp.SpeedD); }
                            if (sp.DutyE != 0)
                            {
                                                                           axisDuty.Add(sp.DutyE);  axisSpeed.Add(sp.SpeedD);
                                if (sp.DutyEStair) { write_stair = true; last_stair_speed = sp.SpeedD; }
                            }
                            if (sp.DutyF != 0)
                            {
                                  if (write_stair) { axisDuty.Add(sp.DutyF); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                                                           axisDuty.Add(sp.DutyF);   axisSpeed.Add(sp.SpeedF);
                                if (sp.DutyFStair) { write_stair = true; last_stair_speed = sp.SpeedF; }
                            }
                                  // A pending stair is closed at DutyHigh, and the curve then
                                  // holds SpeedHigh up to DutyOff2.
                                  if (write_stair) { axisDuty.Add(sp.DutyHigh); axisSpeed.Add(last_stair_speed); write_stair = false; }
                                                   axisDuty.Add(sp.DutyHigh); axisDuty.Add(sp.DutyOff2); axisSpeed.Add(sp.SpeedHigh); axisSpeed.Add(sp.SpeedHigh); axisSpeed.Add(sp.SpeedHigh);

                            for (int i = 0; i < axisDuty.Count - 1; i++)
                            {
                                if (duty_percent >= axisDuty[i] && duty_percent < axisDuty[i + 1])
                                {
                                    speed = (axisSpeed[i] + ((axisSpeed[i + 1] - axisSpeed[i]) * ((duty_percent - axisDuty[i]) / (axisDuty[i + 1] - axisDuty[i]))));
                                    break;
                                }
                            }

                        }
                        // The sign flip is applied after every branch, including the Off1/Off2
                        // clamp results. For example, duty 70 with an interpolated 600 returns
                        // -600, while duty exactly 50 stays positive.
                        if (duty_percent > 50.0) speed = -speed; //Reverse Direction Mode
                    }
                    break;

                // NoSpeedLoop leaves speed at 0.
                case SpeedProfileMode.NoSpeedLoop:
                    break;

            }
            return speed;
        }

        /// <summary>
        /// Converts a stored speed to display units according to curve mode. SpeedLoop with
        /// mechanical view and positive pole pairs gives rpm, e.g. 100 * 60 / 4 = 1500. Power and
        /// current loops scale by a factor that depends on CS_GAIN and, when coeff_enable is true,
        /// by CorrectionCoefficientGain. Any other combination returns the input unchanged:
        /// PwmRemap, NoCurve, electrical view, or zero pole pairs.
        /// </summary>
        public double ToUISpeed(double speed, bool coeff_enable = true)
        {
            double UiSpeed = speed;
            double coeff = 1.0;
            DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
            DBBasicSettings bs = App.TuningContext.DBAll.BasicSettings;
            // MaxSpeedValueSlider passes false, so the slider limit ignores the correction
            // coefficient; DutySpeed uses the default true.
            if (coeff_enable) { coeff = App.TuningContext.DBAll.BasicSettings.CorrectionCoefficientGain; }


            // The pole-pair test keeps the division safe; with 0 pole pairs a mechanical SpeedLoop
            // value passes through unchanged.
            if (sp.CurveMode == CurveMode.SpeedLoop && bs.SpeedViewType == SpeedViewType.Mechanical && bs.PolePairs > 0)
            {
                UiSpeed = (speed * 60.0) / bs.PolePairs; // RPM, Raw Speed
            }
            else if (sp.CurveMode == CurveMode.PowerLoop)
            {
                // A non-zero CS_GAIN halves the factor (4.882 instead of 9.764). Example: speed
                // 1000, CS_GAIN 0, coeff 1 gives 1000 * 10 * 9.764 / 1000 = 97.64.
                if (bs.CS_GAIN == 0)
                {
                    UiSpeed = (speed * 10.0 * 9.764) / 1000.0 * coeff;
                }
                else
                {
                    UiSpeed = (speed * 10.0 * 4.882) / 1000.0 * coeff;
                }

            }
            else if (sp.CurveMode == CurveMode.CurrentLoop)
            {
                // The current loop returns directly, using 0.61, or 0.305 for non-zero CS_GAIN;
                // speed 1000 with coeff 1 gives 6.1 or 3.05.
                if (bs.CS_GAIN == 0)
                {
                    return (speed * 10.0 * 0.61) / 1000.0 * coeff;
                }
                else
                {
                    return (speed * 10.0 * 0.305) / 1000.0 * coeff;
                }
            }
            return UiSpeed;
        }

        /// <summary>
        /// Inverse of ToUISpeed for values entered in display units, taking the same branches.
        /// Unlike ToUISpeed, it always divides by CorrectionCoefficientGain in the power and
        /// current branches, so it inverts the coeff_enable=true form.
        /// </summary>
        public double ToDBSpeed(double speed)
        {
            double dbSpeed = speed;
            DBSpeedProfile sp = App.TuningContext.DBAll.SpeedProfile;
            DBBasicSettings bs = App.TuningContext.DBAll.BasicSettings;



            // Same pole-pair guard as ToUISpeed, so with 0 pole pairs both directions pass the
            // value through. Example: 1500 rpm with 4 pole pairs gives 1500 / 60 * 4 = 100.
            if (sp.CurveMode == CurveMode.SpeedLoop && bs.SpeedViewType == SpeedViewType.Mechanical && bs.PolePairs > 0)
            {
                dbSpeed = (speed / 60.0) * bs.PolePairs; // RPM, Raw Speed
            }
            else if (sp.CurveMode == CurveMode.PowerLoop)
            {
                // Example: 97.64 with CS_GAIN 0 and gain 1 gives 97.64 / 10 / 9.764 * 1000 = 1000.
                // A gain of 0 makes this double division give infinity or NaN rather than throw.
                if (bs.CS_GAIN == 0)
                {
                    dbSpeed = (speed / 10.0 / 9.764 * 1000.0) / bs.CorrectionCoefficientGain;
                }
                else
                {
                    dbSpeed = (speed / 10.0 / 4.882 * 1000.0) / bs.CorrectionCoefficientGain;
                }

            }
            else if (sp.CurveMode == CurveMode.CurrentLoop)
            {
                // As in ToUISpeed, the current branch returns at once; 6.1 with CS_GAIN 0 and gain
                // 1 gives back 1000.
                if (bs.CS_GAIN == 0)
                {
                    return (speed / 10.0 / 0.61 * 1000.0) / bs.CorrectionCoefficientGain;
                }
                else
                {
                    return (speed / 10.0 / 0.305 * 1000.0) / bs.CorrectionCoefficientGain;
                }
            }
            return dbSpeed;

        }

        /// <summary>
        /// In analog input mode a stored duty percentage is shown as a voltage: 0% gives 0.15, 50%
        /// gives 2.4 and 100% gives 4.65. Otherwise the duty is shown as is.
        /// </summary>
        public double ToUIDuty(double duty)
        {
            double UiDuty = duty;
            // No clamping is applied, so a duty outside 0..100 maps to a voltage outside
            // 0.15..4.65.
            if (App.TuningContext.DBAll.BasicSettings.SpeedInputMode == SpeedInputMode.AnalogMode) UiDuty = (duty / 100.0 * 4.5) + 0.15; // to UI Voltage Mode
            else UiDuty = duty; // to UI Duty
            return UiDuty;
        }
        /// <summary>
        /// Inverse of ToUIDuty: (2.4 - 0.15) / 4.5 * 100 = 50. Voltages below 0.15 give negative
        /// duties, because nothing is clamped.
        /// </summary>
        public double ToDBDuty(double duty)
        {
            double dbDuty = duty;

            if (db_basic.SpeedInputMode == SpeedInputMode.AnalogMode) dbDuty = ((duty - 0.15) / 4.5) * 100.0;
            else dbDuty = duty;

            return dbDuty;
        }

        /// <summary>
        /// The speed the curve gives at the current I2cSpeedCommand, converted to display units
        /// with the correction coefficient. It is recomputed on every read. The handler raises it
        /// for Duty and Speed names, MaxSpeed, the two mode names and I2cSpeedCommand.
        /// </summary>
        public double DutySpeed
        {
            get
            {
                DBBasicSettings bs = App.TuningContext.DBAll.BasicSettings;

                // The command value is passed as a duty percentage, so it goes through the same
                // Off1/Off2 clamps and breakpoint search as any other duty.
                double speed = GetSpeedAtDuty(bs.I2cSpeedCommand);
                return ToUISpeed(speed);
            }
        }

        /// <summary>
        /// Not tied to the database; its value changes only through this setter, which stores it
        /// and notifies through the base class's SetProperty.
        /// </summary>
        public double LiveMotorFrequency
        {
            get { return liveMotorFrequency; }
            set { SetProperty(ref liveMotorFrequency, value); }
        }

        /// <summary>
        /// An empty property name in PropertyChanged tells WPF bindings that every property of this
        /// object may have changed, so every bound getter, including all labels and DutySpeed, is
        /// re-read.
        /// </summary>
        public void TriggerAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
        }

    }
}
