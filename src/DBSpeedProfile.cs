using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace MotorTuning
{
    /// <summary>
    /// View-model for the speed-curve page. Every setter writes its value to chip registers
    /// immediately, and most curve values are also stored per SpeedProfileMode, so switching modes
    /// restores what was last set for that mode.
    /// </summary>
    public class DBSpeedProfile : ObservableRecipient
    {
        // Stores whether each profile has been initialized (touched) at least once
        private bool[] profileTouched = new bool[(int)SpeedProfileMode.MAX];
        
        // Profile Specific Values for each SpeedProfileMode
        private double[] profileSpeedLow = new double[(int)SpeedProfileMode.MAX];
        /// <summary>
        /// Each per-profile array is indexed by (int)SpeedProfileMode and has a slot for each mode
        /// below MAX. MAX itself, or any larger value, would throw IndexOutOfRangeException here.
        /// </summary>
        private double[] profileSpeedHigh = new double[(int)SpeedProfileMode.MAX];
        private double[] profileSpeedA = new double[(int)SpeedProfileMode.MAX];
        private double[] profileSpeedB = new double[(int)SpeedProfileMode.MAX];
        private double[] profileSpeedC = new double[(int)SpeedProfileMode.MAX];
        private double[] profileSpeedD = new double[(int)SpeedProfileMode.MAX];
        private double[] profileSpeedE = new double[(int)SpeedProfileMode.MAX];
        private double[] profileSpeedF = new double[(int)SpeedProfileMode.MAX];
        
        private double[] profileDutyLow = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyHigh = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyOff1 = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyOff2 = new double[(int)SpeedProfileMode.MAX];
        
        private double[] profileDutyA = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyB = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyC = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyD = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyE = new double[(int)SpeedProfileMode.MAX];
        private double[] profileDutyF = new double[(int)SpeedProfileMode.MAX];
        
        private bool[] profileDutyHighClampMode = new bool[(int)SpeedProfileMode.MAX];
        private bool[] profileDutyLowClampMode = new bool[(int)SpeedProfileMode.MAX];

        private int[] profilePI_KP_INTEGER = new int[(int)SpeedProfileMode.MAX];
        private int[] profilePI_KI_INTEGER = new int[(int)SpeedProfileMode.MAX];
        /// <summary>
        /// This array is never read or written in this class. SpeedLoopAccelerate is not saved per
        /// profile the way the other values are.
        /// </summary>
        private SpeedLoopAccelerate[] profileSpeedLoopAccelerate = new SpeedLoopAccelerate[(int)SpeedProfileMode.MAX];

        private DBBasicSettings db_basic => App.TuningContext.DBAll.BasicSettings;

        private SpeedProfileMode lastSpeedProfileMode;
        private SpeedProfileMode speedProfileMode;
        public SpeedProfileMode SpeedProfileMode
        {
            get => speedProfileMode;
            set
            {
                double defaultSpeedLow = 0;
                double defaultSpeedHigh = 0;
                double defaultSpeedA = 0;
                double defaultSpeedB = 0;
                double defaultSpeedC = 0;
                double defaultSpeedD = 0;
                double defaultSpeedE = 0;
                double defaultSpeedF = 0;
                double defaultDutyHigh = 0;
                double defaultDutyLow = 0;
                double defaultDutyOff1 = 0;
                double defaultDutyOff2 = 0;
                double defaultDutyA = 0;
                double defaultDutyB = 0;
                double defaultDutyC = 0;
                double defaultDutyD = 0;
                double defaultDutyE = 0;
                double defaultDutyF = 0;
                bool defaultDutyHighClampMode = false;
                bool defaultDutyLowClampMode = false;
                int defaultPI_KP_INTEGER = 0;
                int defaultPI_KI_INTEGER = 0;

                TuningContext tc = App.TuningContext;

                int modeValue = 0;
                switch (value)
                {
                    case SpeedProfileMode.NoSpeedLoop:
                        modeValue = 0;
                        break;
                    case SpeedProfileMode.Linear:
                        modeValue = 1;
                        break;
                    case SpeedProfileMode.TwoDirection:
                        modeValue = 3;
                        break;
                }

                // The mode bits are written before the equality check below, so reselecting the
                // current mode still rewrites the register. Any enum value not listed in the
                // switch writes 0.
                tc.WriteI2CBit(0x2A, 0, 0x02, (byte)modeValue);

                bool initSpValue = false;
                // This compares against the old mode, so the check has to run before SetProperty.
                // The defaults are filled in only on a real mode change.
                if (value != SpeedProfileMode)
                {
                    initSpValue = true;
                }

                // While a database is loading, every default stays at zero or false. If the target
                // profile is still untouched, it is then seeded with zeros, and the loaded values
                // are applied over it afterwards.
                if (initSpValue && !tc.DBAll.IsLoadingDb)
                {
                    switch (value)
                    {
                        case SpeedProfileMode.NoSpeedLoop:
                            break;
                        case SpeedProfileMode.Linear:
                            defaultDutyLow = 15;
                            defaultSpeedLow = 15;
                            defaultDutyA = 25;
                            defaultSpeedA = 40;
                            defaultDutyB = 35;
                            defaultSpeedB = 52;
                            defaultDutyC = 45;
                            defaultSpeedC = 62;
                            defaultDutyD = 55;
                            defaultSpeedD = 71;
                            defaultDutyE = 65;
                            defaultSpeedE = 78;
                            defaultDutyF = 75;
                            defaultSpeedF = 82;
                            defaultDutyHigh = 85;
                            defaultSpeedHigh = 85;
                            defaultDutyOff1 = 8;
                            defaultDutyOff2 = 0;
                            defaultDutyHighClampMode = true;
                            defaultDutyLowClampMode = false;
                            defaultPI_KP_INTEGER = 5;
                            defaultPI_KI_INTEGER = 5;
                            break;
                        case SpeedProfileMode.TwoDirection:
                            defaultDutyLow = 20;
                            defaultSpeedLow = 99;
                            defaultDutyA = 30;
                            defaultSpeedA = 39;
                            defaultDutyB = 40;
                            defaultSpeedB = 20;
                            defaultDutyC = 45;
                            defaultSpeedC = 0;
                            defaultDutyD = 55;
                            defaultSpeedD = 20;
                            defaultDutyE = 60;
                            defaultSpeedE = 0;
                            defaultDutyF = 70;
                            defaultSpeedF = 39;
                            defaultDutyHigh = 80;
                            defaultSpeedHigh = 99;
                            defaultDutyOff1 = 0;
                            defaultDutyOff2 = 0;
                            defaultDutyHighClampMode = true;
                            defaultDutyLowClampMode = true;
                            defaultPI_KP_INTEGER = 5;
                            defaultPI_KI_INTEGER = 5;
                            break;
                    }
                }

                // From this point on, the Speed and Duty setters below store into the new
                // profile's array slots. The values must therefore be applied after the mode is
                // assigned, not before.
                SetProperty(ref speedProfileMode, value);

                // NoSpeedLoop is never remembered. CurveMode uses lastSpeedProfileMode to return
                // to the last real curve when a loop mode is picked again.
                if (value != SpeedProfileMode.NoSpeedLoop)
                {
                    lastSpeedProfileMode = speedProfileMode;
                }

                // Logic to initialize or load the specific profile defaults.
                // If the profile is loaded for the very first time, apply defaults.
                if (!profileTouched[(int)speedProfileMode])
                {
                    // Each setter clamps its value, quantizes it and writes a register. The values
                    // that come back may differ slightly from the defaults; for example, duty 15
                    // becomes byte 38, which reads back as about 14.9.
                    SpeedLow = defaultSpeedLow;
                    SpeedHigh = defaultSpeedHigh;
                    SpeedA = defaultSpeedA;
                    SpeedB = defaultSpeedB;
                    SpeedC = defaultSpeedC;
                    SpeedD = defaultSpeedD;
                    SpeedE = defaultSpeedE;
                    SpeedF = defaultSpeedF;
                    
                    // The clamp-mode setters overwrite DutyOff1 and DutyOff2 as a side effect.
                    // DutyOff1 and DutyOff2 are therefore assigned after both clamp modes are set.
                    DutyHighClampMode = defaultDutyHighClampMode;
                    DutyLowClampMode = defaultDutyLowClampMode;
                    DutyLow = defaultDutyLow;
                    DutyHigh = defaultDutyHigh;
                    DutyOff1 = defaultDutyOff1;
                    DutyOff2 = defaultDutyOff2;
                    
                    DutyA = defaultDutyA;
                    DutyB = defaultDutyB;
                    DutyC = defaultDutyC;
                    DutyD = defaultDutyD;
                    DutyE = defaultDutyE;
                    DutyF = defaultDutyF;
                    
                    PI_KP_INTEGER = defaultPI_KP_INTEGER;
                    PI_KI_INTEGER = defaultPI_KI_INTEGER;
                    
                    // The profile is marked only after all its setters have run. The setters write
                    // into the same array slots as they go, so the next visit reads these values
                    // back.
                    profileTouched[(int)speedProfileMode] = true;
                }
                else
                {
                    // If it's already been touched, load it from our arrays
                    SpeedLow = profileSpeedLow[(int)speedProfileMode];
                    SpeedHigh = profileSpeedHigh[(int)speedProfileMode];
                    SpeedA = profileSpeedA[(int)speedProfileMode];
                    SpeedB = profileSpeedB[(int)speedProfileMode];
                    SpeedC = profileSpeedC[(int)speedProfileMode];
                    SpeedD = profileSpeedD[(int)speedProfileMode];
                    SpeedE = profileSpeedE[(int)speedProfileMode];
                    SpeedF = profileSpeedF[(int)speedProfileMode];

                    // The clamp modes still reset DutyOff1 and DutyOff2 here, but both offsets are
                    // restored a few lines later, so the stored values win.
                    DutyHighClampMode = profileDutyHighClampMode[(int)speedProfileMode];
                    DutyLowClampMode = profileDutyLowClampMode[(int)speedProfileMode];
                    DutyLow = profileDutyLow[(int)speedProfileMode];
                    DutyHigh = profileDutyHigh[(int)speedProfileMode];
                    DutyOff1 = profileDutyOff1[(int)speedProfileMode];
                    DutyOff2 = profileDutyOff2[(int)speedProfileMode];

                    DutyA = profileDutyA[(int)speedProfileMode];
                    DutyB = profileDutyB[(int)speedProfileMode];
                    DutyC = profileDutyC[(int)speedProfileMode];
                    DutyD = profileDutyD[(int)speedProfileMode];
                    DutyE = profileDutyE[(int)speedProfileMode];
                    DutyF = profileDutyF[(int)speedProfileMode];

                    PI_KP_INTEGER = profilePI_KP_INTEGER[(int)speedProfileMode];
                    PI_KI_INTEGER = profilePI_KI_INTEGER[(int)speedProfileMode];
                }

                // Ensure the UI knows these changed because of the mode switch
                OnPropertyChanged(nameof(SpeedLow));
            }
        }

        private CurveMode curveMode;
        public CurveMode CurveMode
        {
            get => curveMode;
            set
            {
                TuningContext tc = App.TuningContext;
                DBBasicSettings basic = tc.DBAll.BasicSettings;

                switch (value)
                {
                    case CurveMode.NoCurve:
                        basic.MonitorChartType = MonitorChartType.None;
                        tc.WriteI2CBit(0x2B, 0, 0x01, 0);
                        // This setter calls the SpeedProfileMode setter, which writes its own
                        // registers. CurveMode itself is stored only after the switch, so
                        // UpdateSpeedRegisters inside those calls still sees the old CurveMode.
                        SpeedProfileMode = SpeedProfileMode.NoSpeedLoop;
                        break;
                    case CurveMode.SpeedLoop:
                        basic.MonitorChartType = MonitorChartType.None;
                        tc.WriteI2CBit(0x2B, 0, 0x01, 0);
                        // If no loop curve has ever been chosen, fall back to Linear so that a
                        // loop mode never runs with NoSpeedLoop.
                        if (lastSpeedProfileMode == SpeedProfileMode.NoSpeedLoop) 
                        {
                            lastSpeedProfileMode = SpeedProfileMode.Linear;
                        }
                        SpeedProfileMode = lastSpeedProfileMode;
                        // These are set after the profile switch, so they overwrite the KP and KI
                        // that were just restored or defaulted for that profile, and that
                        // profile's stored values as well.
                        PI_KP_INTEGER = 240;
                        PI_KI_INTEGER = 80;
                        break;
                    case CurveMode.PwmRemap:
                        basic.MonitorChartType = MonitorChartType.None;
                        tc.WriteI2CBit(0x2B, 0, 0x01, 1);
                        if (lastSpeedProfileMode == SpeedProfileMode.NoSpeedLoop) 
                        {
                            lastSpeedProfileMode = SpeedProfileMode.Linear;
                        }
                        SpeedProfileMode = lastSpeedProfileMode;
                        break;
                    case CurveMode.PowerLoop:
                        // Power and current loops force brake and fast stop off before the mode
                        // takes effect.
                        basic.BrakeEnable = false;
                        basic.FastStop = false;
                        basic.MonitorChartType = MonitorChartType.PowerRMS;
                        tc.WriteI2CBit(0x2B, 0, 0x01, 0);
                        if (lastSpeedProfileMode == SpeedProfileMode.NoSpeedLoop) 
                        {
                            lastSpeedProfileMode = SpeedProfileMode.Linear;
                        }
                        SpeedProfileMode = lastSpeedProfileMode;
                        break;
                    case CurveMode.CurrentLoop:
                        basic.BrakeEnable = false;
                        basic.FastStop = false;
                        basic.MonitorChartType = MonitorChartType.CurrentRMS;
                        tc.WriteI2CBit(0x2B, 0, 0x01, 0);
                        if (lastSpeedProfileMode == SpeedProfileMode.NoSpeedLoop) 
                        {
                            lastSpeedProfileMode = SpeedProfileMode.Linear;
                        }
                        SpeedProfileMode = lastSpeedProfileMode;
                        break;
                }

                // The speed registers are recomputed after curveMode is stored, because PwmRemap
                // changes the full scale that UpdateSpeedRegisters uses.
                SetProperty(ref curveMode, value);
                UpdateSpeedRegisters();
                TriggerAllPropertiesChanged();
            }
        }

        /// <summary>
        /// This subscribes to changes in the basic settings. Calling it more than once adds
        /// duplicate handlers, and if BasicSettings is null nothing is subscribed.
        /// </summary>
        public void InitDbBinding()
        {
            if (db_basic == null)
            {
                return;
            }
            db_basic.PropertyChanged += Db_basic_PropertyChanged;
        }

        /// <summary>
        /// A change to SpeedInputMode refreshes every binding on this object.
        /// </summary>
        private void Db_basic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DBBasicSettings.SpeedInputMode))
            {
                TriggerAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Converts the eight speed points to bytes scaled against the full-scale speed, writes
        /// them to registers 0x35 to 0x3C, then snaps the fields back to the values those bytes
        /// represent. Example: with MaxSpeed 3000, a speed of 1500 gives round(127.5) = 128, which
        /// reads back as about 1505.9.
        /// </summary>
        public void UpdateSpeedRegisters()
        {
            TuningContext tc = App.TuningContext;
            int fullScaleSpeed = tc.DBAll.BasicSettings.MaxSpeed;

            if (this.CurveMode == CurveMode.PwmRemap)
            {
                // In PwmRemap the speed points are percentages, so the full scale is fixed at 100.
                fullScaleSpeed = 100;
            }

            // Values are clamped to full scale first. A value above full scale would give more
            // than 255, and the cast to byte would not saturate.
            if (speedHigh > fullScaleSpeed)
                speedHigh = fullScaleSpeed;
            if (speedLow > fullScaleSpeed)
                speedLow = fullScaleSpeed;
            if (speedA > fullScaleSpeed)
                speedA = fullScaleSpeed;
            if (speedB > fullScaleSpeed)
                speedB = fullScaleSpeed;
            if (speedC > fullScaleSpeed)
                speedC = fullScaleSpeed;
            if (speedD > fullScaleSpeed)
                speedD = fullScaleSpeed;
            if (speedE > fullScaleSpeed)
                speedE = fullScaleSpeed;
            if (speedF > fullScaleSpeed)
                speedF = fullScaleSpeed;

            // If MaxSpeed is 0, the division gives NaN or infinity. Negative speeds are not
            // clamped.
            byte hex_SpeedLow = (byte)Math.Round(speedLow / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedHigh = (byte)Math.Round(speedHigh / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedA = (byte)Math.Round(speedA / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedB = (byte)Math.Round(speedB / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedC = (byte)Math.Round(speedC / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedD = (byte)Math.Round(speedD / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedE = (byte)Math.Round(speedE / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);
            byte hex_SpeedF = (byte)Math.Round(speedF / fullScaleSpeed * 255, MidpointRounding.AwayFromZero);

            tc.WriteI2C(0x35, new byte[] { hex_SpeedLow });
            tc.WriteI2C(0x36, new byte[] { hex_SpeedHigh });
            tc.WriteI2C(0x37, new byte[] { hex_SpeedA });
            tc.WriteI2C(0x38, new byte[] { hex_SpeedB });
            tc.WriteI2C(0x39, new byte[] { hex_SpeedC });
            tc.WriteI2C(0x3A, new byte[] { hex_SpeedD });
            tc.WriteI2C(0x3B, new byte[] { hex_SpeedE });
            // While the speed limit is on, register 0x3C also carries the limit's upper bits, so
            // point F is not written.
            if(!speedLimitEnable)  // Only write SpeedF if limit is disabled, since SpeedF is used by the speed limit feature
                tc.WriteI2C(0x3C, new byte[] { hex_SpeedF });

            // The fields are assigned directly instead of through the properties. This avoids
            // re-entering this method and keeps the per-profile arrays unchanged here.
            speedLow = hex_SpeedLow / 255.0 * fullScaleSpeed;
            speedHigh = hex_SpeedHigh / 255.0 * fullScaleSpeed;
            speedA = hex_SpeedA / 255.0 * fullScaleSpeed;
            speedB = hex_SpeedB / 255.0 * fullScaleSpeed;
            speedC = hex_SpeedC / 255.0 * fullScaleSpeed;
            speedD = hex_SpeedD / 255.0 * fullScaleSpeed;
            speedE = hex_SpeedE / 255.0 * fullScaleSpeed;
            speedF = hex_SpeedF / 255.0 * fullScaleSpeed;

            OnPropertyChanged(nameof(SpeedLow));
            OnPropertyChanged(nameof(SpeedHigh));
            OnPropertyChanged(nameof(SpeedA));
            OnPropertyChanged(nameof(SpeedB));
            OnPropertyChanged(nameof(SpeedC));
            OnPropertyChanged(nameof(SpeedD));
            OnPropertyChanged(nameof(SpeedE));
            OnPropertyChanged(nameof(SpeedF));
        }

        private double speedLow;
        public double SpeedLow
        {
            get => speedLow;
            set
            {
                // The value is stored into the per-profile array only after UpdateSpeedRegisters
                // has clamped and quantized it.
                speedLow = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedLow));
                profileSpeedLow[(int)speedProfileMode] = speedLow;
            }
        }

        private double speedHigh;
        public double SpeedHigh
        {
            get => speedHigh;
            set
            {
                speedHigh = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedHigh));
                profileSpeedHigh[(int)speedProfileMode] = speedHigh;
            }
        }

        private double speedA;
        public double SpeedA
        {
            get => speedA;
            set
            {
                speedA = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedA));
                profileSpeedA[(int)speedProfileMode] = speedA;
            }
        }

        private double speedB;
        public double SpeedB
        {
            get => speedB;
            set
            {
                speedB = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedB));
                profileSpeedB[(int)speedProfileMode] = speedB;

                // In TwoDirection, B and C hold one shared speed. The guard stops the two setters
                // from calling each other once they are equal.
                if (SpeedProfileMode == SpeedProfileMode.TwoDirection)
                {
                    if (SpeedC != SpeedB)
                        SpeedC = SpeedB;
                }
            }
        }

        private double speedC;
        public double SpeedC
        {
            get => speedC;
            set
            {
                speedC = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedC));
                profileSpeedC[(int)speedProfileMode] = speedC;

                if (SpeedProfileMode == SpeedProfileMode.TwoDirection)
                {
                    if (SpeedC != SpeedB)
                        SpeedB = SpeedC;
                }
            }
        }

        private double speedD;
        public double SpeedD
        {
            get => speedD;
            set
            {
                speedD = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedD));
                profileSpeedD[(int)speedProfileMode] = speedD;
                
                // In TwoDirection, D and E hold one shared speed. The inequality check ends the
                // mutual update.
                if (SpeedProfileMode == SpeedProfileMode.TwoDirection)
                {
                    if (SpeedD != SpeedE)
                        SpeedE = SpeedD;
                }
            }
        }

        private double speedE;
        public double SpeedE
        {
            get => speedE;
            set
            {
                speedE = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedE));
                profileSpeedE[(int)speedProfileMode] = speedE;

                if (SpeedProfileMode == SpeedProfileMode.TwoDirection)
                {
                    if (SpeedD != SpeedE)
                        SpeedD = SpeedE;
                }
            }
        }

        private double speedF;
        public double SpeedF
        {
            get => speedF;
            set
            {
                speedF = value;
                UpdateSpeedRegisters();
                OnPropertyChanged(nameof(SpeedF));
                profileSpeedF[(int)speedProfileMode] = speedF;
            }
        }

        private FgDividerItem clockModeDivMul;
        public FgDividerItem ClockModeDivMul
        {
            get => clockModeDivMul;
            set
            {
                TuningContext tc = App.TuningContext;
                // The bit order is rearranged before writing. Example: enum value 5 gives (1 << 2)
                // | 1 = 5, and value 6 gives (2 << 2) | 1 = 9.
                byte val =(byte)(((byte)value % 4 << 2)| ((byte)value / 4));
                tc.WriteI2CBit(0x37, 0, 0x04, val);
                SetProperty(ref clockModeDivMul, value);
            }
        }

        private double dutyLow;
        public double DutyLow
        {
            get => dutyLow;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if (value > 100) value = 100;

                // Rounded, so the stored value gives the same byte when it is set again; 50 %
                // becomes byte 128, which reads back as about 50.2 %.
                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x2D, 0x00, 0x08, val);
                value = val / 255.0 * 100;
                SetProperty(ref dutyLow, value);
                profileDutyLow[(int)speedProfileMode] = dutyLow;
                // The self-assignment re-runs the DutyOff1 setter so that Off1 is clamped again
                // and its register is rewritten against the new DutyLow.
                DutyOff1 = DutyOff1; // Refresh Off1 as its limit depends on DutyLow
            }
        }

        private double dutyHigh;
        public double DutyHigh
        {
            get => dutyHigh;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if (value > 100) value = 100;

                // Unlike the other duty setters, the value is stored unquantized, so the displayed
                // value can differ from the value in the register. The byte is rounded, as DutyOff2
                // rounds DutyHigh for its base.
                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x2E, 0x00, 0x08, val);

                SetProperty(ref dutyHigh, value);
                profileDutyHigh[(int)speedProfileMode] = dutyHigh;
                // The self-assignment re-runs the DutyOff2 setter so that Off2 is clamped again
                // against the new DutyHigh.
                DutyOff2 = DutyOff2; // Refresh Off2 as its limit depends on DutyHigh
            }
        }

        private double dutyOff1;
        public double DutyOff1
        {
            get => dutyOff1;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if (value > 100) value = 100;
                // Off1 is stored as the distance below DutyLow, so it can never exceed DutyLow.
                if (value > DutyLow) value = DutyLow; // Off1 < Low

                int dutyLow_hex = (int)Math.Round((DutyLow * 255 / 100), MidpointRounding.AwayFromZero);

                // The register holds the half-gap in 5 bits, 0 to 31. Example: DutyLow 20 and Off1
                // 8 give round(6 * 2.55) = 15, and the stored value reads back as (51 - 30) / 255
                // * 100, about 8.2 %.
                int hex_value = (int)Math.Round((DutyLow - value) / 2 * 255 / 100, MidpointRounding.AwayFromZero);
                if (hex_value > 31) hex_value = 31;
                if (hex_value < 0) hex_value = 0;

                // Constraint: LowDuty - 2*offset >= 0
                // dutyLow_hex - hex_value*2 >= 0
                while ((dutyLow_hex - hex_value * 2) < 0)
                {
                    hex_value--;
                }

                // The 5-bit offset is split across two registers: the low 3 bits go to 0x2B bits 5
                // to 7, and the high 2 bits go to 0x2C bits 0 to 1.
                tc.WriteI2CBit(0x2B, 0x05, 0x03, (byte)(hex_value & 0x07));
                tc.WriteI2CBit(0x2C, 0x00, 0x02, (byte)((hex_value >> 3) & 0x03));

                value = ((dutyLow_hex - hex_value * 2) / 255.0) * 100;
                SetProperty(ref dutyOff1, value);
                profileDutyOff1[(int)speedProfileMode] = dutyOff1;
            }
        }

        private double dutyOff2;
        public double DutyOff2
        {
            get => dutyOff2;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if (value > 100) value = 100;
                // Off2 is stored as the distance above DutyHigh, so it can never fall below
                // DutyHigh.
                if (value < DutyHigh) value = DutyHigh; // Off2 > High
                int dutyHigh_hex = (int)Math.Round(DutyHigh * 255 / 100, MidpointRounding.AwayFromZero);
                // The 5-bit half-gap is reduced until DutyHigh plus twice the gap fits in a byte.
                // Example: DutyHigh 90 gives 230, so the gap is capped at 12, which reads back as
                // 254, about 99.6 %.
                int hex_value = (int)Math.Round((value - DutyHigh) / 2 * 255 / 100, MidpointRounding.AwayFromZero);
                if (hex_value > 31) hex_value = 31;
                if (hex_value < 0) hex_value = 0;
                // Maximum constraint
                while ((dutyHigh_hex + hex_value * 2) > 255)
                {
                    hex_value--;
                }
                tc.WriteI2CBit(0x2C, 0x03, 0x05, (byte)hex_value);

                value = ((dutyHigh_hex + hex_value * 2) / 255.0) * 100;
                SetProperty(ref dutyOff2, value);
                profileDutyOff2[(int)speedProfileMode] = dutyOff2;
            }
        }

        private bool dutyMinStair;
        public bool DutyMinStair
        {
            get => dutyMinStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x00, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyMinStair, value);
            }
        }

        private bool dutyAStair;
        public bool DutyAStair
        {
            get => dutyAStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x01, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyAStair, value);
            }
        }

        private bool dutyBStair;
        public bool DutyBStair
        {
            get => dutyBStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x02, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyBStair, value);
            }
        }

        private bool dutyCStair;
        public bool DutyCStair
        {
            get => dutyCStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x03, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyCStair, value);
            }
        }

        private bool dutyDStair;
        public bool DutyDStair
        {
            get => dutyDStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x04, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyDStair, value);
            }
        }

        private bool dutyEStair;
        public bool DutyEStair
        {
            get => dutyEStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x05, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyEStair, value);
            }
        }

        private bool dutyFStair;
        public bool DutyFStair
        {
            get => dutyFStair;
            set
            {
                TuningContext tc = App.TuningContext;
                tc.WriteI2CBit(0x3F, 0x06, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref dutyFStair, value);
            }
        }

        private double dutyA;
        public double DutyA
        {
            get => dutyA;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                // Zero is allowed below DutyLow, and so is any value under 1, because the int cast
                // truncates it to 0.
                if ((value < DutyLow) && ((int)value != 0)) value = DutyLow;
                if (value > 100) value = 100;

                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x2F, 0x00, 0x08, val);
                value = val / 255.0 * 100;
                SetProperty(ref dutyA, value);
                profileDutyA[(int)speedProfileMode] = dutyA;
            }
        }

        private double dutyB;
        public double DutyB
        {
            get => dutyB;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if ((value < DutyLow) && ((int)value != 0)) value = DutyLow;
                if (value > 100) value = 100;

                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x30, 0x00, 0x08, val);
                value = val / 255.0 * 100;
                SetProperty(ref dutyB, value);
                profileDutyB[(int)speedProfileMode] = dutyB;
            }
        }

        private double dutyC;
        public double DutyC
        {
            get => dutyC;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if ((value < DutyLow) && ((int)value != 0)) value = DutyLow;
                if (value > 100) value = 100;

                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x31, 0x00, 0x08, val);
                
                value = val / 255.0 * 100;
                SetProperty(ref dutyC, value);
                profileDutyC[(int)speedProfileMode] = dutyC;

            }
        }


        private double dutyD;
        public double DutyD
        {
            get => dutyD;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if ((value < DutyLow) && ((int)value != 0)) value = DutyLow;
                if (value > 100) value = 100;

                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x32, 0x00, 0x08, val);
                value = val / 255.0 * 100;
                SetProperty(ref dutyD, value);
                profileDutyD[(int)speedProfileMode] = dutyD;
            }
        }

        private double dutyE;
        public double DutyE
        {
            get => dutyE;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if ((value < DutyLow) && ((int)value != 0)) value = DutyLow;
                if (value > 100) value = 100;

                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);
                tc.WriteI2CBit(0x33, 0x00, 0x08, val);
                value = val / 255.0 * 100;
                SetProperty(ref dutyE, value);
                profileDutyE[(int)speedProfileMode] = dutyE;
            }
        }

        private double dutyF;
        public double DutyF
        {
            get => dutyF;
            set
            {
                TuningContext tc = App.TuningContext;
                if (value < 0) value = 0;
                if ((value < DutyLow) && ((int)value != 0)) value = DutyLow;
                if (value > 100) value = 100;

                byte val = (byte)Math.Round(value * 255 / 100, MidpointRounding.AwayFromZero);

                // While the speed limit is on, register 0x34 holds the low byte of the limit, so
                // duty F is kept only locally.
                if (!speedLimitEnable) // Only write Speed F Duty if limit is disabled, since Speed F Duty is used by the speed limit feature
                    tc.WriteI2CBit(0x34, 0x00, 0x08, val);

                value = val / 255.0 * 100;
                SetProperty(ref dutyF, value);
                profileDutyF[(int)speedProfileMode] = dutyF;
            }
        }

        private bool dutyHighClampMode;
        public bool DutyHighClampMode
        {
            get => dutyHighClampMode;
            set
            {
                TuningContext tc = App.TuningContext;

                DBSpeedProfile speedProfile = App.TuningContext.DBAll.SpeedProfile;
                if (value) // Enabled
                {
                    // Both branches are clamped against DutyHigh by the DutyOff2 setter. Setting 0
                    // results in Off2 equal to DutyHigh.
                    speedProfile.DutyOff2 = 0;
                }
                else
                {
                    speedProfile.DutyOff2 = 95;
                }
                tc.WriteI2CBit(0x2C, 0x02, 0x01, (byte)(value ? 1 : 0));

                SetProperty(ref dutyHighClampMode, value);
                profileDutyHighClampMode[(int)speedProfileMode] = dutyHighClampMode;
            }
        }

        private bool dutyLowClampMode;
        public bool DutyLowClampMode
        {
            get => dutyLowClampMode;
            set
            {
                TuningContext tc = App.TuningContext;

                DBSpeedProfile speedProfile = App.TuningContext.DBAll.SpeedProfile;
                if (value) // Enabled
                {
                    // Enabled sets Off1 to DutyLow, which means a zero gap. Disabled requests 5 %,
                    // which is clamped to at most DutyLow.
                    speedProfile.DutyOff1 = speedProfile.DutyLow;
                }
                else
                {
                    speedProfile.DutyOff1 = 5;
                }

                tc.WriteI2CBit(0x2B, 0x04, 0x01, (byte)(value ? 1 : 0));

                SetProperty(ref dutyLowClampMode, value);
                profileDutyLowClampMode[(int)speedProfileMode] = dutyLowClampMode;
            }
        }

        private int pi_kp_integer;
        public int PI_KP_INTEGER
        {
            get => pi_kp_integer;
            set
            {
                // The register stores a mantissa i (0 to 31) and a shift j (0 to 7), so the
                // reachable values are i * 2^j, up to 31 * 128 = 3968. The search keeps the first
                // exact-or-closest pair. Example: 240 gives i = 15, j = 4, so the byte is 0x7C.
                if (value < 0) value = 0;
                if (value > 2000) value = 2000;

                /*
                    Find the closest value with configurable sections
                    I2C register options
                    Available Range: 0-31 | 2^(0-7) | 255
                    Available Values: 0, 1, 2, 3, 4, 5, ..., 31 | 1, 2, 4, 8, 16, 32, 64, 128 | 255
                */
                TuningContext tc = App.TuningContext;
                int ri = 0;
                int rj = 0;

                int minDifference = int.MaxValue;

                for (int i = 0; i < 32; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int val = (int)(i * Math.Pow(2, j));
                        int dif = Math.Abs(val - value);
                        if (dif < minDifference)
                        {
                            minDifference = dif;
                            ri = i;
                            rj = j;
                        }
                    }
                }

                byte val2 = (byte)((ri << 3) | (rj));

                tc.WriteI2C(0x3D, new byte[] { val2 });
                // The requested value is stored and shown, not the nearest value that can be
                // encoded, and it may differ from what the chip runs.
                SetProperty(ref pi_kp_integer, value);
                profilePI_KP_INTEGER[(int)speedProfileMode] = value;
            }
        }

        private int pi_ki_integer;
        public int PI_KI_INTEGER
        {
            get => pi_ki_integer;
            set
            {
                if (value < 0) value = 0;
                if (value > 2000) value = 2000;

                /*
                    Find the closest value with configurable sections
                    I2C register options
                    Available Range: 0-31 | 2^(0-7) | 255
                    Available Values: 0, 1, 2, 3, 4, 5, ..., 31 | 1, 2, 4, 8, 16, 32, 64, 128 | 255
                */
                TuningContext tc = App.TuningContext;

                int ri = 0;
                int rj = 0;

                int minDifference = int.MaxValue;
                for (int i = 0; i < 32; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int val = (int)(i * Math.Pow(2, j));
                        int dif = Math.Abs(val - value);
                        if (dif < minDifference)
                        {
                            minDifference = dif;
                            ri = i;
                            rj = j;
                        }
                    }
                }

                byte val2 = (byte)((ri << 3) | (rj));

                tc.WriteI2C(0x3E, new byte[] { val2 });
                SetProperty(ref pi_ki_integer, value);
                profilePI_KI_INTEGER[(int)speedProfileMode] = value;
            }
        }

        private int piRate;
        public int PI_RATE
        {
            get => piRate;
            set
            {
                TuningContext tc = App.TuningContext;

                if (value < 0) value = 0;
                if (value > 0x03) value = 0x03;
                tc.WriteI2CBit(0x2A, 0x06, 0x02, (byte)value);
                SetProperty(ref piRate, value);
            }
        }


        private int pibw;
        public int PIBW
        {
            get => pibw;
            set
            {
                TuningContext tc = App.TuningContext;

                if (value < 0) value = 0;
                if (value > 0x03) value = 0x03;
                tc.WriteI2CBit(0x2A, 0x02, 0x02, (byte)value);
                SetProperty(ref pibw, value);
            }
        }

        private bool enableSoftOff;
        public bool EnableSoftOff
        {
            get => enableSoftOff;
            set
            {
                TuningContext tc = App.TuningContext;

                tc.WriteI2CBit(0x35, 0x06, 0x01, (byte)(value ? 1 : 0));
                SetProperty(ref enableSoftOff, value);
            }
        }

        private bool enableClockMode;
        public bool EnableClockMode
        {
            get => enableClockMode;
            set
            {
                TuningContext tc = App.TuningContext;

                tc.WriteI2CBit(0x27, 0x04, 0x01, (byte)(value ? 1 : 0));

                SetProperty(ref enableClockMode, value);
            }
        }

        private ClockModeStartFreq clockModeStartFreq;
        public ClockModeStartFreq ClockModeStartFreq
        {
            get => clockModeStartFreq;
            set
            {
                TuningContext tc = App.TuningContext;

                tc.WriteI2CBit(0x27, 0x05, 0x03, (byte)value);

                SetProperty(ref clockModeStartFreq, value);
            }
        }

        private bool speedLimitEnable;
        public bool SpeedLimitEnable
        {
            get => speedLimitEnable;
            set
            {
                TuningContext tc = App.TuningContext;
                // Any toggle, on or off, clears DutyF and SpeedF. The limit is off while they are
                // cleared, so the zeros are written to 0x34 and 0x3C: when enabling, before the
                // limit takes those registers over, and when disabling, over the limit's bytes.
                speedLimitEnable = false;
                DutyF = 0;
                SpeedF = 0;
                tc.WriteI2CBit(0x40, 0x07, 0x01, (byte)(value ? 1 : 0));
                speedLimitEnable = value;
                OnPropertyChanged(nameof(SpeedLimitEnable));
            }
        }

        private int speedLimit;
        public int SpeedLimit
        {
            get => speedLimit;
            set
            {
                TuningContext tc = App.TuningContext;

                // The limit is sent in tenths as a 14-bit value, clamped to 0 to 16383. Example:
                // 1000 gives 10000 = 0x2710, so the low byte 0x10 goes to 0x34 and the upper bits
                // 0x27 go to 0x3C. Large inputs can overflow the int multiply before the clamp.
                int targetSpeed = (value * 10);
                if (targetSpeed > 16383)
                {
                    targetSpeed = 16383;
                }
                if (targetSpeed < 0)
                {
                    targetSpeed = 0;
                }

                // In order to prevent repeated writes to 0x34_Bit0:5 from accidentally modifying 0x34_Bit6:7, it is necessary to write the first (whole) byte directly.
                tc.WriteI2C(0x34, new byte[] { (byte)(targetSpeed & 0xFF) });

                // Now write to 0x3C bits 0:5 (upper 6 bits of target speed)
                tc.WriteI2CBit(0x3C, 0x00, 6, (byte)(targetSpeed >> 8));

                // The stored value is the limit after clamping. Example: 2000 becomes 1638.
                SetProperty(ref speedLimit, targetSpeed / 10);

            }
        }

        public bool LoadJson(JsonObject obj)
        {
            if (obj == null) return false;

            try
            {
                object value;
                // CurveMode is applied first because it switches profiles and resets KP and KI.
                // SpeedProfileMode then selects the profile that the following values fill.
                CurveMode = (Enum.TryParse(typeof(CurveMode), obj[nameof(CurveMode)]?.GetValue<string>() ?? "", out value) ? (CurveMode)value : CurveMode);
                SpeedProfileMode = (Enum.TryParse(typeof(SpeedProfileMode), obj[nameof(SpeedProfileMode)]?.GetValue<string>() ?? "", out value) ? (SpeedProfileMode)value : SpeedProfileMode);
                // The speed limit is set before DutyF and SpeedF, so that those are not written
                // into registers the limit uses. Toggling it also zeroes F before the file's F
                // values are applied.
                SpeedLimitEnable = obj[nameof(SpeedLimitEnable)]?.GetValue<bool>() ?? SpeedLimitEnable;
                SpeedLimit = obj[nameof(SpeedLimit)]?.GetValue<int>() ?? SpeedLimit;
                EnableClockMode = obj[nameof(EnableClockMode)]?.GetValue<bool>() ?? EnableClockMode;
                ClockModeStartFreq = (Enum.TryParse(typeof(ClockModeStartFreq), obj[nameof(ClockModeStartFreq)]?.GetValue<string>() ?? "", out value) ? (ClockModeStartFreq)value : ClockModeStartFreq);
                // Soft off and the divider are always reset, and any values for them in the file
                // are ignored.
                EnableSoftOff = false;
                ClockModeDivMul = FgDividerItem.DIV1_1X;
                // DutyLow and DutyHigh come first, so each duty point is clamped against the
                // file's DutyLow.
                if (obj.ContainsKey(nameof(DutyLow))) DutyLow = obj[nameof(DutyLow)]?.GetValue<double>() ?? DutyLow;
                if (obj.ContainsKey(nameof(DutyHigh))) DutyHigh = obj[nameof(DutyHigh)]?.GetValue<double>() ?? DutyHigh;
                if (obj.ContainsKey(nameof(DutyA))) DutyA = obj[nameof(DutyA)]?.GetValue<double>() ?? DutyA;
                if (obj.ContainsKey(nameof(DutyB))) DutyB = obj[nameof(DutyB)]?.GetValue<double>() ?? DutyB;
                if (obj.ContainsKey(nameof(DutyC))) DutyC = obj[nameof(DutyC)]?.GetValue<double>() ?? DutyC;
                if (obj.ContainsKey(nameof(DutyD))) DutyD = obj[nameof(DutyD)]?.GetValue<double>() ?? DutyD;
                if (obj.ContainsKey(nameof(DutyE))) DutyE = obj[nameof(DutyE)]?.GetValue<double>() ?? DutyE;
                if (obj.ContainsKey(nameof(DutyF))) DutyF = obj[nameof(DutyF)]?.GetValue<double>() ?? DutyF;
                if (obj.ContainsKey(nameof(SpeedA))) SpeedA = obj[nameof(SpeedA)]?.GetValue<double>() ?? SpeedA;
                if (obj.ContainsKey(nameof(SpeedB))) SpeedB = obj[nameof(SpeedB)]?.GetValue<double>() ?? SpeedB;
                if (obj.ContainsKey(nameof(SpeedC))) SpeedC = obj[nameof(SpeedC)]?.GetValue<double>() ?? SpeedC;
                if (obj.ContainsKey(nameof(SpeedD))) SpeedD = obj[nameof(SpeedD)]?.GetValue<double>() ?? SpeedD;
                if (obj.ContainsKey(nameof(SpeedE))) SpeedE = obj[nameof(SpeedE)]?.GetValue<double>() ?? SpeedE;
                if (obj.ContainsKey(nameof(SpeedF))) SpeedF = obj[nameof(SpeedF)]?.GetValue<double>() ?? SpeedF;
                if (obj.ContainsKey(nameof(SpeedLow))) SpeedLow = obj[nameof(SpeedLow)]?.GetValue<double>() ?? SpeedLow;
                if (obj.ContainsKey(nameof(SpeedHigh))) SpeedHigh = obj[nameof(SpeedHigh)]?.GetValue<double>() ?? SpeedHigh;
                // The clamp modes overwrite DutyOff1 and DutyOff2, so both offsets are loaded
                // after them. The offsets are then clamped against the DutyLow and DutyHigh
                // already loaded.
                if (obj.ContainsKey(nameof(DutyLowClampMode))) DutyLowClampMode = obj[nameof(DutyLowClampMode)]?.GetValue<bool>() ?? DutyLowClampMode;
                if (obj.ContainsKey(nameof(DutyHighClampMode))) DutyHighClampMode = obj[nameof(DutyHighClampMode)]?.GetValue<bool>() ?? DutyHighClampMode;
                if (obj.ContainsKey(nameof(DutyOff1))) DutyOff1 = obj[nameof(DutyOff1)]?.GetValue<double>() ?? DutyOff1;
                if (obj.ContainsKey(nameof(DutyOff2))) DutyOff2 = obj[nameof(DutyOff2)]?.GetValue<double>() ?? DutyOff2;
                if (obj.ContainsKey(nameof(PI_KP_INTEGER))) PI_KP_INTEGER = obj[nameof(PI_KP_INTEGER)]?.GetValue<int>() ?? PI_KP_INTEGER;
                if (obj.ContainsKey(nameof(PI_KI_INTEGER))) PI_KI_INTEGER = obj[nameof(PI_KI_INTEGER)]?.GetValue<int>() ?? PI_KI_INTEGER;
                if (obj.ContainsKey(nameof(PI_RATE))) PI_RATE = obj[nameof(PI_RATE)]?.GetValue<int>() ?? PI_RATE;
                if (obj.ContainsKey(nameof(PIBW))) PIBW = obj[nameof(PIBW)]?.GetValue<int>() ?? PIBW;
                if (obj.ContainsKey(nameof(DutyMinStair))) DutyMinStair = obj[nameof(DutyMinStair)]?.GetValue<bool>() ?? DutyMinStair;
                if (obj.ContainsKey(nameof(DutyAStair))) DutyAStair = obj[nameof(DutyAStair)]?.GetValue<bool>() ?? DutyAStair;
                if (obj.ContainsKey(nameof(DutyBStair))) DutyBStair = obj[nameof(DutyBStair)]?.GetValue<bool>() ?? DutyBStair;
                if (obj.ContainsKey(nameof(DutyCStair))) DutyCStair = obj[nameof(DutyCStair)]?.GetValue<bool>() ?? DutyCStair;
                if (obj.ContainsKey(nameof(DutyDStair))) DutyDStair = obj[nameof(DutyDStair)]?.GetValue<bool>() ?? DutyDStair;
                if (obj.ContainsKey(nameof(DutyEStair))) DutyEStair = obj[nameof(DutyEStair)]?.GetValue<bool>() ?? DutyEStair;
                if (obj.ContainsKey(nameof(DutyFStair))) DutyFStair = obj[nameof(DutyFStair)]?.GetValue<bool>() ?? DutyFStair;
            }
            catch
            {
                // Any type mismatch, such as a string where a number is expected, stops the load
                // partway. Settings and registers applied before that point are kept.
                return false;
            }
            return true;
        }

        public void ResetDB()
        {
            // The profile is switched to NoSpeedLoop first, so the zeros below are stored in that
            // profile's slots. The other profiles keep their stored values and their touched
            // flags.
            SpeedProfileMode = SpeedProfileMode.NoSpeedLoop;
            CurveMode = CurveMode.NoCurve;
            EnableSoftOff = false;
            EnableClockMode = false;
            ClockModeStartFreq = ClockModeStartFreq.StartFreq_10;
            ClockModeDivMul = FgDividerItem.DIV1_1X;
            PI_KP_INTEGER = 0;
            PI_KI_INTEGER = 0;
            PI_RATE = 0;
            PIBW = 0;
            // The limit is turned off before the zeros are applied, so that zeroing SpeedF and
            // DutyF also writes registers 0x3C and 0x34.
            SpeedLimitEnable = false;
            SpeedLimit = 0;
            SpeedLow = 0;
            SpeedHigh = 0;
            SpeedA = 0;
            SpeedB = 0;
            SpeedC = 0;
            SpeedD = 0;
            SpeedE = 0;
            SpeedF = 0;
            DutyLow = 0;
            DutyHigh = 0;
            DutyA = 0;
            DutyB = 0;
            DutyC = 0;
            DutyD = 0;
            DutyE = 0;
            DutyF = 0;
            DutyOff1 = 0;
            DutyOff2 = 0;
            DutyHighClampMode = false;
            DutyLowClampMode = false;
            DutyMinStair = false;
            DutyAStair = false;
            DutyBStair = false;
            DutyCStair = false;
            DutyDStair = false;
            DutyEStair = false;
            DutyFStair = false;
        }

        public void TriggerAllPropertiesChanged()
        {
            // An empty property name tells WPF bindings that every property on this object
            // changed.
            OnPropertyChanged(string.Empty);  // Works like XAML binding refresh
        }
    }
}
