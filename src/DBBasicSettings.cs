/*
 * Holds the motor driver's basic tuning settings as bindable properties and copies each change
 * into device register fields through App.TuningContext. Many setters first clamp or snap the
 * incoming value to something their field can encode. They then write the code with WriteI2CBit or
 * WriteI2C, and store and announce the snapped value, so the UI shows what was written. Some
 * properties have no backing field and read their field back with ReadRegisterBit on every get.
 * Several setters drive others: LockDetectionCurrent picks a LockDetectionCurrentLimit, which
 * changes the phase-resistance step and re-encodes PhaseResistanceOhm, and MaxSpeed re-quantises
 * BrakeSpeedThreshold. ResetDB and LoadJson assign settings through these setters in a fixed
 * order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Text.Json.Nodes;
using System.Windows;

namespace MotorTuning
{

    /// <summary>
    /// SetProperty comes from the toolkit base; it assigns and raises PropertyChanged only when the
    /// new value differs from the field. The register writes in the setters below run on every
    /// assignment, changed or not.
    /// </summary>
    public class DBBasicSettings : ObservableRecipient
    {
        /// <summary>
        /// Resistance step per register code, in milliohms. LockDetectionCurrentLimit sets it to
        /// 10, 6.25, 20 or 40 depending on the chosen range.
        /// </summary>
        private double _PhaseResistanceLSBMilliOhm = 10;
        public double PhaseResistanceLSBMilliOhm
        {
            get { return _PhaseResistanceLSBMilliOhm; }
            set
            {
                _PhaseResistanceLSBMilliOhm = value;
                OnPropertyChanged(nameof(PhaseResistanceLSBMilliOhm));
                // Re-runs the PhaseResistanceOhm setter with the stored ohms so the register code
                // is recomputed for the new step. Example: 1.0 Ω is code 100 at a 10 mΩ step;
                // after the step becomes 40 it is rewritten as code 25, still 1.0 Ω.
                PhaseResistanceOhm = _PhaseResistanceOhm;
            }
        }
        /// <summary>
        /// Gain used by CalculateLeadTimeFactor. The setter clamps it to 0.3–0.8, so 0.9 is stored
        /// as 0.8 and 0.1 as 0.3.
        /// </summary>
        private double smoGain = 0.7;
        public double SMOGain
        {
            get => smoGain; set
            {
                if (value < 0.3) value = 0.3;
                if (value > 0.8) value = 0.8;
                SetProperty(ref smoGain, value, nameof(SMOGain));

                // Only in SensorlessFoc mode does a change here recompute LeadTimeFactor; in any
                // other mode LeadTimeFactor keeps its last value. PhaseResistanceOhm and
                // MotorInductanceMilliHenry follow the same rule.
                if (ControlMode == ControlMode.SensorlessFoc)
                    CalculateLeadTimeFactor();
            }
        }
        /// <summary>
        /// Evaluated left to right as ((195 × inductance) ÷ resistance) × gain and truncated toward
        /// zero by the int cast; LeadTimeFactor's setter then caps it at 511. Example: 1.2, 1.0 Ω
        /// and gain 0.7 give 234 × 0.7 = 163.8, written and stored as 163.
        /// </summary>
        public void CalculateLeadTimeFactor()
        {
            LeadTimeFactor = (int)(195 * MotorInductanceMilliHenry / PhaseResistanceOhm * SMOGain);
        }

        /// <summary>
        /// Expression-bodied, so each use fetches the current speed profile and view model from
        /// App. CorrectionCoefficientGain checks both for null before using them.
        /// </summary>
        private DBSpeedProfile db_speed => App.TuningContext.DBAll.SpeedProfile;
        private SpeedProfileViewModel vm_speed => App.SpeedProfileViewModel;

        /// <summary>
        /// Starts at 192, one of the eight tiers MaxSpeed's setter accepts.
        /// </summary>
        private int maxSpeed = 192;


        /// <summary>
        /// Starts at 1, inside the 0.5–2.0 range that CorrectionCoefficientGain enforces.
        /// </summary>
        private double correctionCoefficientGain = 1;

        /// <summary>
        /// Backing fields for the setters below. Until ResetDB or LoadJson assigns through the
        /// setters, they hold C# defaults (zero, false or the enum's zero value), and nothing has
        /// been written to the device for them.
        /// </summary>
        private ControlMode controlMode;
        private SpeedViewType speedViewType;
        private decimal startInitDuty;
        private decimal closeLoopAccelerate;
        private decimal closeLoopDecelerate;
        private int switchFrequency;
        private bool spreadSpectrumEnable;
        private VoFilter voFilter;
        private VoFilter2 voFilter2;
        private bool sineStartup;
        private bool hallPolarity;
        private bool torqueMode;
        private bool fastStartUp;
        private bool brakeEnable;
        private BrakeControlMode brakeControlMode;
        private int brakeSpeedThreshold;
        private BrakeTime brakeTime;
        private bool fastStop;
        private AlignMode alignMode;
        private AlignCurrent alignCurrent;
        private int alignFrequencyFactor;
        private bool fastAlign;
        private DynTime dynTime;
        private bool i2cDirectionControlEnable;
        private DirectSelect directSelect;
        private int deadTime;
        private int slewRate;
        private double lockReleaseTime;
        private int retryCycles;
        private bool disableAutoRecovery;
        private int softSwitchOn;
        private int softSwitchOff;
        private int leadTimeUs;
        private int reverseLeadTimeUs;
        private int pwmInitFactor;
        private FirstOrderAcceleration firstOrderAcceleration;
        private SecondOrderAcceleration secondOrderAcceleration;
        private AlignCurrentIncreaseRate alignCurrentIncreaseRate;
        private bool closeLoopSpeedSetting;
        private double i2cSpeedCommand;
        private SpeedInputMode speedInputMode;
        private Accelerate closeAccelerate;
        private int leadTimeFactor;
        private int leadAngle;
        private double motorInductanceMilliHenry;
        private LowPowerMode lowPowerMode;
        private InputPWMPolarity inputPWMPolarity;
        private SpeedPinFloatingMode speedPinFloatingMode;
        private SwitchingFreq switchingFreq;
        private bool cycleByCycleCurrrentLimit;
        private AdjustmentSpeed adjustmentSpeed;
        private bool disableChipProtection;
        private decimal optUV;
        private decimal optOV;
        private MonitorChartType monitorChartType;
        private HallType hallType;
        private int hallPosition;
        private decimal currentLimit;
        private FGControl fgControl;
        private decimal overTemperatureThreshold;

        /// <summary>
        /// Does no register I/O; the first writes happen only when a setter runs.
        /// </summary>
        public DBBasicSettings()
        {

        }

        public ControlMode ControlMode
        {
            get { return controlMode; }
            // Only the four listed modes have a register code, SensorlessFoc being code 1. Any
            // other mode is replaced by AdjustableSoftSwitch (code 0) before it is written and
            // stored.
            set
            {
                var context = App.TuningContext;
                {
                    byte val = 0;
                    switch (value)
                    {
                        case ControlMode.AdjustableSoftSwitch:
                            val = 0;
                            break;
                        case ControlMode.QuasiSine:
                            val = 2;
                            break;
                        case ControlMode.Sine:
                            val = 3;
                            break;
                        case ControlMode.SensorlessFoc:
                            val = 1;
                            break;
                        default:
                            value = ControlMode.AdjustableSoftSwitch;
                            val = 0;
                            break;
                    }
                    context.WriteI2CBit(32, 2, 2, val);
                }

                // Changing the mode does not by itself recompute LeadTimeFactor. That happens on
                // the next SMOGain, PhaseResistanceOhm or MotorInductanceMilliHenry assignment
                // made while the mode is SensorlessFoc.
                SetProperty(ref controlMode, value, nameof(ControlMode));

            }
        }

        public SpeedViewType SpeedViewType
        {
            get => speedViewType;
            set
            {
                // Mechanical view is refused while PolePairs is 0: the setter returns without
                // storing or notifying, so the previous view type stays.
                if (value == SpeedViewType.Mechanical && PolePairs == 0)
                {
                    return;
                }
                SetProperty(ref speedViewType, value, nameof(SpeedViewType));
                // MaxSpeed and BrakeSpeedThreshold are re-announced and the speed profile is
                // refreshed so bound displays read them again under the new view type; their
                // stored numbers are not changed here.
                OnPropertyChanged(nameof(MaxSpeed));
                OnPropertyChanged(nameof(BrakeSpeedThreshold));
                App.TuningContext.DBAll.SpeedProfile.TriggerAllPropertiesChanged();
            }
        }
        public decimal StartInitDuty
        {
            get => startInitDuty;
            set
            {
                var context = App.TuningContext;
                {
                    byte val = 0;
                    // Eight duties map to 3-bit codes 0–7 in the order shown, which is not the
                    // order of size. Any other decimal falls back to 0.125 with code 0. Decimal
                    // equality ignores trailing zeros, so 0.50M matches the 0.5M case.
                    switch (value)
                    {
                        case 0.125M:
                            val = 0;
                            break;
                        case 0.25M:
                            val = 1;
                            break;
                        case 0.375M:
                            val = 2;
                            break;
                        case 0.5M:
                            val = 3;
                            break;
                        case 0.03125M:
                            val = 4;
                            break;
                        case 0.75M:
                            val = 5;
                            break;
                        case 0.065M:
                            val = 6;
                            break;
                        case 1.0M:
                            val = 7;
                            break;
                        default:
                            value = 0.125M;
                            val = 0;
                            break;
                    }
                    context.WriteI2CBit(32, 4, 3, val);
                }
                SetProperty(ref startInitDuty, value, nameof(StartInitDuty));
            }
        }

        public decimal CloseLoopAccelerate
        {
            get { return closeLoopAccelerate; }
            set
            {
                var context = App.TuningContext;
                {
                    byte val;
                    // Codes rise as the rate halves: 1.0 → 0, 0.5 → 1, 0.25 → 2, 0.125 → 3. An
                    // unlisted value is replaced by 1.0 and stored as such.
                    switch (value)
                    {
                        case 0.25M:
                            val = 2;
                            break;
                        case 0.5M:
                            val = 1;
                            break;
                        case 1.0M:
                            val = 0;
                            break;
                        case 0.125M:
                            val = 3;
                            break;
                        default:
                            value = 1.0M;
                            val = 0;
                            break;
                    }
                    context.WriteI2CBit(32, 0, 2, val);
                }

                SetProperty(ref closeLoopAccelerate, value, nameof(CloseLoopAccelerate));
            }
        }

        public decimal CloseLoopDecelerate
        {
            get { return closeLoopDecelerate; }
            set
            {
                var context = App.TuningContext;
                {
                    byte val;
                    // Uses the same four-rate table as CloseLoopAccelerate but writes a field in
                    // register 38, so acceleration and deceleration are set independently.
                    switch (value)
                    {
                        case 0.25M:
                            val = 2;
                            break;
                        case 0.5M:
                            val = 1;
                            break;
                        case 1:
                            val = 0;
                            break;
                        case 0.125M:
                            val = 3;
                            break;
                        default:
                            value = 1.0M;
                            val = 0;
                            break;
                    }
                    context.WriteI2CBit(38, 6, 2, val);
                }

                SetProperty(ref closeLoopDecelerate, value, nameof(CloseLoopDecelerate));
            }
        }

        public int SwitchFrequency
        {
            get { return switchFrequency; }
            set
            {
                TuningContext context = App.TuningContext;
                {
                    byte val = 0;
                    // Only 25000 and 50000 are accepted; anything else becomes 25000 with code 0.
                    switch (value)
                    {
                        case 25000:
                            val = 0;
                            break;
                        case 50000:
                            val = 1;
                            break;
                        default:
                            value = 25000;
                            val = 0;
                            break;
                    }
                    context.WriteI2CBit(33, 6, 1, val);
                }

                SetProperty(ref switchFrequency, value, nameof(SwitchFrequency));
            }
        }

        public bool SpreadSpectrumEnable
        {
            get { return spreadSpectrumEnable; }
            set
            {
                {
                    var context = App.TuningContext;
                    var val = (byte)(value ? 1 : 0);
                    context.WriteI2CBit(41, 7, 1, val);
                }
                SetProperty(ref spreadSpectrumEnable, value, nameof(SpreadSpectrumEnable));
            }
        }

        public VoFilter VoFilter
        {
            get => voFilter;
            set
            {
                // The enum's underlying number is written as the field code with no range check.
                // Several enum setters below (VoFilter2, BrakeControlMode, BrakeTime, AlignMode,
                // DirectSelect, SwitchingFreq) use the same cast.
                App.TuningContext.WriteI2CBit(69, 6, 2, (byte)value);
                SetProperty(ref voFilter, value, nameof(VoFilter));
            }
        }

        public VoFilter2 VoFilter2
        {
            get => voFilter2;
            set
            {
                App.TuningContext.WriteI2CBit(73, 2, 3, (byte)value);
                SetProperty(ref voFilter2, value, nameof(VoFilter2));
            }
        }

        public bool SineStartup
        {
            get => sineStartup;
            set
            {
                App.TuningContext.WriteI2CBit(74, 2, 1, (byte)(value ? 1 : 0));
                SetProperty(ref sineStartup, value, nameof(SineStartup));
            }
        }

        public bool HallPolarity
        {
            get => hallPolarity;
            set
            {
                App.TuningContext.WriteI2CBit(56, 2, 1, (byte)(value ? 1 : 0));
                SetProperty(ref hallPolarity, value, nameof(HallPolarity));
            }
        }

        public bool TorqueMode
        {
            get => torqueMode;
            set
            {
                App.TuningContext.WriteI2CBit(69, 2, 1, (byte)(value ? 1 : 0));
                SetProperty(ref torqueMode, value, nameof(TorqueMode));
            }
        }

        public bool FastStartUp
        {
            get => fastStartUp;
            set
            {
                App.TuningContext.WriteI2CBit(67, 2, 1, (byte)(value ? 1 : 0));
                SetProperty(ref fastStartUp, value, nameof(FastStartUp));
            }
        }

        public HallPos HallPos
        {
            // No backing field: the getter reads the bit back through ReadRegisterBit on each
            // access, and the setter raises PropertyChanged unconditionally after writing.
            get => (HallPos)App.TuningContext.ReadRegisterBit(33, 3, 1);
            set
            {
                App.TuningContext.WriteI2CBit(33, 3, 1, (byte)value);
                OnPropertyChanged(nameof(HallPos));

            }
        }

        private int _PolePairs;
        public int PolePairs
        {
            get => _PolePairs;
            set
            {
                // Any value is accepted. MaxSpeed, BrakeSpeedThreshold and the whole speed profile
                // are re-announced so bound views read them again, and a value of 0 makes
                // SpeedViewType refuse Mechanical.
                SetProperty(ref _PolePairs, value, nameof(PolePairs));
                OnPropertyChanged(nameof(MaxSpeed));
                OnPropertyChanged(nameof(BrakeSpeedThreshold));
                App.TuningContext.DBAll.SpeedProfile.TriggerAllPropertiesChanged();
            }
        }

        private double _PhaseResistanceOhm;
        public double PhaseResistanceOhm
        {
            get => _PhaseResistanceOhm;
            set
            {
                // The ohm value becomes an 11-bit code: ohms × 1000 ÷ step in milliohms, truncated
                // by the uint cast and capped at 2047. Example at a 10 mΩ step: 1.234 Ω → 123.4 →
                // 123; 30 Ω → 3000 → 2047.
                uint resistanceCode = (uint)(value * 1000 / PhaseResistanceLSBMilliOhm);

                if (resistanceCode > 2047) resistanceCode = 2047;

                var context = App.TuningContext;
                // The low eight bits go to register 32 and the top three to register 33; the cap
                // 2047 = 0x7FF splits into 0xFF and 0x7.
                context.WriteI2CBit(32, 0, 8, (byte)(resistanceCode & 0xff));
                context.WriteI2CBit(33, 0, 3, (byte)(resistanceCode >> 8));
                // The stored value is rebuilt from the code, so the property holds the quantised
                // resistance: 1.234 Ω is stored as 1.23 Ω and 30 Ω as 20.47 Ω at a 10 mΩ step.
                SetProperty(ref _PhaseResistanceOhm, resistanceCode * PhaseResistanceLSBMilliOhm / 1000, nameof(PhaseResistanceOhm));

                if (ControlMode == ControlMode.SensorlessFoc)
                    CalculateLeadTimeFactor();
            }
        }


        public int Ke
        {
            get
            {
                var context = App.TuningContext;
                // Assembled from two fields: three high bits from register 33 shifted up by 8,
                // OR-ed with the full byte of register 34. Example: high part 3 and low byte 0xE8
                // give 0x3E8 = 1000. The setter splits a value the same way without clamping it.
                return context.ReadRegisterBit(33, 4, 3) << 8 | context.ReadRegisterBit(34, 0, 8);

            }
            set
            {
                var context = App.TuningContext;
                context.WriteI2CBit(34, 0, 8, (byte)(value & 0xff));
                context.WriteI2CBit(33, 4, 3, (byte)(value >> 8));
                OnPropertyChanged(nameof(Ke));
            }
        }

        public SpeedThreshold SpeedThreshold
        {
            // Like several properties below (ReverseDriveThreshold, AlignTime,
            // OpenLoopCurrentLimit, OTWarningCurrentLimit, ForwardSpinMode, PwmModulationMode),
            // this keeps no backing field and casts the register read to the enum on every get.
            get { return (SpeedThreshold)App.TuningContext.ReadRegisterBit(47, 3, 3); }
            set
            {
                App.TuningContext.WriteI2CBit(47, 3, 3, (byte)value);
                OnPropertyChanged(nameof(SpeedThreshold));
            }
        }
        public ReverseDriveThreshold ReverseDriveThreshold
        {
            get { return (ReverseDriveThreshold)App.TuningContext.ReadRegisterBit(53, 0, 3); }
            set
            {
                App.TuningContext.WriteI2CBit(53, 0, 3, (byte)value);
                OnPropertyChanged(nameof(ReverseDriveThreshold));
            }
        }

        public bool BrakeEnable
        {
            get { return brakeEnable; }
            set
            {
                var context = App.TuningContext;
                // The brake is forced off whenever the speed profile is in PowerLoop or
                // CurrentLoop curve mode, whatever the caller asked for.
                if (context.DBAll.SpeedProfile.CurveMode == CurveMode.PowerLoop || context.DBAll.SpeedProfile.CurveMode == CurveMode.CurrentLoop)
                {
                    value = false;
                }

                // Turning the brake on first clears MonitorChartType. MonitorChartType's own
                // setter also turns any chart into None while BrakeEnable or FastStop is true, so
                // a chart and the brake are never both active.
                if (value == true)
                {
                    MonitorChartType = MotorTuning.MonitorChartType.None;
                }

                {
                    byte val;
                    val = (byte)(value ? 1 : 0);
                    context.WriteI2CBit(9, 0, 1, val);
                }

                SetProperty(ref brakeEnable, value, nameof(BrakeEnable));
            }
        }

        public BrakeControlMode BrakeControlMode
        {
            get => brakeControlMode;
            set
            {
                App.TuningContext.WriteI2CBit(1, 1, 1, (byte)value);
                SetProperty(ref brakeControlMode, value, nameof(BrakeControlMode));
            }
        }

        public int BrakeSpeedThreshold
        {
            get { return brakeSpeedThreshold; }
            set
            {
                var context = App.TuningContext;
                var dbBasic = context.DBAll.BasicSettings;
                int regVal = 0;

                // Integer division snaps the threshold down to whole eighths of the MaxSpeed read
                // from context.DBAll.BasicSettings, and codes above 7 are capped. Example at
                // MaxSpeed 192: 100 → 800 / 192 = 4; 200 → 8, capped to 7.
                regVal = value * 8 / dbBasic.MaxSpeed;
                if (regVal > 7) regVal = 7;
                //0 "0"  (Speed thresholds are turned off)
                //1    1/8(MaximumSpeed)
                //2    2/8(MaximumSpeed)
                //3    3/8(MaximumSpeed)
                //4    4/8(MaximumSpeed)
                //5    5/8(MaximumSpeed)
                //6    6/8(MaximumSpeed)
                //7    7/8(MaximumSpeed)
                context.WriteI2CBit(66, 5, 3, (byte)regVal);
                // Stored as the speed the code represents, so the UI shows the snapped threshold.
                // Continuing the example: code 4 → 96, code 7 → 168.
                value = regVal * dbBasic.MaxSpeed / 8;

                SetProperty(ref brakeSpeedThreshold, value, nameof(BrakeSpeedThreshold));
            }
        }

        public BrakeTime BrakeTime
        {
            get { return brakeTime; }
            set
            {
                App.TuningContext.WriteI2CBit(45, 4, 4, (byte)value);
                SetProperty(ref brakeTime, value, nameof(BrakeTime));
            }
        }

        public bool FastStop
        {
            get { return fastStop; }
            set
            {
                var context = App.TuningContext;
                // Same rule as BrakeEnable: forced off in PowerLoop or CurrentLoop curve mode, and
                // when it is on, MonitorChartType is cleared to None.
                if (context.DBAll.SpeedProfile.CurveMode == CurveMode.PowerLoop || context.DBAll.SpeedProfile.CurveMode == CurveMode.CurrentLoop)
                {
                    value = false;
                }

                if (value == true)
                {
                    MonitorChartType = MotorTuning.MonitorChartType.None;
                }


                context.WriteI2CBit(68, 4, 1, (byte)(value ? 1 : 0));
                SetProperty(ref fastStop, value, nameof(FastStop));

            }
        }


        public AlignMode AlignMode
        {
            get => alignMode;
            set
            {
                App.TuningContext.WriteI2CBit(58, 0, 2, (byte)value);
                SetProperty(ref alignMode, value, nameof(AlignMode));
            }
        }

        public AlignTime AlignTime
        {
            // AlignTime reads its 4-bit field back on each get; the setter writes the enum's
            // number and always notifies.
            get { return (AlignTime)App.TuningContext.ReadRegisterBit(45, 0, 4); }
            set
            {
                App.TuningContext.WriteI2CBit(45, 0, 4, (byte)value);
                OnPropertyChanged(nameof(AlignTime));
            }
        }

        public AlignCurrent AlignCurrent
        {
            get { return alignCurrent; }
            set
            {
                // Stored and notified only; no register is written here. OpenLoopCurrentLimit
                // compares against this value, and LockDetectionCurrentLimit re-announces it.
                SetProperty(ref alignCurrent, value, nameof(AlignCurrent));
            }
        }
        public int AlignFrequencyFactor
        {
            get => alignFrequencyFactor;
            set
            {
                var context = App.TuningContext;

                int alignFrequencyExponent, alignFrequencyMantissa;
                // Encodes the factor as a 4-bit mantissa and a 2-bit exponent, with mantissa =
                // value >> exponent and the exponent chosen from the value's range. Example: 40
                // lies in 32–63, so exponent 2, mantissa 10 and command (10 << 2) | 2 = 42. From
                // 128 upward the mantissa exceeds 15 and is capped: 200 → 25 → 15 → command 62.
                if (value < 16)
                {
                    alignFrequencyExponent = 0;
                    alignFrequencyMantissa = value;
                }
                else if (value < 32)
                {
                    alignFrequencyExponent = 1;
                    alignFrequencyMantissa = value >> 1;
                }
                else if (value < 64)
                {
                    alignFrequencyExponent = 2;
                    alignFrequencyMantissa = value >> 2;
                }
                else
                {
                    alignFrequencyExponent = 3;
                    alignFrequencyMantissa = value >> 3;
                }
                if (alignFrequencyMantissa > 15) alignFrequencyMantissa = 15;
                byte aligncmd = (byte)((alignFrequencyMantissa << 2) | alignFrequencyExponent);
                // DynTime and FastAlign also write into register 58 starting at offset 2, so
                // whichever of these three setters ran last decides those bits.
                context.WriteI2CBit(58, 2, 6, aligncmd);
                // The raw input is stored, not a value rebuilt from the code; 41 is stored as 41
                // although it writes the same command as 40.
                SetProperty(ref alignFrequencyFactor, value, nameof(AlignFrequencyFactor));
            }
        }

        public bool FastAlign
        {
            get => fastAlign;
            set
            {
                var context = App.TuningContext;
                // Turning FastAlign on first assigns DynTime.None through its setter, then writes
                // the one-bit flag; turning it off writes only the flag.
                if (value)
                {
                    DynTime = DynTime.None;
                }
                context.WriteI2CBit(58, 2, 1, (byte)(value ? 1 : 0));
                SetProperty(ref fastAlign, value, nameof(FastAlign));
            }
        }

        public DynTime DynTime
        {
            get => dynTime;
            set
            {
                var context = App.TuningContext;
                // A zero value writes 0 to the whole six-bit field. A nonzero value n is ignored
                // while FastAlign is on: nothing is written or stored. Otherwise n is written as
                // ((n − 1) << 1) | 1, so the low bit is always set. Example: n = 3 gives (2 << 1)
                // | 1 = 5.
                if ((int)value == 0)
                {
                    context.WriteI2CBit(58, 2, 6, 0);
                }
                else
                {
                    if (FastAlign == true) return;

                    int regValue = (int)value - 1;
                    regValue <<= 1;
                    regValue |= 1;
                    context.WriteI2CBit(58, 2, 6, (byte)regValue);
                }
                SetProperty(ref dynTime, value, nameof(DynTime));
            }
        }

        public bool I2CDirectionControlEnable
        {
            get => i2cDirectionControlEnable;
            set
            {
                App.TuningContext.WriteI2CBit(67, 1, 1, (byte)(value ? 1 : 0));
                SetProperty(ref i2cDirectionControlEnable, value, nameof(I2CDirectionControlEnable));
            }
        }

        public DirectSelect DirectSelect
        {
            get => directSelect;
            set
            {
                App.TuningContext.WriteI2CBit(67, 0, 1, (byte)value);
                SetProperty(ref directSelect, value, nameof(DirectSelect));
            }
        }




        public int DeadTime
        {
            get { return deadTime; }
            set
            {
                var context = App.TuningContext;
                int val = 0;

                //set enumerate
                val = (value / 40);
                // Steps of 40: code = value / 40 − 1, clamped to 0–15, and the stored value is
                // (code + 1) × 40, so it always lies in 40–640. Example: 130 → 3 − 1 = 2 → stored
                // 120; 0 → −1 → 0 → stored 40; 1000 → 24 → 15 → stored 640.
                val--;

                if (val < 0) val = 0;
                if (val > 0xf) val = 0xf;
                context.WriteI2CBit(35, 0, 4, (byte)val);
                value = ((val + 1) * 40);
                SetProperty(ref deadTime, value, nameof(DeadTime));
            }
        }

        public int SlewRate
        {
            get => slewRate;
            set
            {
                var context = App.TuningContext;
                int val = 0;

                //set enumerate
                val = (value / 120);
                // Same scheme in steps of 120 with codes 0–3, so the stored value is 120, 240, 360
                // or 480. Example: 300 → 2 − 1 = 1 → stored 240.
                val--;
                if (val < 0) val = 0;
                if (val > 3) val = 3;
                context.WriteI2CBit(38, 4, 2, (byte)val);
                value = (val + 1) * 120;
                SetProperty(ref slewRate, value, nameof(SlewRate));
            }
        }
        private LockDetectionCurrentLimit _LockDetectionCurrentLimit;
        /// <summary>
        /// Write-only. Factors 0–7 select LOCK_CURR_0_4A through LOCK_CURR_3_2A, and any other
        /// value throws. The 3 A range is set first; LockDetectionCurrent then sets its own range,
        /// so factor 0 ends in the 0.75 A range and factors 1 and 2 in the 1.5 A range. Each range
        /// change also re-encodes PhaseResistanceOhm.
        /// </summary>
        public int LockDetectionCurrentFactor
        {
            set
            {
                LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_3A;
                switch (value)
                {
                    case 0:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_0_4A;
                        break;
                    case 1:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_0_8A;
                        break;
                    case 2:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_1_2A;
                        break;
                    case 3:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_1_6A;
                        break;
                    case 4:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_2_0A;
                        break;
                    case 5:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_2_4A;
                        break;
                    case 6:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_2_8A;
                        break;
                    case 7:
                        LockDetectionCurrent = LockDetectionCurrent.LOCK_CURR_3_2A;
                        break;
                    default:
                        throw new Exception("Invalid LockDetectionCurrentFactor");
                }
            }
        }
        public LockDetectionCurrentLimit LockDetectionCurrentLimit
        {
            get { return _LockDetectionCurrentLimit; }
            set
            {
                var context = App.TuningContext;
                {
                    // Each range writes its 2-bit code and sets the resistance step, and through
                    // PhaseResistanceLSBMilliOhm's setter that rewrites the phase-resistance
                    // registers. An unlisted value writes nothing and keeps the step, but is still
                    // stored.
                    switch (value)
                    {
                        case LockDetectionCurrentLimit.LOCK_LIMIT_3A:
                            context.WriteI2CBit(64, 4, 2, 0);//3A
                            PhaseResistanceLSBMilliOhm = 10;//10mR
                            break;
                        case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A:
                            context.WriteI2CBit(64, 4, 2, 1);//4.8A
                            PhaseResistanceLSBMilliOhm = 6.25;//6.25mR
                            break;
                        case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A:
                            context.WriteI2CBit(64, 4, 2, 2);//1.5A
                            PhaseResistanceLSBMilliOhm = 20;//20mR 
                            break;
                        case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A:
                            context.WriteI2CBit(64, 4, 2, 3);//0.75A
                            PhaseResistanceLSBMilliOhm = 40;//40mR
                            break;
                        default:
                            break;
                    }


                    SetProperty(ref _LockDetectionCurrentLimit, value, nameof(LockDetectionCurrentLimit));
                    // OTWarningCurrentLimit, OpenLoopCurrentLimit and
                    // PumpNoLoadCurrentThresholdFactor are register reads, so these notifications
                    // make bound views read them again after the range change.
                    OnPropertyChanged(nameof(OTWarningCurrentLimit));
                    OnPropertyChanged(nameof(OpenLoopCurrentLimit));
                    OnPropertyChanged(nameof(AlignCurrent));//depend on align current lockDetectionlimit
                    OnPropertyChanged(nameof(PumpNoLoadCurrentThresholdFactor));//depend on align current lockDetectionlimit
                }

            }
        }

        private LockDetectionCurrent _LockDetectionCurrent;
        public LockDetectionCurrent LockDetectionCurrent
        {
            get { return _LockDetectionCurrent; }
            set
            {
                byte limitToRegister = 0;
                var context = App.TuningContext;
                {
                    // Each current picks a range and a 3-bit code within it, so one code means
                    // different currents in different ranges. For example, code 3 is
                    // LOCK_CURR_0_8A in the 1.5 A range but LOCK_CURR_1_6A in the 3 A range. The
                    // range is assigned before the code is written. An unlisted value keeps the
                    // current range and writes code 0.
                    switch (value)
                    {
                        case LockDetectionCurrent.LOCK_CURR_0_2A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_0_75A;
                            limitToRegister = 0;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_0_4A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_0_75A;
                            limitToRegister = 1;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_0_6A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_0_75A;
                            limitToRegister = 2;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_0_8A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_1_5A;
                            limitToRegister = 3;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_1_0A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_1_5A;
                            limitToRegister = 4;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_1_2A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_1_5A;
                            limitToRegister = 5;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_1_4A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_1_5A;
                            limitToRegister = 6;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_1_6A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_3A;
                            limitToRegister = 3;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_2_0A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_3A;
                            limitToRegister = 4;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_2_4A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_3A;
                            limitToRegister = 5;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_2_8A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_3A;
                            limitToRegister = 6;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_3_2A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_3A;
                            limitToRegister = 7;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_3_84A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_4_8A;
                            limitToRegister = 5;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_4_48A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_4_8A;
                            limitToRegister = 6;
                            break;
                        case LockDetectionCurrent.LOCK_CURR_5_12A:
                            LockDetectionCurrentLimit = LockDetectionCurrentLimit.LOCK_LIMIT_4_8A;
                            limitToRegister = 7;
                            break;
                        default:
                            break;

                    }
                    context.WriteI2CBit(48, 3, 3, limitToRegister);
                    SetProperty(ref _LockDetectionCurrent, value, nameof(LockDetectionCurrent));
                    OnPropertyChanged(nameof(CurrentLoopThreasholdFactor));
                }

            }
        }
        public double LockReleaseTime
        {
            get => lockReleaseTime;
            set
            {
                var context = App.TuningContext;
                // Clamped to 0–20.8026, which is 127 steps of 0.1638, the largest 7-bit code. The
                // value is rounded half away from zero to the nearest step and stored as that
                // step. Example: 1.0 → 6.105 → code 6 → stored 0.9828.
                if (value < 0) value = 0;
                if (value > 20.8026) value = 20.8026;
                byte val = (byte)Math.Round((value / 0.1638), MidpointRounding.AwayFromZero);
                value = (val * 0.1638);
                context.WriteI2CBit(41, 0, 7, val);
                SetProperty(ref lockReleaseTime, value, nameof(LockReleaseTime));
            }
        }

        public int RetryCycles
        {
            get { return retryCycles; }
            set
            {
                var context = App.TuningContext;
                // Capped at 14 before the 4-bit write, so 20 is written and stored as 14.
                if (value > 14) value = 14;
                context.WriteI2CBit(36, 4, 4, (byte)value);
                SetProperty(ref retryCycles, value, nameof(RetryCycles));
            }
        }

        public bool DisableAutoRecovery
        {
            get => disableAutoRecovery;
            set
            {
                App.TuningContext.WriteI2CBit(33, 0, 1, (byte)(value ? 1 : 0));
                SetProperty(ref disableAutoRecovery, value, nameof(DisableAutoRecovery));
            }
        }

        public int SoftSwitchOn
        {
            get => softSwitchOn;
            set
            {
                var context = App.TuningContext;
                // Stored as 1–8 but written as 0–7: 0 becomes 1 (code 0) and 9 becomes 8 (code 7).
                // SoftSwitchOff below follows the same rule in the upper half of register 40.
                if (value > 8) value = 8;
                if (value < 1) value = 1;

                context.WriteI2CBit(40, 0, 3, (byte)(value - 1));
                SetProperty(ref softSwitchOn, value, nameof(SoftSwitchOn));
            }
        }

        public int SoftSwitchOff
        {
            get => softSwitchOff;
            set
            {
                var context = App.TuningContext;
                if (value > 8) value = 8;
                if (value < 1) value = 1;

                context.WriteI2CBit(40, 4, 3, (byte)(value - 1));
                SetProperty(ref softSwitchOff, value, nameof(SoftSwitchOff));
            }
        }

        public int LeadTimeUs
        {
            get { return leadTimeUs; }
            set
            {
                var context = App.TuningContext;

                int maxLeadTime = 2540;
                int minLeadTime = -maxLeadTime;
                if (value > maxLeadTime) value = maxLeadTime;
                else if (value < minLeadTime) value = minLeadTime;

                // Clamped to ±2540 and cut to a multiple of 20 toward zero by C# integer division,
                // so 55 → 40 and −55 → −40.
                value = value / 20 * 20;

                // Calculate s and n
                byte s = (byte)(value > 0 ? 1 : 0);  // MSB = more than 0 , byte

                byte n = (byte)(Math.Abs(value) / 20);

                // Combine s and n into byte D
                byte val = (byte)((s << 7) | n);


                // The byte is sign-and-magnitude: bit 7 is set for positive values and bits 0–6
                // hold the count of 20-unit steps, at most 127. Example: 100 → 0x80 | 5 = 133;
                // −100 → 5; 0 → 0. The whole register-34 byte is written with WriteI2C.
                context.WriteI2C(34, new byte[] { val });

                SetProperty(ref leadTimeUs, value, nameof(LeadTimeUs));
            }

        }

        public int ReverseLeadTimeUs
        {
            get { return reverseLeadTimeUs; }
            set
            {
                var context = App.TuningContext;
                {//compute data
                    int maxLeadTime = 2520;
                    int minLeadTime = -maxLeadTime;
                    if (value > maxLeadTime) value = maxLeadTime;
                    else if (value < minLeadTime) value = minLeadTime;
                    // Same sign-and-magnitude idea in seven bits: clamped to ±2520, cut toward
                    // zero to a multiple of 40, sign at bit 6 and the step count (at most 63)
                    // below it. Example: 200 → 64 | 5 = 69; −200 → 5.
                    value = value / 40 * 40;

                    byte s = (byte)(value > 0 ? 1 : 0);  // MSB = more than 0 , byte
                    byte n = (byte)(Math.Abs(value) / 40);

                    byte val = (byte)((s << 6) | n);
                    context.WriteI2CBit(64, 0, 7, val);
                }
                SetProperty(ref reverseLeadTimeUs, value, nameof(ReverseLeadTimeUs));
            }
        }

        public void TriggerAllPropertiesChanged()
        {
            // An empty property name tells WPF bindings that every property changed, so all bound
            // values, including the register-backed getters, are read again.
            OnPropertyChanged(string.Empty);
        }

        public int CurrentLoopThreasholdFactor
        {
            get { return App.TuningContext.ReadRegisterBit(49, 0, 4); }
            set { App.TuningContext.WriteI2CBit(49, 0, 4, (byte)value); OnPropertyChanged(nameof(CurrentLoopThreasholdFactor)); }
        }
        public int PwmInitFactor
        {
            get => pwmInitFactor;
            set
            {
                var context = App.TuningContext;
                // Capped at 15 before the 4-bit write.
                if (value > 15) value = 15;
                context.WriteI2CBit(50, 0, 4, (byte)value);
                SetProperty(ref pwmInitFactor, value, nameof(PwmInitFactor));
            }
        }

        public FirstOrderAcceleration FirstOrderAcceleration
        {
            get => firstOrderAcceleration;
            set
            {
                App.TuningContext.WriteI2CBit(50, 0, 4, (byte)value);
                SetProperty(ref firstOrderAcceleration, value, nameof(FirstOrderAcceleration));
            }
        }

        public SecondOrderAcceleration SecondOrderAcceleration
        {
            get => secondOrderAcceleration;
            set
            {
                App.TuningContext.WriteI2CBit(50, 4, 4, (byte)value);
                SetProperty(ref secondOrderAcceleration, value, nameof(SecondOrderAcceleration));
            }
        }

        public AlignCurrentIncreaseRate AlignCurrentIncreaseRate
        {
            get => alignCurrentIncreaseRate;
            set
            {
                var context = App.TuningContext;
                {
                    byte val = 0;
                    // Eight rates map to codes 0–7 in the order listed. There is no default case,
                    // so an unlisted value writes 0 but is still stored as given.
                    switch (value)
                    {
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_1:
                            val = 0;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_5:
                            val = 1;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_15:
                            val = 2;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_50:
                            val = 3;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_75:
                            val = 4;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_125:
                            val = 5;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_250:
                            val = 6;
                            break;
                        case AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_500:
                            val = 7;
                            break;
                    }
                    context.WriteI2CBit(48, 0, 3, val);
                }
                SetProperty(ref alignCurrentIncreaseRate, value, nameof(AlignCurrentIncreaseRate));
            }
        }

        public OpenLoopCurrentLimit OpenLoopCurrentLimit
        {
            get { return (OpenLoopCurrentLimit)App.TuningContext.ReadRegisterBit(47, 0, 3); }
            set
            {
                var context = App.TuningContext;
                bool setVal = true;
                // The new limit is rejected when the stored AlignCurrent is above the matching
                // align step; the enums are compared by their underlying numbers. OL_CURR_25A and
                // any unlisted value always pass.
                switch (value)
                {
                    case OpenLoopCurrentLimit.OL_CURR_02A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent0_2A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_04A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent0_4A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_06A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent0_6A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_08A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent0_8A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_12A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent1_2A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_16A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent1_6A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_20A:
                        if (AlignCurrent > AlignCurrent.AlignCurrent2_0A) setVal = false;
                        break;
                    case OpenLoopCurrentLimit.OL_CURR_25A:
                        break;
                    default:
                        break;
                }
                if (setVal)
                {
                    context.WriteI2CBit(47, 0, 3, (byte)value);
                    OnPropertyChanged(nameof(OpenLoopCurrentLimit));
                }
                else
                {
                    // On rejection only a message box appears: neither the register nor a change
                    // notification is written, so the getter keeps reading the old limit.
                    MessageBox.Show("Open Loop Current Limit must not be less than Align Current");

                }


            }
        }

        public int Open2CloseHandoffFactor
        {
            get { return App.TuningContext.ReadRegisterBit(51, 0, 5); }
            set
            {
                var context = App.TuningContext;
                // Capped at 31, the largest 5-bit code.
                if (value > 31) value = 31;
                context.WriteI2CBit(51, 0, 5, (byte)value);
                OnPropertyChanged(nameof(Open2CloseHandoffFactor));
            }
        }

        public bool CloseLoopSpeedSetting
        {
            get => closeLoopSpeedSetting;
            set
            {
                // Written inverted: true writes 0 and false writes 1.
                App.TuningContext.WriteI2CBit(53, 7, 1, (byte)(value ? 0 : 1));
                SetProperty(ref closeLoopSpeedSetting, value, nameof(CloseLoopSpeedSetting));
            }
        }

        public double I2cSpeedCommand
        {
            get => i2cSpeedCommand;
            set
            {
                if (value > 100) value = 100;
                if (value < 0) value = 0;
                // The percentage, clamped to 0–100, is scaled to a byte and truncated: 50 → 127.5
                // → 127, 100 → 255. The stored value is the clamped percentage, not the byte, and
                // the byte fills register 2 through WriteI2C.
                byte val = (byte)((255 * value) / 100);
                App.TuningContext.WriteI2C(2, new byte[] { val });
                SetProperty(ref i2cSpeedCommand, value, nameof(I2cSpeedCommand));

            }
        }

        public SpeedInputMode SpeedInputMode
        {
            get => speedInputMode;
            set
            {
                var context = App.TuningContext;
                byte normal = 0;
                byte adc = 0;
                // The mode is spread over two one-bit fields: I2C sets the first, Analog sets the
                // second and PWM sets neither; an unlisted value also writes 0 and 0.
                // I2cSpeedCommand is re-announced afterwards.
                switch (value)
                {
                    case MotorTuning.SpeedInputMode.I2cSpeedControl:
                        normal = 1; adc = 0; break;
                    case MotorTuning.SpeedInputMode.PwmCtrlMode:
                        normal = 0; adc = 0; break;
                    case MotorTuning.SpeedInputMode.AnalogMode:
                        normal = 0; adc = 1; break;
                }
                context.WriteI2CBit(1, 0, 1, normal);
                context.WriteI2CBit(36, 0, 1, adc);
                SetProperty(ref speedInputMode, value, nameof(SpeedInputMode));
                OnPropertyChanged(nameof(I2cSpeedCommand));
            }
        }

        public Accelerate CloseAccelerate
        {
            get => closeAccelerate;
            set
            {
                var context = App.TuningContext;
                byte acc = 0;
                // The eight accelerations map to codes 0–7 in the order listed; an unlisted value
                // writes 0 but is still stored.
                switch (value)
                {
                    case Accelerate.Acc8VCC:
                        acc = 0; break;
                    case Accelerate.Acc4VCC:
                        acc = 1; break;
                    case Accelerate.Acc2VCC:
                        acc = 2; break;
                    case Accelerate.Acc1VCC:
                        acc = 3; break;
                    case Accelerate.Acc05VCC:
                        acc = 4; break;
                    case Accelerate.Acc025VCC:
                        acc = 5; break;
                    case Accelerate.Acc0125VCC:
                        acc = 6; break;
                    case Accelerate.Acc00625VCC:
                        acc = 7; break;
                }
                context.WriteI2CBit(51, 5, 3, acc);
                SetProperty(ref closeAccelerate, value, nameof(CloseAccelerate));
            }
        }


        public int LeadTimeFactor
        {
            get => leadTimeFactor;
            set
            {
                var context = App.TuningContext;
                // Capped at 511, then split: the low two bits go to register 54 at offset 6 and
                // the value shifted right by two goes to register 55. Example: 163 → low bits 3
                // and upper part 40.
                if (value > 0x1ff) value = 0x1ff;

                context.WriteI2CBit(54, 6, 2, (byte)(value & 3));
                context.WriteI2CBit(55, 0, 8, (byte)(value >> 2));
                SetProperty(ref leadTimeFactor, value, nameof(LeadTimeFactor));
            }
        }

        public int LeadAngle//0--30degree
        {
            get => leadAngle;
            set
            {
                if (value > 30) value = 30;
                if (value < 0) value = 0;
                // Clamped to 0–30, divided by 0.97 and rounded half away from zero, then passed to
                // LeadTimeFactor, replacing whatever CalculateLeadTimeFactor last set. Example: 15
                // → 15.46 → 15; 30 → 30.93 → 31.
                int val = (int)Math.Round((value / 0.97), MidpointRounding.AwayFromZero);
                if (val > 31) val = 31;
                if (val < 0) val = 0;
                LeadTimeFactor = val;
                SetProperty(ref leadAngle, value, nameof(LeadAngle));
            }
        }



        public double MotorInductanceMilliHenry
        {
            get => motorInductanceMilliHenry;
            set
            {
                var context = App.TuningContext;
                if (value < 0) value = 0;
                if (value > 12) value = 12;

                int motorInductanceB = 0, motorInductanceA = 0;
                double minDiff = double.MaxValue;
                // Searches every b from 0 to 15 and a from 0 to 3 for the candidate b × 2^a / 10
                // nearest the clamped value. The strict less-than keeps the first candidate found
                // on a tie, that is, the smallest b. Example: 1.2 is matched by b = 3, a = 2
                // before b = 6 or b = 12 are reached, so the field gets (3 << 2) | 2 = 14. The
                // clamp ceiling 12 equals the largest candidate, 15 × 8 / 10.
                for (int b = 0; b < 16; b++)
                {
                    for (int a = 0; a < 4; a++)
                    {
                        double currentValue = b * Math.Pow(2, a) / 10;
                        if (Math.Abs(currentValue - value) < minDiff)
                        {
                            minDiff = Math.Abs(currentValue - value);
                            motorInductanceB = b;
                            motorInductanceA = a;
                        }
                    }
                }
                // The 6-bit field holds b in its upper 4 bits and a in its lower 2.
                context.WriteI2CBit(35, 2, 6, (byte)((motorInductanceB << 2) | motorInductanceA));
                // The clamped input is stored, not the candidate that was written, so 1.25 stays
                // 1.25 in the property.
                SetProperty(ref motorInductanceMilliHenry, value, nameof(MotorInductanceMilliHenry));

                if (ControlMode == ControlMode.SensorlessFoc)
                    CalculateLeadTimeFactor();
            }
        }


        public LowPowerMode LowPowerMode
        {
            get => lowPowerMode;
            set
            {
                var context = App.TuningContext;

                int sleepValue = 0;
                int shutdownValue = 0;
                // Two bits in different registers: Standby writes both as 0, Sleep sets only the
                // sleep bit and Disable only the shutdown bit. An unlisted value writes both as 0.
                switch (value)
                {
                    case LowPowerMode.LowPowerMode_Standby:
                        shutdownValue = 0; sleepValue = 0; break;
                    case LowPowerMode.LowPowerMode_Sleep:
                        shutdownValue = 0; sleepValue = 1; break;
                    case LowPowerMode.LowPowerMode_Disable:
                        sleepValue = 0; shutdownValue = 1; break;
                }

                context.WriteI2CBit(63, 7, 1, (byte)shutdownValue);
                context.WriteI2CBit(32, 7, 1, (byte)sleepValue);
                SetProperty(ref lowPowerMode, value, nameof(LowPowerMode));
            }
        }

        public InputPWMPolarity InputPWMPolarity
        {
            get => inputPWMPolarity;
            set
            {
                var context = App.TuningContext;
                int val = 0;
                switch (value)
                {
                    case InputPWMPolarity.Positive: val = 0; break;
                    case InputPWMPolarity.Negative: val = 1; break;
                }
                context.WriteI2CBit(33, 7, 1, (byte)val);
                SetProperty(ref inputPWMPolarity, value, nameof(InputPWMPolarity));
            }
        }

        public SpeedPinFloatingMode SpeedPinFloatingMode
        {
            get => speedPinFloatingMode;
            set
            {
                var context = App.TuningContext;
                int val = 0;
                switch (value)
                {
                    case SpeedPinFloatingMode.FullSpeed:
                        val = 0; break;
                    case SpeedPinFloatingMode.Shutdown:
                        val = 1; break;

                }
                context.WriteI2CBit(39, 1, 1, (byte)val);
                SetProperty(ref speedPinFloatingMode, value, nameof(SpeedPinFloatingMode));
            }
        }

        public SwitchingFreq SwitchingFreq
        {
            get => switchingFreq;
            set
            {
                App.TuningContext.WriteI2CBit(35, 0, 2, (byte)value);
                SetProperty(ref switchingFreq, value, nameof(SwitchingFreq));
            }
        }

        public OTWarningCurrentLimit OTWarningCurrentLimit
        {
            // Reads its 2-bit field back on each get; LockDetectionCurrentLimit re-announces it
            // after a range change.
            get { return (OTWarningCurrentLimit)App.TuningContext.ReadRegisterBit(57, 6, 2); }
            set
            {
                App.TuningContext.WriteI2CBit(57, 6, 2, (byte)value);
                OnPropertyChanged(nameof(OTWarningCurrentLimit));
            }
        }

        public ForwardSpinMode ForwardSpinMode
        {
            get { return (ForwardSpinMode)App.TuningContext.ReadRegisterBit(65, 6, 2); }
            set { App.TuningContext.WriteI2CBit(65, 6, 2, (byte)value); OnPropertyChanged(nameof(ForwardSpinMode)); }
        }

        public PwmModulationMode PwmModulationMode
        {
            get { return (PwmModulationMode)App.TuningContext.ReadRegisterBit(64, 6, 1); }
            set { App.TuningContext.WriteI2CBit(64, 6, 1, (byte)value); OnPropertyChanged(nameof(PwmModulationMode)); }
        }


        public int PumpNoLoadCurrentThresholdFactor
        {
            get { return App.TuningContext.ReadRegisterBit(65, 0, 3); }
            set
            {
                // Capped at 7, the largest 3-bit code; PumpNoLoadSpeedThresholdFactor below uses
                // the same cap in the next three bits.
                if (value > 7) value = 7;
                App.TuningContext.WriteI2CBit(65, 0, 3, (byte)value);
                OnPropertyChanged(nameof(PumpNoLoadCurrentThresholdFactor));
            }
        }
        public int PumpNoLoadSpeedThresholdFactor
        {
            get { return App.TuningContext.ReadRegisterBit(65, 3, 3); }
            set
            {
                if (value > 7) value = 7;
                App.TuningContext.WriteI2CBit(65, 3, 3, (byte)value);
                OnPropertyChanged(nameof(PumpNoLoadSpeedThresholdFactor));
            }
        }
        public bool CycleByCycleCurrrentLimit
        {
            get => cycleByCycleCurrrentLimit;
            set
            {
                // The 2-bit field receives only 1 or 0 from the flag.
                App.TuningContext.WriteI2CBit(64, 0, 2, (byte)(value ? 1 : 0));
                SetProperty(ref cycleByCycleCurrrentLimit, value, nameof(CycleByCycleCurrrentLimit));
            }
        }

        public AdjustmentSpeed AdjustmentSpeed
        {
            get => adjustmentSpeed;
            set
            {
                var context = App.TuningContext;
                byte val = 0;
                // Only codes 0 and 1 of the 2-bit field are used; an unlisted value writes 0.
                switch (value)
                {
                    case AdjustmentSpeed.SpeedSlow:
                        val = 0;
                        break;
                    case AdjustmentSpeed.SpeedFast:
                        val = 1;
                        break;
                }
                context.WriteI2CBit(64, 2, 2, val);

                SetProperty(ref adjustmentSpeed, value, nameof(AdjustmentSpeed));
            }
        }

        public bool DisableChipProtection
        {
            get => disableChipProtection;
            set
            {
                // Stored and notified only; no register is written.
                SetProperty(ref disableChipProtection, value, nameof(DisableChipProtection));
            }
        }


        public decimal OptUV
        {
            get => optUV;
            set
            {
                decimal[] optUVArray = new decimal[] { 2.633M, 8.415M, 13.99M, 16.67M, 7.775M, 6.257M, 8.481M, 9.275M, };
                // The index returned by Utils.FindClosestElementIndex is the 3-bit code, and the
                // table entry at that index is what gets stored, so after any assignment the
                // property holds one of these eight entries. The table is not in ascending order,
                // so a larger code does not mean a larger entry.
                int optUVRegisterValue = Utils.FindClosestElementIndex(optUVArray, value);
                App.TuningContext.WriteI2CBit(37, 3, 3, (byte)optUVRegisterValue);
                SetProperty(ref optUV, optUVArray[optUVRegisterValue], nameof(OptUV));
            }
        }
        public decimal OptOV
        {
            get => optOV;
            set
            {
                decimal[] optOVArray = new decimal[] { 35.79M, 39.43M, 18.78M, 42.28M, 30.17M, 32.68M, 17.20M, 34.58M, };
                // Same index-as-code scheme as OptUV, in the lower three bits of register 37.
                int optOVRegisterValue = Utils.FindClosestElementIndex(optOVArray, value);
                App.TuningContext.WriteI2CBit(37, 0, 3, (byte)optOVRegisterValue);
                SetProperty(ref optOV, optOVArray[optOVRegisterValue], nameof(OptOV));
            }
        }

        public MonitorChartType MonitorChartType
        {
            get => monitorChartType;
            set
            {
                var context = App.TuningContext;
                // While FastStop or BrakeEnable is on, every request becomes None. Otherwise None
                // clears both bits, CurrentRMS sets both, and PowerRMS sets only the monitor bit.
                if (FastStop || BrakeEnable) value = MonitorChartType.None;

                byte monitor = 0;
                byte rmsEn = 0;
                switch (value)
                {
                    case MonitorChartType.None: monitor = 0; rmsEn = 0; break;
                    case MonitorChartType.CurrentRMS: monitor = 1; rmsEn = 1; break;
                    case MonitorChartType.PowerRMS: monitor = 1; rmsEn = 0; break;
                }
                context.WriteI2CBit(33, 3, 1, monitor);
                context.WriteI2CBit(42, 5, 1, rmsEn);

                SetProperty(ref monitorChartType, value, nameof(MonitorChartType));
            }
        }

        public int MaxSpeed
        {
            get => maxSpeed;
            set
            {
                var context = App.TuningContext;
                int val = 0;
                // Rounds up to the next of eight tiers from 64 to 1536, coded 0–7. Example: 200 →
                // 256 (code 3); 2000 → 1536 (code 7); 0 → 64 (code 0).
                if (value <= 64)
                {
                    val = 0;
                    value = 64;
                }
                else if (value <= 128)
                {
                    val = 1;
                    value = 128;
                }
                else if (value <= 192)
                {
                    val = 2;
                    value = 192;
                }
                else if (value <= 256)
                {
                    val = 3;
                    value = 256;
                }
                else if (value <= 384)
                {
                    val = 4;
                    value = 384;
                }
                else if (value <= 512)
                {
                    val = 5;
                    value = 512;
                }
                else if (value <= 1024)
                {
                    val = 6;
                    value = 1024;
                }
                else
                {
                    val = 7;
                    value = 1536;
                }
                context.WriteI2CBit(43, 1, 3, (byte)val);

                SetProperty(ref maxSpeed, value, nameof(MaxSpeed));
                // Reassigning the threshold re-quantises it against the new maximum when this
                // object is context.DBAll.BasicSettings. Example: 96 stays 96 when the maximum
                // goes from 192 to 128 (96 × 8 / 128 = 6), but becomes 56 at 64 (code 12, capped
                // to 7, then 7 × 64 / 8).
                BrakeSpeedThreshold = BrakeSpeedThreshold;

                // Runs last, after both MaxSpeed and the threshold hold their new values.
                context.DBAll.SpeedProfile.UpdateSpeedRegisters();
            }
        }

        public HallType HallType
        {
            get => hallType;
            set
            {
                var context = App.TuningContext;
                byte val = 0;
                // HallSensor also writes 1 to bit 7 of register 40, which HallElement leaves
                // untouched. An unlisted type writes code 0.
                switch (value)
                {
                    case HallType.HallElement:
                        val = 0;
                        break;
                    case HallType.HallSensor:
                        val = 1;
                        context.WriteI2CBit(40, 7, 1, 1);
                        break;
                }
                context.WriteI2CBit(36, 2, 1, val);

                SetProperty(ref hallType, value, nameof(HallType));
            }
        }

        public int HallPosition
        {
            get => hallPosition;
            set
            {
                var context = App.TuningContext;
                byte val = 0;
                // Only 0 and 180 are accepted; anything else is stored as 0 with code 0.
                switch (value)
                {
                    case 0:
                        val = 0;
                        break;
                    case 180:
                        val = 1; break;
                    default:
                        value = 0;
                        val = 0;
                        break;
                }
                context.WriteI2CBit(67, 2, 1, val);

                SetProperty(ref hallPosition, value, nameof(HallPosition));
            }
        }

        public decimal CurrentLimit
        {
            get => currentLimit;
            set
            {
                // The sixteen entries are 0.156 × 1 through 0.156 × 16, the chosen index is the
                // 4-bit code, and the stored value is the entry at that index.
                decimal[] currentLimitTrim10mohmlist = new decimal[] { 0.156M, 0.312M, 0.468M, 0.624M, 0.78M, 0.936M, 1.092M, 1.248M, 1.404M, 1.56M, 1.716M, 1.872M, 2.028M, 2.184M, 2.34M, 2.496M };
                int currentLimitCode = Utils.FindClosestElementIndex(currentLimitTrim10mohmlist, value);

                var context = App.TuningContext;
                {
                    context.WriteI2CBit(35, 4, 4, (byte)currentLimitCode);
                }
                {
                    // After any CurrentLimit assignment, CS_GAIN and its register bit are both 0.
                    CS_GAIN = 0;
                    context.WriteI2CBit(33, 2, 1, 0);
                }

                SetProperty(ref currentLimit, currentLimitTrim10mohmlist[currentLimitCode], nameof(CurrentLimit));
            }
        }
        /// <summary>
        /// Within this class only CurrentLimit's setter changes it, always to 0.
        /// </summary>
        public int CS_GAIN = 0;//0:1xGain  1:2Gain
        public FGControl FGControl
        {
            get => fgControl; set
            {
                var context = App.TuningContext;
                byte val = 0;
                // Eight modes map to codes 0–7 in the order listed; an unlisted value writes 0.
                switch (value)
                {
                    case FGControl.FGControl_1xFG: val = 0; break;
                    case FGControl.FGControl_0_5xFG: val = 1; break;
                    case FGControl.FGControl_0_25xFG: val = 2; break;
                    case FGControl.FGControl_2xFG: val = 3; break;
                    case FGControl.FGControl_1xIFG: val = 4; break;
                    case FGControl.FGControl_0_5xIFG: val = 5; break;
                    case FGControl.FGControl_RD: val = 6; break;
                    case FGControl.FGControl_IRD: val = 7; break;
                }
                context.WriteI2CBit(38, 0, 3, val);

                SetProperty(ref fgControl, value, nameof(FGControl));
            }
        }

        public decimal OverTemperatureThreshold
        {
            get => overTemperatureThreshold;
            set
            {
                //overtemperature threshold
                decimal[] overTemperatureThresholdList = new decimal[] { 157, 140.4M, 127.4M, 110.2M };
                // The four entries run in descending order; the chosen index is the 2-bit code and
                // the entry at that index is stored.
                int regValue = Utils.FindClosestElementIndex(overTemperatureThresholdList, value);
                {
                    var context = App.TuningContext;
                    context.WriteI2CBit(37, 6, 2, (byte)regValue);

                }
                SetProperty(ref overTemperatureThreshold, overTemperatureThresholdList[regValue], nameof(OverTemperatureThreshold));
            }
        }

        /// <summary>
        /// Returns false for a null object or when any read throws, for example when a key holds a
        /// value of another JSON type; settings assigned before that key stay applied and written.
        /// A missing key keeps the current value, and so does an enum string that Enum.TryParse
        /// cannot parse. Each value passes through its setter, so it is clamped and written as a UI
        /// change would be.
        /// </summary>
        public bool LoadJson(JsonObject obj)
        {
            if (obj == null)
                return false;
            try
            {
                ControlMode = Enum.TryParse(typeof(MotorTuning.ControlMode), obj["ControlMode"]?.GetValue<string>() ?? "", out var _controlMode) ? (MotorTuning.ControlMode)_controlMode : ControlMode;
                SoftSwitchOn = obj["SoftSwitchOn"]?.GetValue<int>() ?? SoftSwitchOn;
                SoftSwitchOff = obj["SoftSwitchOff"]?.GetValue<int>() ?? SoftSwitchOff;
                CloseLoopAccelerate = obj["CloseLoopAccelerate"]?.GetValue<decimal>() ?? CloseLoopAccelerate;
                CloseLoopDecelerate = obj["CloseLoopDecelerate"]?.GetValue<decimal>() ?? CloseLoopDecelerate;
                SpreadSpectrumEnable = obj["SpreadSpectrumEnable"]?.GetValue<bool>() ?? SpreadSpectrumEnable;
                SwitchFrequency = obj["SwitchFrequency"]?.GetValue<int>() ?? SwitchFrequency;
                LeadTimeUs = obj["LeadTimeUs"]?.GetValue<int>() ?? LeadTimeUs;
                ReverseLeadTimeUs = obj["ReverseLeadTimeUs"]?.GetValue<int>() ?? ReverseLeadTimeUs;
                RetryCycles = obj["RetryCycles"]?.GetValue<int>() ?? RetryCycles;
                DisableAutoRecovery = obj["DisableAutoRecovery"]?.GetValue<bool>() ?? DisableAutoRecovery;
                StartInitDuty = obj["StartInitDuty"]?.GetValue<decimal>() ?? StartInitDuty;
                // BrakeEnable is loaded before MonitorChartType, so a file with the brake on turns
                // any stored chart into None; FastStop, loaded later, clears the chart itself when
                // it is true.
                BrakeEnable = obj["BrakeEnable"]?.GetValue<bool>() ?? BrakeEnable;
                LockReleaseTime = obj["LockReleaseTime"]?.GetValue<double>() ?? LockReleaseTime;
                BrakeControlMode = Enum.TryParse(typeof(MotorTuning.BrakeControlMode), obj["BrakeControlMode"]?.GetValue<string>() ?? "", out var _brakeControlMode) ? (MotorTuning.BrakeControlMode)_brakeControlMode : BrakeControlMode;
                I2CDirectionControlEnable = obj["I2CDirectionControlEnable"]?.GetValue<bool>() ?? I2CDirectionControlEnable;
                DirectSelect = Enum.TryParse(typeof(MotorTuning.DirectSelect), obj["DirectSelect"]?.GetValue<string>() ?? "", out var _directSelect) ? (MotorTuning.DirectSelect)_directSelect : DirectSelect;
                SpeedInputMode = Enum.TryParse(typeof(MotorTuning.SpeedInputMode), obj["SpeedInputMode"]?.GetValue<string>() ?? "", out var _speedInputMode) ? (MotorTuning.SpeedInputMode)_speedInputMode : SpeedInputMode;
                MonitorChartType = Enum.TryParse(typeof(MotorTuning.MonitorChartType), obj["MonitorChartType"]?.GetValue<string>() ?? "", out var _monitorChartType) ? (MotorTuning.MonitorChartType)_monitorChartType : MonitorChartType;

                // PolePairs goes before the speed values, so their re-announcement and the profile
                // refresh happen with the loaded pole count.
                PolePairs = obj["PolePairs"]?.GetValue<int>() ?? PolePairs;
                // MaxSpeed comes first: the threshold is quantised in eighths of it.
                MaxSpeed = obj["MaxSpeed"]?.GetValue<int>() ?? MaxSpeed;
                BrakeSpeedThreshold = obj["BrakeSpeedThreshold"]?.GetValue<int>() ?? BrakeSpeedThreshold;
                HallType = Enum.TryParse(typeof(MotorTuning.HallType), obj["HallType"]?.GetValue<string>() ?? "", out var _hallType) ? (MotorTuning.HallType)_hallType : HallType;
                HallPosition = obj["HallPosition"]?.GetValue<int>() ?? HallPosition;
                OptOV = obj["OptOV"]?.GetValue<decimal>() ?? OptOV;
                OptUV = obj["OptUV"]?.GetValue<decimal>() ?? OptUV;
                OverTemperatureThreshold = obj["OverTemperatureThreshold"]?.GetValue<decimal>() ?? OverTemperatureThreshold;
                CurrentLimit = obj["CurrentLimit"]?.GetValue<decimal>() ?? CurrentLimit;
                FastStop = obj["FastStop"]?.GetValue<bool>() ?? FastStop;
                FGControl = Enum.TryParse(typeof(MotorTuning.FGControl), obj["FGControl"]?.GetValue<string>() ?? "", out var _fgControl) ? (MotorTuning.FGControl)_fgControl : FGControl;
                InputPWMPolarity = Enum.TryParse(typeof(MotorTuning.InputPWMPolarity), obj["InputPWMPolarity"]?.GetValue<string>() ?? "", out var _pwmPolarity) ? (MotorTuning.InputPWMPolarity)_pwmPolarity : InputPWMPolarity;
                SpeedPinFloatingMode = Enum.TryParse(typeof(MotorTuning.SpeedPinFloatingMode), obj["SpeedPinFloatingMode"]?.GetValue<string>() ?? "", out var _speedPinFloatingMode) ? (MotorTuning.SpeedPinFloatingMode)_speedPinFloatingMode : SpeedPinFloatingMode;
                LowPowerMode = Enum.TryParse(typeof(MotorTuning.LowPowerMode), obj["LowPowerMode"]?.GetValue<string>() ?? "", out var _lowPowerMode) ? (MotorTuning.LowPowerMode)_lowPowerMode : LowPowerMode;
                DeadTime = obj["DeadTime"]?.GetValue<int>() ?? DeadTime;
                SlewRate = obj["SlewRate"]?.GetValue<int>() ?? SlewRate;
                // This conversion of the speed profile's speeds takes effect only when the profile
                // is in PowerLoop or CurrentLoop curve mode.
                CorrectionCoefficientGain = obj["CorrectionCoefficientGain"]?.GetValue<double>() ?? CorrectionCoefficientGain;
                I2cSpeedCommand = obj["I2cSpeedCommand"]?.GetValue<double>() ?? I2cSpeedCommand;

            }
            catch
            {
                return false;
            }
            return true;
        }

        public double CorrectionCoefficientGain//for pcb board and motor characterizaation
        {
            // The value is clamped to 0.5–2.0. If the speed profile or its view model is null, or
            // the curve mode is neither PowerLoop nor CurrentLoop, nothing is stored and the
            // previous gain stays.
            get => correctionCoefficientGain; set
            {
                if (value < 0.5) value = 0.5;
                if (value > 2.0) value = 2.0;

                //keep ui speed and comand value, recalcultate the speed
                if (db_speed == null || vm_speed == null) return;
                if (db_speed.CurveMode == CurveMode.PowerLoop || db_speed.CurveMode == CurveMode.CurrentLoop)
                {
                    // All eight speeds are converted to UI form while the old gain is still
                    // stored.
                    double lowTargetSpeedValue = vm_speed.ToUISpeed(db_speed.SpeedLow, true);
                    double highTargetSpeedValue = vm_speed.ToUISpeed(db_speed.SpeedHigh, true);
                    double speedAValue = vm_speed.ToUISpeed(db_speed.SpeedA, true);
                    double speedBValue = vm_speed.ToUISpeed(db_speed.SpeedB, true);
                    double speedCValue = vm_speed.ToUISpeed(db_speed.SpeedC, true);
                    double speedDValue = vm_speed.ToUISpeed(db_speed.SpeedD, true);
                    double speedEValue = vm_speed.ToUISpeed(db_speed.SpeedE, true);
                    double speedFValue = vm_speed.ToUISpeed(db_speed.SpeedF, true);

                    // The gain is stored between the two conversions, so any gain the conversions
                    // use is the old one when reading and the new one when writing back. The DB
                    // speeds are recomputed to keep the same UI values.
                    SetProperty(ref correctionCoefficientGain, value, nameof(CorrectionCoefficientGain));

                    db_speed.SpeedLow = vm_speed.ToDBSpeed(lowTargetSpeedValue);
                    db_speed.SpeedHigh = vm_speed.ToDBSpeed(highTargetSpeedValue);
                    db_speed.SpeedA = vm_speed.ToDBSpeed(speedAValue);
                    db_speed.SpeedB = vm_speed.ToDBSpeed(speedBValue);
                    db_speed.SpeedC = vm_speed.ToDBSpeed(speedCValue);
                    db_speed.SpeedD = vm_speed.ToDBSpeed(speedDValue);
                    db_speed.SpeedE = vm_speed.ToDBSpeed(speedEValue);
                    db_speed.SpeedF = vm_speed.ToDBSpeed(speedFValue);

                    // One refresh after all eight assignments re-announces every speed-profile
                    // property.
                    App.TuningContext.DBAll.SpeedProfile.TriggerAllPropertiesChanged();
                }
            }
        }
        public void ResetDB()
        {
            // Same assignment order as LoadJson. MaxSpeed 192 comes first, so BrakeSpeedThreshold
            // 24 is quantised against it: 24 × 8 / 192 = 1, so it stays 24. LockReleaseTime 4.92
            // ends up stored as 4.914.
            {
                ControlMode = ControlMode.AdjustableSoftSwitch;
                // SoftSwitchOn 2 writes code 1 and SoftSwitchOff 1 writes code 0.
                SoftSwitchOn = 2;
                SoftSwitchOff = 1;
                // 0.5 is code 1 for both the acceleration and the deceleration field.
                CloseLoopAccelerate = 0.5M;
                CloseLoopDecelerate = 0.5M;
                SpreadSpectrumEnable = false;
                SwitchFrequency = 25000;
                RetryCycles = 0;
                DisableAutoRecovery = false;
                // 20 is written as 0x80 | 1 = 129; ReverseLeadTimeUs 200 on the next line is
                // written as 69.
                LeadTimeUs = 20;
                ReverseLeadTimeUs = 200;
                StartInitDuty = 0.125M;
                BrakeControlMode = BrakeControlMode.BrakePin;
                SpeedInputMode = SpeedInputMode.PwmCtrlMode;
                BrakeEnable = false;
                I2CDirectionControlEnable = false;
                DirectSelect = DirectSelect.ForwardSpin;
                LockReleaseTime = 4.92;
                MonitorChartType = MonitorChartType.None;

                PolePairs = 2;
                MaxSpeed = 192;
                BrakeSpeedThreshold = 24;
                HallType = HallType.HallSensor;
                HallPosition = 0;
                OptOV = 35.79M;
                OptUV = 2.633M;
                OverTemperatureThreshold = 157;
                // 2.496 is the last CurrentLimit entry, so it corresponds to index 15; this
                // assignment also zeroes CS_GAIN.
                CurrentLimit = 2.496M;
                FastStop = false;
                FGControl = FGControl.FGControl_1xFG;
                InputPWMPolarity = InputPWMPolarity.Positive;
                SpeedPinFloatingMode = SpeedPinFloatingMode.FullSpeed;
                LowPowerMode = LowPowerMode.LowPowerMode_Standby;
                // 40 and 120 are the lowest DeadTime and SlewRate steps, both written as code 0.
                DeadTime = 40;
                SlewRate = 120;
                // The gain of 1 is stored only if the speed profile is in PowerLoop or CurrentLoop
                // mode.
                CorrectionCoefficientGain = 1;
                I2cSpeedCommand = 0;


            }
        }
    }


}
