/*
 * Backs a WPF settings page for a motor driver. It exposes value-to-caption dictionaries for the
 * page's drop-down lists, polls a block of device registers over I2C to show live speed, voltage,
 * current, power, temperature and fault flags, and runs a repeated start/stop stress test. Most
 * caption lists are rebuilt on every read from App.TuningContext.DBAll.
 * BasicSettings_PropertyChanged raises change notifications for the lists whose captions depend on
 * LockDetectionCurrentLimit, MaxSpeed, SpeedViewType or PolePairs. Two one-shot
 * System.Timers.Timer instances do the background work: timerRefresh calls ReadStateRegister and
 * rearms itself while AutoRefresh is true, and timerSpeedTest steps the stress-test state machine,
 * which turns AutoRefresh on so the fault flags it checks stay current. Each successful register
 * read also shifts 100-sample history arrays used for plotting and recomputes their display
 * ranges.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;

namespace MotorTuning
{
    /// <summary>
    /// View model whose public state is split in three. Caption dictionaries mostly read the shared
    /// settings in App.TuningContext.DBAll. Live readings and fault flags are filled by
    /// ReadStateRegister. Stress-test counters and state are advanced by OnSpeedTestRefreshEvent.
    /// Both timer handlers run on thread-pool threads, so property change notifications from
    /// readings and the stress test are raised off the UI thread.
    /// </summary>
    class BasicSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// One-shot refresh timer created in the constructor with AutoReset off and a 100 ms
        /// interval. OnRefreshEvent starts it again only after a read has finished and only while
        /// AutoRefresh is true, so timer-driven reads never overlap. Setting AutoRefresh to false
        /// is enough to end the polling loop.
        /// </summary>
        System.Timers.Timer timerRefresh;

        /// <summary>
        /// Fixed caption table for FgDividerSelected. Keys are the combined divider/multiplier
        /// items, and each caption shows the ratio as text, for example "2/3" for DIV3_2X. One
        /// instance is created per view model and returned on every read of FgDividerWithCaptions,
        /// unlike most lists below, which are rebuilt on each get.
        /// </summary>
        private Dictionary<FgDividerItem, string> _FgDividerWithCaptions = new Dictionary<FgDividerItem, string>()
        {
            { FgDividerItem.DIV1_1X, "1" },
            { FgDividerItem.DIV1_2X, "2" },
            { FgDividerItem.DIV1_3X, "3" },
            { FgDividerItem.DIV1_4X, "4" },
            { FgDividerItem.DIV3_1X, "1/3" },
            { FgDividerItem.DIV3_2X, "2/3" },
            { FgDividerItem.DIV3_4X, "4/3" },
            { FgDividerItem.DIV4_1X, "1/4" },
            { FgDividerItem.DIV4_2X, "2/4" },
            { FgDividerItem.DIV4_3X, "3/4" },
            { FgDividerItem.DIV5_1X, "1/5" },
            { FgDividerItem.DIV5_2X, "2/5" },
            { FgDividerItem.DIV5_3X, "3/5" },
            { FgDividerItem.DIV5_4X, "4/5" }
        };

        /// <summary>
        /// The setter is empty, so a two-way binding that writes back a dictionary leaves the table
        /// unchanged.
        /// </summary>
        public Dictionary<FgDividerItem, string> FgDividerWithCaptions { get { return _FgDividerWithCaptions; } set { } }

        /// <summary>
        /// Packs DisplayFault.FgDivider and FgMultiplier into one FgDividerItem as divider * 4 +
        /// multiplier. The round trip only holds while the multiplier stays within 0 to 3. For
        /// example, an item whose integer value is 9 makes the setter write divider 9 / 4 = 2 and
        /// multiplier 9 % 4 = 1, and the getter then rebuilds 2 * 4 + 1 = 9.
        /// </summary>
        public FgDividerItem FgDividerSelected
        {
            get { return (FgDividerItem)((int)App.TuningContext.DBAll.DisplayFault.FgDivider * 4 + (int)App.TuningContext.DBAll.DisplayFault.FgMultiplier); }
            set
            {
                // Divider and multiplier are written as two separate assignments. If DisplayFault
                // raises PropertyChanged for each, DisplayFault_PropertyChanged forwards both as
                // FgDividerSelected. One set can therefore notify up to three times, and only the
                // last notification sees both parts updated.
                App.TuningContext.DBAll.DisplayFault.FgDivider = (FgDivider)((int)value / 4);
                App.TuningContext.DBAll.DisplayFault.FgMultiplier = (FgMultiplier)((int)value % 4);
                OnPropertyChanged(nameof(FgDividerSelected));
            }
        }

        /// <summary>
        /// Shared two-entry caption table for KeLockLevelWithCaptions. Like the FG table, it is
        /// created once and returned by reference rather than rebuilt.
        /// </summary>
        private Dictionary<KeLockLevel, string> _KeLockLevelWithCaptions = new Dictionary<KeLockLevel, string>()
        {
            { KeLockLevel.KE0_5__2, "0.5 ~ 2KE" },
            { KeLockLevel.KE0_75__1_5, "0.75 ~ 1.5KE" },
        };

        /// <summary>
        /// Keys are the duty fraction as a decimal and captions the same value as a percentage, for
        /// example 0.125 shows as 12.5%. Decimal equality compares value, not scale, so a stored
        /// 0.250 still selects the 0.25 entry.
        /// </summary>
        public Dictionary<decimal, string> StartInitDutyWithCaptions { get { return new Dictionary<decimal, string>() { { 0.03125M, "3.125%" }, { 0.065M, "6.5%" }, { 0.125M, "12.5%" }, { 0.25M, "25%" }, { 0.375M, "37.5%" }, { 0.5M, "50%" }, { 0.75M, "75%" }, { 1M, "100%" } }; } }
        /// <summary>
        /// Keys are acceleration rates as decimals, halving from 1.0 down to 0.125, and captions
        /// add the VCC/s unit. A stored value must equal one of these four keys for the list to
        /// show a selection.
        /// </summary>
        public Dictionary<decimal, string> CloseLoopAccelerateWithCaptions { get { return new Dictionary<decimal, string>() { { 1.0M, "1 VCC/s" }, { 0.5M, "0.5 VCC/s" }, { 0.25M, "0.25 VCC/s" }, { 0.125M, "0.125 VCC/s" } }; } }
        /// <summary>
        /// Keys are the raw MaxSpeed settings, and the caption depends on SpeedViewType. In
        /// electrical view the caption is the key itself. In mechanical view each caption is key *
        /// 60 / PolePairs, precomputed as a constant over PolePairs, for example 3840 = 64 * 60.
        /// BasicSettings_PropertyChanged re-announces this list when SpeedViewType or PolePairs
        /// changes.
        /// </summary>
        public Dictionary<int, string> MaxSpeedWithCaptions
        {
            get
            {
                var BasicSettings = App.TuningContext.DBAll.BasicSettings;
                if (BasicSettings.SpeedViewType == SpeedViewType.Electrical)
                {
                    return new Dictionary<int, string>()
                    {
                        { 64, "64" }, { 128, "128" }, { 192, "192" }, { 256, "256" }, { 384, "384" }, { 512, "512" }, { 1024, "1024" }, { 1536, "1536" }
                    };
                }
                else
                {
                    // Integer division, so captions are truncated and PolePairs must be nonzero
                    // here. With 4 pole pairs, key 64 shows 3840 / 4 = 960 and key 1536 shows
                    // 92160 / 4 = 23040. With 7 pole pairs, key 64 shows 548 because the fraction
                    // is dropped.
                    return new Dictionary<int, string>()
                    {
                        { 64, (3840 / BasicSettings.PolePairs).ToString() }, { 128, (7680 / BasicSettings.PolePairs).ToString() }, { 192, (11520 / BasicSettings.PolePairs).ToString() },
                        { 256, (15360 / BasicSettings.PolePairs).ToString() }, { 384, (23040 / BasicSettings.PolePairs).ToString() }, { 512, (30720 / BasicSettings.PolePairs).ToString() },
                        { 1024, (61440 / BasicSettings.PolePairs).ToString() }, { 1536, (92160 / BasicSettings.PolePairs).ToString() }
                    };
                }
            }
        }
        /// <summary>
        /// Keys 1 to 8 select multiples of 5.625 degrees, so key k stands for k * 5.625, and key 8
        /// shows 45.0°. Each angle is formatted with "N1" under the current culture. The caption
        /// therefore shows one decimal digit with the culture's separator, not the full value.
        /// </summary>
        public Dictionary<int, string> SoftSwitchingWithCaptions { get { return new Dictionary<int, string>() { { 1, 5.625.ToString("N1") + "°" }, { 2, 11.25.ToString("N1") + "°" }, { 3, 16.875.ToString("N1") + "°" }, { 4, 22.5.ToString("N1") + "°" }, { 5, 28.125.ToString("N1") + "°" }, { 6, 33.75.ToString("N1") + "°" }, { 7, 39.375.ToString("N1") + "°" }, { 8, 45.0.ToString("N1") + "°" } }; } }
        /// <summary>
        /// Keys are the switching frequency in hertz, and captions show the same value in kHz.
        /// </summary>
        public Dictionary<int, string> SwitchingFrequencyWithCaptions { get { return new Dictionary<int, string>() { { 25000, "25 kHz" }, { 50000, "50 kHz" } }; } }

        /// <summary>
        /// Returns the shared table built at field initialisation. The empty setter ignores any
        /// value written back by a binding.
        /// </summary>
        public Dictionary<KeLockLevel, string> KeLockLevelWithCaptions { get { return _KeLockLevelWithCaptions; } set { } }
        /// <summary>
        /// Captions come from App.Current.Resources and are looked up on every get, so a re-read
        /// after the resource dictionary changes picks up the new text. Each resource must be a
        /// string, or the cast throws InvalidCastException.
        /// </summary>
        public Dictionary<ControlMode, string> ControlModeWithCaptions { get { return new Dictionary<ControlMode, string>() { { ControlMode.AdjustableSoftSwitch, (string)App.Current.Resources["langAdjustable Soft Switch"] }, { ControlMode.QuasiSine, (string)App.Current.Resources["langQuasi Sine"] }, { ControlMode.Sine,(string)App.Current.Resources["langSine"] } }; } }
        /// <summary>
        /// The four enum members are shown as X1 to X4, in the order Large, Middle, Small,
        /// VerySmall. The captions are fixed text rather than resource lookups, so they are not
        /// translated.
        /// </summary>
        public Dictionary<VoFilter, string> VoFilterWithCaptions { get { return new Dictionary<VoFilter, string>() { { VoFilter.Motor_L_Large, "X1" }, { VoFilter.Motor_L_Middle, "X2" }, { VoFilter.Motor_L_Small, "X3" }, { VoFilter.Motor_L_VerySmall, "X4" } }; } }
        public Dictionary<VoFilter2, string> VoFilter2WithCaptions { get { return new Dictionary<VoFilter2, string>() { { VoFilter2.X1, "X1" }, { VoFilter2.X2, "X2" }, { VoFilter2.X3, "X3" }, { VoFilter2.X4, "X4" }, { VoFilter2.X5, "X5" }, { VoFilter2.X6, "X6" }, { VoFilter2.X7, "X7" }, { VoFilter2.X8, "X8" } }; } }

        /// <summary>
        /// Two hall position choices, 0° and 30°, keyed by the HallPos enum.
        /// HallPositionWithCaptions further down is a separate int-keyed list with 0 and 180
        /// degrees.
        /// </summary>
        public Dictionary<HallPos, string> HallPosWithCaptions { get { return new Dictionary<HallPos, string>() { { HallPos.Pos0, "0°" }, { HallPos.Pos30, "30°" } }; } }
        public Dictionary<AdvanceAngle, string> AdvanceAngleWithCaptions { get { return new Dictionary<AdvanceAngle, string>() { { AdvanceAngle.Degree30, "30°" }, { AdvanceAngle.Degree60, "60°" }, { AdvanceAngle.Degree90, "90°" }, { AdvanceAngle.Degree120, "120°" } }; } }
        public Dictionary<DetectionFrequency, string> DetectionFrequencyWithCaptions { get { return new Dictionary<DetectionFrequency, string>() { { DetectionFrequency.Freq15, "15" }, { DetectionFrequency.Freq30, "30" }, { DetectionFrequency.Freq60, "60" }, { DetectionFrequency.Freq120, "120" } }; } }
        /// <summary>
        /// Sixteen detection currents in 0.2 A steps from 0.2 A to 3.2 A. Unlike the current lists
        /// further down, these captions do not change with LockDetectionCurrentLimit.
        /// </summary>
        public Dictionary<DetectionCurrent, string> DetectionCurrentWithCaptions { get { return new Dictionary<DetectionCurrent, string>() {
            { DetectionCurrent.Current02A, "0.2A" }, { DetectionCurrent.Current04A, "0.4A" }, { DetectionCurrent.Current06A, "0.6A" }, { DetectionCurrent.Current08A, "0.8A" },
            { DetectionCurrent.Current10A, "1.0A" }, { DetectionCurrent.Current12A, "1.2A" }, { DetectionCurrent.Current14A, "1.4A" }, { DetectionCurrent.Current16A, "1.6A" },
            { DetectionCurrent.Current18A, "1.8A" }, { DetectionCurrent.Current20A, "2.0A" }, { DetectionCurrent.Current22A, "2.2A" }, { DetectionCurrent.Current24A, "2.4A" },
            { DetectionCurrent.Current26A, "2.6A" }, { DetectionCurrent.Current28A, "2.8A" }, { DetectionCurrent.Current30A, "3.0A" }, { DetectionCurrent.Current32A, "3.2A" } }; } }
        /// <summary>
        /// Entries run from the highest threshold to the lowest. The user sees only the caption
        /// strings, so SpeedThreshold60Hz appears as "6Hz" and SpeedThreshold03Hz as "0.3Hz".
        /// </summary>
        public Dictionary<SpeedThreshold, string> SpeedDetectionThresholdWithCaptions { get { return new Dictionary<SpeedThreshold, string>() { { SpeedThreshold.SpeedThreshold60Hz, "6Hz" }, { SpeedThreshold.SpeedThreshold40Hz, "4Hz" }, { SpeedThreshold.SpeedThreshold20Hz, "2Hz" }, { SpeedThreshold.SpeedThreshold16Hz, "1.6Hz" }, { SpeedThreshold.SpeedThreshold12Hz, "1.2Hz" }, { SpeedThreshold.SpeedThreshold09Hz, "0.9Hz" }, { SpeedThreshold.SpeedThreshold06Hz, "0.6Hz" }, { SpeedThreshold.SpeedThreshold03Hz, "0.3Hz" } }; } }

        /// <summary>
        /// Eight thresholds given as fractions of VCC, listed from 0.8 VCC down to 0.05 VCC.
        /// </summary>
        public Dictionary<ReverseDriveThreshold, string> ReverseDriveThresholdWithCaptions { get { return new Dictionary<ReverseDriveThreshold, string>() { { ReverseDriveThreshold.ReverseDriveThreshold080VCC, "0.8VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold060VCC, "0.6VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold050VCC, "0.5VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold040VCC, "0.4VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold030VCC, "0.3VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold020VCC, "0.2VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold010VCC, "0.1VCC" }, { ReverseDriveThreshold.ReverseDriveThreshold005VCC, "0.05VCC" } }; } }
        /// <summary>
        /// The I²C Control caption uses the same resource key as the true entry of
        /// DirectionControlModeCaptions, so both lists show the same text for I²C control.
        /// </summary>
        public Dictionary<BrakeControlMode, string> BrakeControlModeWithCaptions { get { return new Dictionary<BrakeControlMode, string>() { { BrakeControlMode.BrakePin, (string)App.Current.Resources["langBRAKE pin"] }, { BrakeControlMode.I2CControl, (string)App.Current.Resources["langI²C Control"] } }; } }
        /// <summary>
        /// Sixteen brake times from 10 ms to 10 s. The list includes 7.5s and 10s but has no 1.5s
        /// entry, unlike AlignTimeWithCaptions.
        /// </summary>
        public Dictionary<BrakeTime, string> BrakeTimeWithCaptions { get { return new Dictionary<BrakeTime, string>() { { BrakeTime.BrakeTime10ms, "10ms" }, { BrakeTime.BrakeTime50ms, "50ms" }, { BrakeTime.BrakeTime100ms, "100ms" }, { BrakeTime.BrakeTime150ms, "150ms" }, { BrakeTime.BrakeTime200ms, "200ms" }, { BrakeTime.BrakeTime300ms, "300ms" }, { BrakeTime.BrakeTime400ms, "400ms" }, { BrakeTime.BrakeTime500ms, "500ms" }, { BrakeTime.BrakeTime750ms, "750ms" }, { BrakeTime.BrakeTime1s, "1s" }, { BrakeTime.BrakeTime2s, "2s" }, { BrakeTime.BrakeTime3s, "3s" }, { BrakeTime.BrakeTime4s, "4s" }, { BrakeTime.BrakeTime5s, "5s" }, { BrakeTime.BrakeTime7500ms, "7.5s" }, { BrakeTime.BrakeTime10s, "10s" } }; } }
        /// <summary>
        /// Align modes are labelled with fixed, untranslated text numbered 0 to 2, in the order
        /// Align, OrthogonalAlign, DynamicAlign.
        /// </summary>
        public Dictionary<AlignMode, string> AlignModeWithCaptions { get { return new Dictionary<AlignMode, string>() { { AlignMode.Align, "Align Mode0" }, { AlignMode.OrthogonalAlign, "Align Mode1" }, { AlignMode.DynamicAlign, "Align Mode2" } }; } }
        /// <summary>
        /// Sixteen align times from 10 ms to 7.5 s. Compared with BrakeTimeWithCaptions, this list
        /// has 1.5s and stops at 7.5s.
        /// </summary>
        public Dictionary<AlignTime, string> AlignTimeWithCaptions { get { return new Dictionary<AlignTime, string>() { { AlignTime.AlignTime10ms, "10ms" }, { AlignTime.AlignTime50ms, "50ms" }, { AlignTime.AlignTime100ms, "100ms" }, { AlignTime.AlignTime150ms, "150ms" }, { AlignTime.AlignTime200ms, "200ms" }, { AlignTime.AlignTime300ms, "300ms" }, { AlignTime.AlignTime400ms, "400ms" }, { AlignTime.AlignTime500ms, "500ms" }, { AlignTime.AlignTime750ms, "750ms" }, { AlignTime.AlignTime1s, "1s" }, { AlignTime.AlignTime1500ms, "1.5s" }, { AlignTime.AlignTime2s, "2s" }, { AlignTime.AlignTime3s, "3s" }, { AlignTime.AlignTime4s, "4s" }, { AlignTime.AlignTime5s, "5s" }, { AlignTime.AlignTime7500ms, "7.5s" } }; } }
        /// <summary>
        /// Same times as AlignTimeWithCaptions, with an extra None entry first, so it has seventeen
        /// choices.
        /// </summary>
        public Dictionary<DynTime, string> DynTimeWithCaptions { get { return new Dictionary<DynTime, string>() { { DynTime.None, "None" }, { DynTime.AlignTime10ms, "10ms" }, { DynTime.AlignTime50ms, "50ms" }, { DynTime.AlignTime100ms, "100ms" }, { DynTime.AlignTime150ms, "150ms" }, { DynTime.AlignTime200ms, "200ms" }, { DynTime.AlignTime300ms, "300ms" }, { DynTime.AlignTime400ms, "400ms" }, { DynTime.AlignTime500ms, "500ms" }, { DynTime.AlignTime750ms, "750ms" }, { DynTime.AlignTime1s, "1s" }, { DynTime.AlignTime1500ms, "1.5s" }, { DynTime.AlignTime2s, "2s" }, { DynTime.AlignTime3s, "3s" }, { DynTime.AlignTime4s, "4s" }, { DynTime.AlignTime5s, "5s" }, { DynTime.AlignTime7500ms, "7.5s" } }; } }
        /// <summary>
        /// Caption text depends on LockDetectionCurrentLimit. Each range scales the 3 A column: by
        /// 1.6 for 4.8 A, 0.5 for 1.5 A and 0.25 for 0.75 A. For example, AlignCurrent0_4A shows
        /// 0.4A, 0.64A, 0.2A or 0.1A. The enum keys stay the same across ranges, so the stored
        /// setting is unchanged when the range changes; only its caption changes.
        /// BasicSettings_PropertyChanged re-announces the list after a range change.
        /// </summary>
        public Dictionary<AlignCurrent, string> AlignCurrentWithCaptions { get
            {
                switch (App.TuningContext.DBAll.BasicSettings.LockDetectionCurrentLimit)
                {
                    case LockDetectionCurrentLimit.LOCK_LIMIT_3A: return new Dictionary<AlignCurrent, string>()
                        {
                            { AlignCurrent.AlignCurrent0_1A, "0.1A" },
                            { AlignCurrent.AlignCurrent0_2A, "0.2A" },
                            { AlignCurrent.AlignCurrent0_4A, "0.4A" },
                            { AlignCurrent.AlignCurrent0_6A, "0.6A" },
                            { AlignCurrent.AlignCurrent0_8A, "0.8A" },
                            { AlignCurrent.AlignCurrent1_2A, "1.2A" },
                            { AlignCurrent.AlignCurrent1_6A, "1.6A" },
                            { AlignCurrent.AlignCurrent2_0A, "2.0A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A: return new Dictionary<AlignCurrent, string>()
                        {             
                            { AlignCurrent.AlignCurrent0_1A, "0.16A" },
                            { AlignCurrent.AlignCurrent0_2A, "0.32A" },
                            { AlignCurrent.AlignCurrent0_4A, "0.64A" },
                            { AlignCurrent.AlignCurrent0_6A, "0.96A" },
                            { AlignCurrent.AlignCurrent0_8A, "1.28A" },
                            { AlignCurrent.AlignCurrent1_2A, "1.92A" },
                            { AlignCurrent.AlignCurrent1_6A, "2.56A" },
                            { AlignCurrent.AlignCurrent2_0A, "3.2A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A: return new Dictionary<AlignCurrent, string>()
                        {
                            { AlignCurrent.AlignCurrent0_1A, "0.05A" },
                            { AlignCurrent.AlignCurrent0_2A, "0.1A" },
                            { AlignCurrent.AlignCurrent0_4A, "0.2A" },
                            { AlignCurrent.AlignCurrent0_6A, "0.3A" },
                            { AlignCurrent.AlignCurrent0_8A, "0.4A" },
                            { AlignCurrent.AlignCurrent1_2A, "0.6A" },
                            { AlignCurrent.AlignCurrent1_6A, "0.8A" },
                            { AlignCurrent.AlignCurrent2_0A, "1.0A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A: return new Dictionary<AlignCurrent, string>()
                        {
                            { AlignCurrent.AlignCurrent0_1A, "0.025A" },
                            { AlignCurrent.AlignCurrent0_2A, "0.05A" },
                            { AlignCurrent.AlignCurrent0_4A, "0.1A" },
                            { AlignCurrent.AlignCurrent0_6A, "0.15A" },
                            { AlignCurrent.AlignCurrent0_8A, "0.2A" },
                            { AlignCurrent.AlignCurrent1_2A, "0.3A" },
                            { AlignCurrent.AlignCurrent1_6A, "0.4A" },
                            { AlignCurrent.AlignCurrent2_0A, "0.5A" }
                        };                       
                    // Any other LockDetectionCurrentLimit value gives an empty list, so a bound
                    // control shows no choices rather than failing.
                    default: return new Dictionary<AlignCurrent, string>();
                }       
            }
        }
        /// <summary>
        /// Caption is key * 0.125 Hz. Keys 0 to 16 step by 1, and above 16 only even keys are
        /// offered, up to 60. For example, key 20 shows 2.5Hz and key 60 shows 7.5Hz. Key 0 is
        /// shown as a bare "0" without a unit.
        /// </summary>
        public Dictionary<int, string> AlignFrequencyWithCaptions { get { return new Dictionary<int, string>() { { 0, "0" }, { 1, "0.125Hz" }, { 2, "0.25Hz" }, { 3, "0.375Hz" }, { 4, "0.5Hz" }, { 5, "0.625Hz" }, { 6, "0.75Hz" }, { 7, "0.875Hz" }, { 8, "1.0Hz" }, { 9, "1.125Hz" }, { 10, "1.25Hz" }, { 11, "1.375Hz" }, { 12, "1.5Hz" }, { 13, "1.625Hz" }, { 14, "1.75Hz" }, { 15, "1.875Hz" }, { 16, "2.0Hz" }, { 18, "2.25Hz" }, { 20, "2.5Hz" }, { 22, "2.75Hz" }, { 24, "3.0Hz" }, { 26, "3.25Hz" }, { 28, "3.5Hz" }, { 30, "3.75Hz" }, { 32, "4.0Hz" }, { 36, "4.5Hz" }, { 40, "5.0Hz" }, { 44, "5.5Hz" }, { 48, "6.0Hz" }, { 52, "6.5Hz" }, { 56, "7.0Hz" }, { 60, "7.5Hz" } }; } }
        /// <summary>
        /// Keys are the dead time in nanoseconds, in 40 ns steps from 40 to 640, giving sixteen
        /// choices.
        /// </summary>
        public Dictionary<int, string> DeadTimeWithCaptions { get { return new Dictionary<int, string>() { { 40, "40ns" }, { 80, "80ns" }, { 120, "120ns" }, { 160, "160ns" }, { 200, "200ns" }, { 240, "240ns" }, { 280, "280ns" }, { 320, "320ns" }, { 360, "360ns" }, { 400, "400ns" }, { 440, "440ns" }, { 480, "480ns" }, { 520, "520ns" }, { 560, "560ns" }, { 600, "600ns" }, { 640, "640ns" } }; } }
        /// <summary>
        /// Keyed by bool: false selects the DIR pin caption and true the I²C control caption, both
        /// read from resources on each get.
        /// </summary>
        public Dictionary<bool, string> DirectionControlModeCaptions { get { return new Dictionary<bool, string>() { { false, (string)App.Current.Resources["langDIR pin"] }, { true,(string)App.Current.Resources["langI²C Control"] } }; } }
        /// <summary>
        /// Two spin directions with resource-based captions, looked up again on every read.
        /// </summary>
        public Dictionary<DirectSelect, string> DirectSelectWithCaptions { get { return new Dictionary<DirectSelect, string>() { { DirectSelect.ForwardSpin, (string)App.Current.Resources["langForward Spin"] }, { DirectSelect.ReverseSpin, (string)App.Current.Resources["langReverse Spin"] } }; } }
        /// <summary>
        /// Scaled by LockDetectionCurrentLimit with the same factors as AlignCurrentWithCaptions
        /// (1.6, 0.5, 0.25 against the 3 A column). For example, OL_CURR_25A shows 2.5A, 4A, 1.25A
        /// or 0.625A depending on the range.
        /// </summary>
        public Dictionary<OpenLoopCurrentLimit, string> OpenLoopCurrentLimitWithCaptions { get
            {
                switch (App.TuningContext.DBAll.BasicSettings.LockDetectionCurrentLimit)
                {
                    case LockDetectionCurrentLimit.LOCK_LIMIT_3A: return new Dictionary<OpenLoopCurrentLimit, string>()
                        {
                            { OpenLoopCurrentLimit.OL_CURR_02A, "0.2A" },
                            { OpenLoopCurrentLimit.OL_CURR_04A, "0.4A" },
                            { OpenLoopCurrentLimit.OL_CURR_06A, "0.6A" },
                            { OpenLoopCurrentLimit.OL_CURR_08A, "0.8A" },
                            { OpenLoopCurrentLimit.OL_CURR_12A, "1.2A" },
                            { OpenLoopCurrentLimit.OL_CURR_16A, "1.6A" },
                            { OpenLoopCurrentLimit.OL_CURR_20A, "2.0A" },
                            { OpenLoopCurrentLimit.OL_CURR_25A, "2.5A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A: return new Dictionary<OpenLoopCurrentLimit, string>()
                        {
                            { OpenLoopCurrentLimit.OL_CURR_02A, "0.32A" },
                            { OpenLoopCurrentLimit.OL_CURR_04A, "0.64A" },
                            { OpenLoopCurrentLimit.OL_CURR_06A, "0.96A" },
                            { OpenLoopCurrentLimit.OL_CURR_08A, "1.28A" },
                            { OpenLoopCurrentLimit.OL_CURR_12A, "1.92A" },
                            { OpenLoopCurrentLimit.OL_CURR_16A, "2.56A" },
                            { OpenLoopCurrentLimit.OL_CURR_20A, "3.2A" },
                            { OpenLoopCurrentLimit.OL_CURR_25A, "4A" },
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A: return new Dictionary<OpenLoopCurrentLimit, string>()
                        {
                            { OpenLoopCurrentLimit.OL_CURR_02A, "0.1A" },
                            { OpenLoopCurrentLimit.OL_CURR_04A, "0.2A" },
                            { OpenLoopCurrentLimit.OL_CURR_06A, "0.3A" },
                            { OpenLoopCurrentLimit.OL_CURR_08A, "0.4A" },
                            { OpenLoopCurrentLimit.OL_CURR_12A, "0.6A" },
                            { OpenLoopCurrentLimit.OL_CURR_16A, "0.8A" },
                            { OpenLoopCurrentLimit.OL_CURR_20A, "1.0A" },
                            { OpenLoopCurrentLimit.OL_CURR_25A, "1.25A" },
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A: return new Dictionary<OpenLoopCurrentLimit, string>()
                        {
                            { OpenLoopCurrentLimit.OL_CURR_02A, "0.05A" },
                            { OpenLoopCurrentLimit.OL_CURR_04A, "0.1A" },
                            { OpenLoopCurrentLimit.OL_CURR_06A, "0.15A" },
                            { OpenLoopCurrentLimit.OL_CURR_08A, "0.2A" },
                            { OpenLoopCurrentLimit.OL_CURR_12A, "0.3A" },
                            { OpenLoopCurrentLimit.OL_CURR_16A, "0.4A" },
                            { OpenLoopCurrentLimit.OL_CURR_20A, "0.5A" },
                            { OpenLoopCurrentLimit.OL_CURR_25A, "0.625A" },
                        };                       
                    // Unknown ranges give an empty list, so the open-loop limit selector has
                    // nothing to offer until a known range is chosen.
                    default: return new Dictionary<OpenLoopCurrentLimit, string>();
                }       
            } 
        }
        /// <summary>
        /// The number in each member name times 0.01 gives the VCC/s caption. For example,
        /// ALIGN_CURR_RAMP_RATE_125 shows 1.25 VCC/s and ALIGN_CURR_RAMP_RATE_500 shows 5 VCC/s.
        /// </summary>
        public Dictionary<AlignCurrentIncreaseRate, string> AlignCurrentIncreaseRateWithCaptions { get { return new Dictionary<AlignCurrentIncreaseRate, string>() { { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_1, "0.01 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_5, "0.05 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_15, "0.15 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_50, "0.5 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_75, "0.75 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_125, "1.25 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_250, "2.50 VCC/s" }, { AlignCurrentIncreaseRate.ALIGN_CURR_RAMP_RATE_500, "5 VCC/s" } }; } }
        public Dictionary<FirstOrderAcceleration, string> FirstOrderAccelerationWithCaptions { get { return new Dictionary<FirstOrderAcceleration, string>() { }; } }
        public Dictionary<SecondOrderAcceleration, string> SecondOrderAccelerationWithCaptions { get { return new Dictionary<SecondOrderAcceleration, string>() { }; } }
        /// <summary>
        /// Two hall input types with fixed, untranslated captions.
        /// </summary>
        public Dictionary<HallType, string> HallTypeWithCaptions { get { return new Dictionary<HallType, string>() { { HallType.HallElement, "Internal Hall" }, { HallType.HallSensor, "Hall Sensor" } }; } }
        /// <summary>
        /// Int keys are the hall offset in degrees, 0 or 180, used directly as the stored value.
        /// </summary>
        public Dictionary<int, string> HallPositionWithCaptions { get { return new Dictionary<int, string>() { { 0, "0°" }, { 180, "180°" } }; } }
        /// <summary>
        /// Three speed input sources, each captioned from resources on every read.
        /// </summary>
        public Dictionary<SpeedInputMode, string> SpeedInputModeWithCaptions { get { return new Dictionary<SpeedInputMode, string>() { { SpeedInputMode.I2cSpeedControl, (string)App.Current.Resources["langI²C Speed Control"] }, { SpeedInputMode.PwmCtrlMode, (string)App.Current.Resources["langPWM Ctrl Mode"] }, { SpeedInputMode.AnalogMode, (string)App.Current.Resources["langAnalogMode"] } }; } }
        /// <summary>
        /// Eight acceleration rates, each half the previous, from 8 VCC/s down to 0.0625 VCC/s.
        /// </summary>
        public Dictionary<Accelerate, string> AccelerateWithCaptions { get { return new Dictionary<Accelerate, string>() { { Accelerate.Acc8VCC, "8 VCC/s" }, { Accelerate.Acc4VCC, "4 VCC/s" }, { Accelerate.Acc2VCC, "2 VCC/s" }, { Accelerate.Acc1VCC, "1 VCC/s" }, { Accelerate.Acc05VCC, "0.5 VCC/s" }, { Accelerate.Acc025VCC, "0.25 VCC/s" }, { Accelerate.Acc0125VCC, "0.125 VCC/s" }, { Accelerate.Acc00625VCC, "0.0625 VCC/s" } }; } }
        /// <summary>
        /// Fixed list of fifteen lock detection currents from 0.2 A to 5.12 A. Unlike the lists
        /// keyed on LockDetectionCurrentLimit, these captions do not scale with the selected range.
        /// </summary>
        public Dictionary<LockDetectionCurrent, string> LockDetectionCurrentWithCaptions
        {
            get
            {
                return new Dictionary<LockDetectionCurrent, string>
                {
                    { LockDetectionCurrent.LOCK_CURR_0_2A, "0.2A" },
                    { LockDetectionCurrent.LOCK_CURR_0_4A, "0.4A" },
                    { LockDetectionCurrent.LOCK_CURR_0_6A, "0.6A" },
                    { LockDetectionCurrent.LOCK_CURR_0_8A, "0.8A" },
                    { LockDetectionCurrent.LOCK_CURR_1_0A, "1.0A" },
                    { LockDetectionCurrent.LOCK_CURR_1_2A, "1.2A" },
                    { LockDetectionCurrent.LOCK_CURR_1_4A, "1.4A" },
                    { LockDetectionCurrent.LOCK_CURR_1_6A, "1.6A" },
                    { LockDetectionCurrent.LOCK_CURR_2_0A, "2.0A" },
                    { LockDetectionCurrent.LOCK_CURR_2_4A, "2.4A" },
                    { LockDetectionCurrent.LOCK_CURR_2_8A, "2.8A" },
                    { LockDetectionCurrent.LOCK_CURR_3_2A, "3.2A" },
                    { LockDetectionCurrent.LOCK_CURR_3_84A, "3.84A" },
                    { LockDetectionCurrent.LOCK_CURR_4_48A, "4.48A" },
                    { LockDetectionCurrent.LOCK_CURR_5_12A, "5.12A" }
                };
            }
        }        
        /// <summary>
        /// Keys are the slew rate in V/us, listed from highest to lowest.
        /// </summary>
        public Dictionary<int, string> SlewRateWithCaptions { get { return new Dictionary<int, string>() { { 480, "480 V/us" }, { 360, "360 V/us" }, { 240, "240 V/us" }, { 120, "120 V/us" } }; } }
        /// <summary>
        /// Key 0 means no current limit and takes its caption from resources. Keys 1 to 15 show key
        /// * (range / 15): 0.2 A steps for 3 A, 0.32 A for 4.8 A, 0.1 A for 1.5 A and 0.05 A for
        /// 0.75 A. So key 10 shows 2.0A, 3.2A, 1.0A or 0.5A, and key 15 always equals the selected
        /// range.
        /// </summary>
        public Dictionary<int, string> CurrentLoopThresholdWithCaptions
        {
            get
            {
                switch (App.TuningContext.DBAll.BasicSettings.LockDetectionCurrentLimit)
                {
                    case LockDetectionCurrentLimit.LOCK_LIMIT_3A: return new Dictionary<int, string>()
                        {
                            { 0, (string)App.Current.Resources["langno current limit"] },
                            { 1, "0.2A" },
                            { 2, "0.4A" },
                            { 3, "0.6A" },
                            { 4, "0.8A" },
                            { 5, "1.0A" },
                            { 6, "1.2A" },
                            { 7, "1.4A" },
                            { 8, "1.6A" },
                            { 9, "1.8A" },
                            { 10, "2.0A" },
                            { 11, "2.2A" },
                            { 12, "2.4A" },
                            { 13, "2.6A" },
                            { 14, "2.8A" },
                            { 15, "3.0A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A: return new Dictionary<int, string>()
                        {
                            { 0, (string)App.Current.Resources["langno current limit"] },
                            { 1, "0.32A" },
                            { 2, "0.64A" },
                            { 3, "0.96A" },
                            { 4, "1.28A" },
                            { 5, "1.6A" },
                            { 6, "1.92A" },
                            { 7, "2.24A" },
                            { 8, "2.56A" },
                            { 9, "2.88A" },
                            { 10, "3.2A" },
                            { 11, "3.52A" },
                            { 12, "3.84A" },
                            { 13, "4.16A" },
                            { 14, "4.48A" },
                            { 15, "4.8A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A: return new Dictionary<int, string>()
                        {
                            { 0, (string)App.Current.Resources["langno current limit"] },
                            { 1, "0.1A" },
                            { 2, "0.2A" },
                            { 3, "0.3A" },
                            { 4, "0.4A" },
                            { 5, "0.5A" },
                            { 6, "0.6A" },
                            { 7, "0.7A" },
                            { 8, "0.8A" },
                            { 9, "0.9A" },
                            { 10, "1.0A" },
                            { 11, "1.1A" },
                            { 12, "1.2A" },
                            { 13, "1.3A" },
                            { 14, "1.4A" },
                            { 15, "1.5A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A: return new Dictionary<int, string>()
                        {
                            { 0, (string)App.Current.Resources["langno current limit"] },
                            { 1, "0.05A" },
                            { 2, "0.1A" },
                            { 3, "0.15A" },
                            { 4, "0.2A" },
                            { 5, "0.25A" },
                            { 6, "0.3A" },
                            { 7, "0.35A" },
                            { 8, "0.4A" },
                            { 9, "0.45A" },
                            { 10, "0.5A" },
                            { 11, "0.55A" },
                            { 12, "0.6A" },
                            { 13, "0.65A" },
                            { 14, "0.7A" },
                            { 15, "0.75A" }
                        };
                    // Ranges not listed above give an empty dictionary, which also removes the "no
                    // current limit" choice.
                    default: return new Dictionary<int, string>();
                }
            }
        }
        /// <summary>
        /// Keys 0 to 14 show key + 1 Hz, and keys 15 to 31 show 25 + (key - 15) * 10 Hz. For
        /// example, key 14 is 15 Hz, key 15 jumps to 25 Hz and key 31 reaches 185 Hz.
        /// </summary>
        public Dictionary<int, string> Open2CloseSpeedThresholdWithCaptions { get { return new Dictionary<int, string>() { { 0, "1 Hz" }, { 1, "2 Hz" }, { 2, "3 Hz" }, { 3, "4 Hz" }, { 4, "5 Hz" }, { 5, "6 Hz" }, { 6, "7 Hz" }, { 7, "8 Hz" }, { 8, "9 Hz" }, { 9, "10 Hz" }, { 10, "11 Hz" }, { 11, "12 Hz" }, { 12, "13 Hz" }, { 13, "14 Hz" }, { 14, "15 Hz" }, { 15, "25 Hz" }, { 16, "35 Hz" }, { 17, "45 Hz" }, { 18, "55 Hz" }, { 19, "65 Hz" }, { 20, "75 Hz" }, { 21, "85 Hz" }, { 22, "95 Hz" }, { 23, "105 Hz" }, { 24, "115 Hz" }, { 25, "125 Hz" }, { 26, "135 Hz" }, { 27, "145 Hz" }, { 28, "155 Hz" }, { 29, "165 Hz" }, { 30, "175 Hz" }, { 31, "185 Hz" } }; } }
        /// <summary>
        /// Three low power modes captioned from resources, with the disabled state first.
        /// </summary>
        public Dictionary<LowPowerMode, string> LowPowerModeWithCaptions { get { return new Dictionary<LowPowerMode, string>() { { LowPowerMode.LowPowerMode_Disable, (string)App.Current.Resources["langLowPowerModeDisable"] }, { LowPowerMode.LowPowerMode_Standby,(string)App.Current.Resources["langStandby"] }, { LowPowerMode.LowPowerMode_Sleep, (string)App.Current.Resources["langSleep"] } }; } }
        public Dictionary<InputPWMPolarity, string> InputPWMPolarityCaptions { get { return new Dictionary<InputPWMPolarity, string>() { { InputPWMPolarity.Positive, (string)App.Current.Resources["langPositive"] }, { InputPWMPolarity.Negative, (string)App.Current.Resources["langNegative"] } }; } }
        public Dictionary<SpeedPinFloatingMode, string> SpeedPinFloatingModeWithCaptions { get { return new Dictionary<SpeedPinFloatingMode, string>() { { SpeedPinFloatingMode.FullSpeed, (string)App.Current.Resources["langFull Speed"] }, { SpeedPinFloatingMode.Shutdown, (string)App.Current.Resources["langShutdown"] } }; } }
        /// <summary>
        /// Enum-keyed list with four choices, 25 kHz to 200 kHz. SwitchingFrequencyWithCaptions
        /// above is a separate int-keyed list with only two.
        /// </summary>
        public Dictionary<SwitchingFreq, string> SwitchingFreqWithCaptions { get { return new Dictionary<SwitchingFreq, string>() { { SwitchingFreq.SwitchingFreq_25K, "25kHz" }, { SwitchingFreq.SwitchingFreq_50K, "50kHz" }, { SwitchingFreq.SwitchingFreq_100K, "100kHz" }, { SwitchingFreq.SwitchingFreq_200K, "200kHz" } }; } }
        /// <summary>
        /// Limit_None always takes its caption from resources. The other three scale like the other
        /// range-dependent lists: Limit_1A shows 1A, 1.6A, 0.5A or 0.25A for the 3 A, 4.8 A, 1.5 A
        /// and 0.75 A ranges. BasicSettings_PropertyChanged re-announces the list when the range
        /// changes.
        /// </summary>
        public Dictionary<OTWarningCurrentLimit, string> CurrentLimitAfterOTWarningCaptions
        {
            get
            {
                switch (App.TuningContext.DBAll.BasicSettings.LockDetectionCurrentLimit)
                {
                    case LockDetectionCurrentLimit.LOCK_LIMIT_3A: return new Dictionary<OTWarningCurrentLimit, string>()
                        {
                            { OTWarningCurrentLimit.Limit_None, (string)App.Current.Resources["langNo Limit"] },
                            { OTWarningCurrentLimit.Limit_1A, "1A" },
                            { OTWarningCurrentLimit.Limit_1_5A, "1.5A" },
                            { OTWarningCurrentLimit.Limit_2A, "2A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A: return new Dictionary<OTWarningCurrentLimit, string>()
                        {
                            { OTWarningCurrentLimit.Limit_None, (string)App.Current.Resources["langNo Limit"] },
                            { OTWarningCurrentLimit.Limit_1A, "1.6A" },
                            { OTWarningCurrentLimit.Limit_1_5A, "2.4A" },                            
                            { OTWarningCurrentLimit.Limit_2A, "3.2A"}                           
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A: return new Dictionary<OTWarningCurrentLimit, string>()
                        {
                            { OTWarningCurrentLimit.Limit_None, (string)App.Current.Resources["langNo Limit"] },
                            { OTWarningCurrentLimit.Limit_1A, "0.5A" },
                            { OTWarningCurrentLimit.Limit_1_5A, "0.75A" },
                            { OTWarningCurrentLimit.Limit_2A, "1A" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A: return new Dictionary<OTWarningCurrentLimit, string>()
                        {
                            { OTWarningCurrentLimit.Limit_None, (string)App.Current.Resources["langNo Limit"] },
                            { OTWarningCurrentLimit.Limit_1A, "0.25A" },
                            { OTWarningCurrentLimit.Limit_1_5A, "0.375A" },                            
                            { OTWarningCurrentLimit.Limit_2A, "0.5A" }
                        };                       
                    default: return new Dictionary<OTWarningCurrentLimit, string>();
                }         
            }
        }

        public Dictionary<ForwardSpinMode, string> ForwardSpinModeCaptions { get { return new Dictionary<ForwardSpinMode, string>() { { ForwardSpinMode.NoSyncBrake, (string)App.Current.Resources["langNo Sync/Brake"]}, { ForwardSpinMode.Sync, (string)App.Current.Resources["langSync"] }, { ForwardSpinMode.BrakeSync, (string)App.Current.Resources["langBrake+Sync"] }, { ForwardSpinMode.Brake, (string)App.Current.Resources["langBrake"] } }; } }
        public Dictionary<AdjustmentSpeed, string> AdjustmentSpeedWithCaptions { get { return new Dictionary<AdjustmentSpeed, string>() { { AdjustmentSpeed.SpeedSlow, (string)App.Current.Resources["langSlow"] }, { AdjustmentSpeed.SpeedFast, (string)App.Current.Resources["langFast"] } }; } }
        /// <summary>
        /// Two modulation choices keyed by PwmModulationMode, shown as 5 SVPWM and 7 SVPWM.
        /// </summary>
        public Dictionary<PwmModulationMode, string> PwmModulationModeCaptions { get { return new Dictionary<PwmModulationMode, string>() { { PwmModulationMode.PWM_5SPWM, "5 SVPWM" }, { PwmModulationMode.PWM_7SPWM, "7 SVPWM" } }; } }

        /// <summary>
        /// Key k shows (k + 1) * step mA, where the step is 190 mA for 3 A, 304 mA (190 * 1.6) for
        /// 4.8 A, 95 mA for 1.5 A and 47.5 mA for 0.75 A. For example, key 3 shows 760mA, 1216mA,
        /// 380mA or 190mA. Unknown ranges give an empty list.
        /// </summary>
        public Dictionary<int, string> PumpNoLoadCurrentThresholdCaptions
        {
            get
            {
                switch (App.TuningContext.DBAll.BasicSettings.LockDetectionCurrentLimit)
                {
                    case LockDetectionCurrentLimit.LOCK_LIMIT_3A: return new Dictionary<int, string>()
                        {
                            { 0, "190mA" },
                            { 1, "380mA" },
                            { 2, "570mA" },
                            { 3, "760mA" },
                            { 4, "950mA" },
                            { 5, "1140mA" },
                            { 6, "1330mA" },
                            { 7, "1520mA" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A: return new Dictionary<int, string>()
                        {
                            { 0, "304mA" },
                            { 1, "608mA" },
                            { 2, "912mA" },
                            { 3, "1216mA" },
                            { 4, "1520mA" },
                            { 5, "1824mA" },
                            { 6, "2128mA" },
                            { 7, "2432mA" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A: return new Dictionary<int, string>()
                        {
                            { 0, "95mA" },
                            { 1, "190mA" },
                            { 2, "285mA" },
                            { 3, "380mA" },
                            { 4, "475mA" },
                            { 5, "570mA" },
                            { 6, "665mA" },
                            { 7, "760mA" }
                        };
                    case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A: return new Dictionary<int, string>()
                        {
                            { 0, "47.5mA" },
                            { 1, "95mA" },
                            { 2, "142.5mA" },
                            { 3, "190mA" },
                            { 4, "237.5mA" },
                            { 5, "285mA" },
                            { 6, "332.5mA" },
                            { 7, "380mA" }
                        };                       
                    default: return new Dictionary<int, string>();
                }        
            }
        }

        /// <summary>
        /// Caption is key * 6.25 percent for keys 0 to 15, so key 8 shows 50% and key 15 shows
        /// 93.75%. Key 0 shows a bare "0".
        /// </summary>
        public Dictionary<int, string> PwmInitWithCaptions { get { return new Dictionary<int, string>() { { 0, "0" }, { 1, "6.25%" }, { 2, "12.5%" }, { 3, "18.75%" }, { 4, "25%" }, { 5, "31.25%" }, { 6, "37.5%" }, { 7, "43.75%" }, { 8, "50%" }, { 9, "56.25%" }, { 10, "62.5%" }, { 11, "68.75%" }, { 12, "75%" }, { 13, "81.25%" }, { 14, "87.5%" }, { 15, "93.75%" }, }; } }

        /// <summary>
        /// Captions are odd sixteenths of MaxSpeed, (2k + 1) * MaxSpeed / 16, using integer
        /// division. With MaxSpeed 512, keys 0 to 7 show 32, 96, 160 … 480 Hz. The unit is always
        /// Hz whatever SpeedViewType is, and BasicSettings_PropertyChanged refreshes the list only
        /// when MaxSpeed changes.
        /// </summary>
        public Dictionary<int, string> PumpNoLoadSpeedThresholdCaptions
        {
            get
            {
                var BasicSettings = App.TuningContext.DBAll.BasicSettings;
                return new Dictionary<int, string>() { 
                    { 0, $"{BasicSettings.MaxSpeed / 16} Hz" },
                    { 1, $"{BasicSettings.MaxSpeed * 3 / 16} Hz" },
                    { 2, $"{BasicSettings.MaxSpeed * 5 / 16} Hz" },
                    { 3, $"{BasicSettings.MaxSpeed * 7 / 16} Hz" },
                    { 4, $"{BasicSettings.MaxSpeed * 9 / 16} Hz" },
                    { 5, $"{BasicSettings.MaxSpeed * 11 / 16} Hz" },
                    { 6, $"{BasicSettings.MaxSpeed * 13 / 16} Hz" },
                    { 7, $"{BasicSettings.MaxSpeed * 15 / 16} Hz" }
                };
            }
        }

        /// <summary>
        /// Unlike the other lists, the keys themselves come from settings: they are MaxSpeed * k /
        /// 8 for k = 0..7, computed in integer arithmetic. The keys must all differ, so MaxSpeed
        /// needs to be at least 8; otherwise two keys collide and the collection initializer
        /// throws. With MaxSpeed 512, the keys are 0, 64, 128 … 448. The list is refreshed when
        /// MaxSpeed, SpeedViewType or PolePairs changes.
        /// </summary>
        public Dictionary<int, string> BrakeSpeedThresholdCaptions { get
            {
                var BasicSettings = App.TuningContext.DBAll.BasicSettings;
                if (BasicSettings.SpeedViewType == SpeedViewType.Electrical)
                {
                    // In electrical view the caption repeats the key value in Hz. The first entry
                    // is written as 0 / 8 and always evaluates to 0 Hz.
                    return new Dictionary<int, string>() {
                        { 0, $"{0 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 1 / 8, $"{BasicSettings.MaxSpeed  * 1 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 2 / 8, $"{BasicSettings.MaxSpeed  * 2 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 3 / 8, $"{BasicSettings.MaxSpeed  * 3 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 4 / 8, $"{BasicSettings.MaxSpeed  * 4 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 5 / 8, $"{BasicSettings.MaxSpeed  * 5 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 6 / 8, $"{BasicSettings.MaxSpeed  * 6 / 8} Hz" },
                        { BasicSettings.MaxSpeed * 7 / 8, $"{BasicSettings.MaxSpeed  * 7 / 8} Hz" }
                    };
                }
                else
                {
                    // Mechanical view keeps the same keys but shows key * 60 / PolePairs in RPM,
                    // evaluated left to right in int arithmetic, so PolePairs must be nonzero.
                    // With MaxSpeed 512 and 4 pole pairs, key 64 is captioned 64 * 60 / 4 = 960
                    // RPM.
                    return new Dictionary<int, string>() {
                        { 0, $"{0 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 1 / 8, $"{BasicSettings.MaxSpeed * 1 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 2 / 8, $"{BasicSettings.MaxSpeed * 2 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 3 / 8, $"{BasicSettings.MaxSpeed * 3 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 4 / 8, $"{BasicSettings.MaxSpeed * 4 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 5 / 8, $"{BasicSettings.MaxSpeed * 5 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 6 / 8, $"{BasicSettings.MaxSpeed * 6 / 8 * 60 / BasicSettings.PolePairs } RPM" },
                        { BasicSettings.MaxSpeed * 7 / 8, $"{BasicSettings.MaxSpeed * 7 / 8 * 60 / BasicSettings.PolePairs } RPM" }
                    };
                }
            }
        }

        /// <summary>
        /// Keys are the threshold values themselves as decimals, and the captions print the same
        /// digits. A stored value must equal one of these decimals to be selected; the list is not
        /// in ascending order.
        /// </summary>
        public Dictionary<decimal, string> OptOVCaptions { get { return new Dictionary<decimal, string>() { { 35.79M, "35.79" }, { 39.43M, "39.43" }, { 18.78M, "18.78" }, { 42.28M, "42.28" }, { 30.17M, "30.17" }, { 32.68M, "32.68" }, { 17.20M, "17.20" }, { 34.58M, "34.58" } }; } }
        /// <summary>
        /// Same pattern as OptOVCaptions: each decimal key is printed unchanged as its caption, and
        /// the entries are not sorted.
        /// </summary>
        public Dictionary<decimal, string> OptUVCaptions { get { return new Dictionary<decimal, string>() { { 2.633M, "2.633" }, { 8.415M, "8.415" }, { 13.99M, "13.99" }, { 16.67M, "16.67" }, { 7.775M, "7.775" }, { 6.257M, "6.257" }, { 8.481M, "8.481" }, { 9.275M, "9.275" } }; } }
        /// <summary>
        /// Four thresholds, listed from 157 down to 110.2, each shown as its own number.
        /// </summary>
        public Dictionary<decimal, string> OverTemperatureThresholdCaptions { get { return new Dictionary<decimal, string>() { { 157M, "157" }, { 140.4M, "140.4" }, { 124.7M, "124.7" }, { 110.2M, "110.2" } }; } }
        public Dictionary<SpeedViewType, string> SpeedViewTypeWithCaptions { get { return new Dictionary<SpeedViewType, string>() { { SpeedViewType.Electrical, (string)App.Current.Resources["langElectrical Frequency"] }, { SpeedViewType.Mechanical, (string)App.Current.Resources["langMechanical Frequency"] } }; } }
        /// <summary>
        /// Eight FG output choices with fixed, untranslated captions.
        /// </summary>
        public Dictionary<FGControl, string> FGControlWithCaptions { get { return new Dictionary<FGControl, string>() { { FGControl.FGControl_1xFG, "1x FG" }, { FGControl.FGControl_0_5xFG, "0.5x FG" }, { FGControl.FGControl_0_25xFG, "0.25x FG" }, { FGControl.FGControl_2xFG, "2x FG" }, { FGControl.FGControl_1xIFG, "1x IFG" }, { FGControl.FGControl_0_5xIFG, "0.5x IFG" }, { FGControl.FGControl_RD, "RD" }, { FGControl.FGControl_IRD, "IRD" } }; } }
        /// <summary>
        /// Captions are 0.156 A times k for k = 1..16, so the tenth entry is 1.56 A and the last is
        /// 2.496 A. Keys are those same decimal values.
        /// </summary>
        public Dictionary<decimal, string> CBCCurrentLimitCaptions { get { return new Dictionary<decimal, string>() { { 0.156M, "0.156 A" }, { 0.312M, "0.312 A" }, { 0.468M, "0.468 A" }, { 0.624M, "0.624 A" }, { 0.78M, "0.78 A" }, { 0.936M, "0.936 A" }, { 1.092M, "1.092 A" }, { 1.248M, "1.248 A" }, { 1.404M, "1.404 A" }, { 1.56M, "1.56 A" }, { 1.716M, "1.716 A" }, { 1.872M, "1.872 A" }, { 2.028M, "2.028 A" }, { 2.184M, "2.184 A" }, { 2.34M, "2.34 A" }, { 2.496M, "2.496 A" } }; } }
        /// <summary>
        /// Exposes the stored LeadTimeFactor in steps of 5. The setter divides with integer
        /// truncation, so writing 12 stores factor 2 and reads back as 10.
        /// BasicSettings_PropertyChanged raises LeadTime whenever LeadTimeFactor changes elsewhere.
        /// </summary>
        public int LeadTime
        {
            get { return App.TuningContext.DBAll.BasicSettings.LeadTimeFactor * 5; }
            set { App.TuningContext.DBAll.BasicSettings.LeadTimeFactor = value / 5; }
        }

        /// <summary>
        /// Backing flag for AutoRefresh. It starts false, so polling begins only when the property
        /// is set, for example by CheckAutoRefreshOption or the stress test.
        /// </summary>
        private bool _AutoRefresh;
        /// <summary>
        /// Switching this on starts the one-shot refresh timer, and OnRefreshEvent keeps rearming
        /// it. Switching it off stops any pending tick, and a tick already running will not rearm.
        /// The setter needs timerRefresh, so it must not run before the constructor has created the
        /// timer. Every set also saves the choice to the per-user registry on Windows.
        /// </summary>
        public bool AutoRefresh
        {
            get { return _AutoRefresh; }
            set
            {
                _AutoRefresh = value;

                // Start on a timer that is already running restarts its interval, so setting true
                // twice only delays the next read by up to 100 ms.
                if (_AutoRefresh) timerRefresh.Start(); else timerRefresh.Stop();
                OnPropertyChanged(nameof(AutoRefresh));

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Opens the per-user key for writing and creates it when it does not exist
                    // yet. On any failure to obtain a key, the value is quietly not saved.
                    RegistryKey? key = Registry.CurrentUser?.OpenSubKey(@"SOFTWARE\TelsaRel\MotorTuning", true);
                    if (key == null) key = Registry.CurrentUser?.CreateSubKey(@"SOFTWARE\TelsaRel\MotorTuning", true);
                    if (key != null)
                    {
                        // Stored as a DWORD 1 or 0, because CheckAutoRefreshOption reads it back
                        // by unboxing to int.
                        key.SetValue("AutoRefresh", AutoRefresh ? 1 : 0, RegistryValueKind.DWord);
                        key.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Set by ReadStateRegister as byte 10 of the register block times 0.122; a raw byte of 100
        /// gives 12.2.
        /// </summary>
        private double _VCCVolttage;
        public double VCCVolttage
        {
            get { return _VCCVolttage; }
            set { _VCCVolttage = value; OnPropertyChanged(nameof(VCCVolttage)); }
        }

        /// <summary>
        /// Filled only when MonitorChartType is CurrentRMS; otherwise it keeps its last value.
        /// PhaseCurrentAmp is this value divided by 1000.
        /// </summary>
        private double _PhaseCurrent;
        public double PhaseCurrent
        {
            get { return _PhaseCurrent; }
            set { _PhaseCurrent = value; OnPropertyChanged(nameof(PhaseCurrent)); }
        }

        /// <summary>
        /// Feeds the current moving average in ReadStateRegister, even in power mode, where it
        /// holds the last value read in current mode.
        /// </summary>
        private double _PhaseCurrentAmp;
        public double PhaseCurrentAmp
        {
            get { return _PhaseCurrentAmp; }
            set { _PhaseCurrentAmp = value; OnPropertyChanged(nameof(PhaseCurrentAmp)); }
        }

        /// <summary>
        /// Derived each read from the period count in bytes 7 and 8. It is 0 when the count is 0.
        /// </summary>
        private double _ElectricalFrequency;
        public double ElectricalFrequency
        {
            get { return _ElectricalFrequency; }
            set { _ElectricalFrequency = value; OnPropertyChanged(nameof(ElectricalFrequency)); }
        }

        /// <summary>
        /// Stored as an int, so the fractional part of ElectricalFrequency / PolePairs * 60 is
        /// dropped. This value, not ElectricalFrequency, is appended to HistorySpeed.
        /// </summary>
        private int _MechanicalFrequency;
        public int MechanicalFrequency
        {
            get { return _MechanicalFrequency; }
            set { _MechanicalFrequency = value; OnPropertyChanged(nameof(MechanicalFrequency)); }
        }

        private int _SpeedCommand;
        public int SpeedCommand
        {
            get { return _SpeedCommand; }
            set { _SpeedCommand = value; OnPropertyChanged(nameof(SpeedCommand)); }
        }

        private double _RotorInitialPosition;
        public double RotorInitialPosition
        {
            get { return _RotorInitialPosition; }
            set { _RotorInitialPosition = value; OnPropertyChanged(nameof(RotorInitialPosition)); }
        }

        private int _Ke;
        public int Ke
        {
            get { return _Ke; }
            set { _Ke = value; OnPropertyChanged(nameof(Ke)); }
        }

        /// <summary>
        /// Set through SetProperty rather than the direct OnPropertyChanged pattern the
        /// neighbouring fields use; ReadStateRegister computes it from byte 18.
        /// </summary>
        private double temperature;
        public double Temperature
        {
            get { return temperature; }
            set { SetProperty(ref temperature, value); }
        }

        //  Plotting //////////////////////////////////////////////////////////////////////////////

        public static readonly int SpeedUpdateIntervalMs = 200;
        /// <summary>
        /// Static readonly fields are initialised in textual order, so SpeedUpdateIntervalMs must
        /// stay declared before the two fields that divide by it; moved below them, it would still
        /// be 0 and the divisions would throw.
        /// </summary>
        public static readonly int SpeedHistorySeconds = 20;
        public static readonly int SpeedPointsPerSecond = 1000 / SpeedUpdateIntervalMs;
        /// <summary>
        /// Evaluates to 1000 / 200 * 20 = 100, the length of every history array below. Each
        /// successful ReadStateRegister adds one sample, whatever the timer interval is.
        /// </summary>
        public static readonly int SpeedHistoryPoints = 1000 / SpeedUpdateIntervalMs * SpeedHistorySeconds;

        /// <summary>
        /// Fixed-length buffers: ReadStateRegister shifts every element one slot toward index 0 and
        /// writes the newest sample at index 99, so index 0 is the oldest of the last 100 samples.
        /// All start at zero.
        /// </summary>
        public double[] HistoryX = new double[SpeedHistoryPoints];
        public double[] HistorySpeed = new double[SpeedHistoryPoints];
        public double[] HistoryPower = new double[SpeedHistoryPoints];
        public double[] HistoryCurrent = new double[SpeedHistoryPoints];
        public double[] HistoryTemperature = new double[SpeedHistoryPoints];

        /// <summary>
        /// Plot range limits rebuilt on every read. Because each starts at 0 and only moves
        /// outward, every range always includes zero.
        /// </summary>
        public double HistoryHighSpeed = 0;
        public double HistoryLowSpeed = 0;
        public double HistoryHighCurrent = 0;
        public double HistoryLowCurrent = 0;
        public double HistoryHighTemperature = 0;
        public double HistoryLowTemperature = 0;
        public double HistoryHighPower = 0;
        public double HistoryLowPower = 0;

        /// <summary>
        /// Four-slot circular buffer with a running average. latestPowerMA is updated by adding
        /// (new - overwritten) / 4, so the buffer and the average must always change together. All
        /// slots start at zero, so the average ramps up over the first four samples.
        /// </summary>
        private double[] powerMovingAverageBuffer = new double[4];
        private int powerMAIndex = 0;
        private double latestPowerMA = 0.0;

        /// <summary>
        /// Same four-slot running average as for power, applied to PhaseCurrentAmp.
        /// </summary>
        private double[] currentMovingAverageBuffer = new double[4];
        private int currentMAIndex = 0;
        private double latestCurrentMA = 0.0;

        /// <summary>
        /// Same running average applied to Temperature. Because the slots start at zero, the first
        /// three plotted temperatures are well below the reading.
        /// </summary>
        private double[] temperatureMovingAverageBuffer = new double[4];
        private int temperatureMAIndex = 0;
        private double latestTemperatureMA = 0.0;

        private bool plotDataReady;

        /// <summary>
        /// ReadStateRegister only ever sets this to true after a successful read. A listener can
        /// reset it through the public setter to detect the next sample.
        /// </summary>
        public bool PlotDataReady
        {
            get { return plotDataReady; }
            set
            {
                plotDataReady = value;
                OnPropertyChanged(nameof(PlotDataReady));
            }
        }

        /// <summary>
        /// Ratio of the selected current range to the 3 A range: 0.25, 0.5, 1, or 1.6 (4.8 / 3).
        /// The same factors relate the caption columns of the range-dependent lists above. Unknown
        /// ranges fall back to 1.
        /// </summary>
        public double CurrentMultiPlier
        {
            get
            {
                switch (App.TuningContext.DBAll.BasicSettings.LockDetectionCurrentLimit)
                {
                    case LockDetectionCurrentLimit.LOCK_LIMIT_0_75A: return 0.75 / 3.0;
                    case LockDetectionCurrentLimit.LOCK_LIMIT_1_5A: return 1.5 / 3.0;
                    case LockDetectionCurrentLimit.LOCK_LIMIT_3A: return 3.0 / 3.0;
                    case LockDetectionCurrentLimit.LOCK_LIMIT_4_8A: return 1.6;
                    default: return 3.0 / 3.0;
                }
            }
        }

        /// <summary>
        /// Set from bit 6 of byte 3 on every successful read: FAULT when the bit is set, RUNNING
        /// otherwise.
        /// </summary>
        private DeviceStatus _DeviceStatus;
        public DeviceStatus DeviceStatus
        {
            get { return _DeviceStatus; }
            set { _DeviceStatus = value; OnPropertyChanged(nameof(DeviceStatus)); }
        }

        /// <summary>
        /// Each fault flag is rewritten by RefreshFaultRegister on every successful read. The
        /// stress test's Testing step reads these five flags to decide whether a cycle failed.
        /// </summary>
        private bool _VCCUnderVoltageFault;
        public bool VCCUnderVoltageFault
        {
            get { return _VCCUnderVoltageFault; }
            set { _VCCUnderVoltageFault = value; OnPropertyChanged(nameof(VCCUnderVoltageFault)); }
        }

        private bool _VCCOverVoltageFault;
        public bool VCCOverVoltageFault
        {
            get { return _VCCOverVoltageFault; }
            set { _VCCOverVoltageFault = value; OnPropertyChanged(nameof(VCCOverVoltageFault)); }
        }

        private bool _OverTemperatureFault;
        public bool OverTemperatureFault
        {
            get { return _OverTemperatureFault; }
            set { _OverTemperatureFault = value; OnPropertyChanged(nameof(OverTemperatureFault)); }
        }

        private bool _HardwareOverCurrentFault;
        public bool HardwareOverCurrentFault
        {
            get { return _HardwareOverCurrentFault; }
            set { _HardwareOverCurrentFault = value; OnPropertyChanged(nameof(HardwareOverCurrentFault)); }
        }

        private bool _HallFault;
        public bool HallFault
        {
            get { return _HallFault; }
            set { _HallFault = value; OnPropertyChanged(nameof(HallFault)); }
        }

        /// <summary>
        /// Decoded from byte 4 rather than byte 3. It is not among the flags that make a
        /// stress-test cycle count as failed.
        /// </summary>
        private bool _CBCCurrentLimitWarning;
        public bool CBCCurrentLimitWarning
        {
            get { return _CBCCurrentLimitWarning; }
            set { _CBCCurrentLimitWarning = value; OnPropertyChanged(nameof(CBCCurrentLimitWarning)); }
        }

        /// <summary>
        /// Filled only when MonitorChartType is PowerRMS. It keeps its previous value otherwise and
        /// still feeds the power moving average.
        /// </summary>
        private double _PowerWatt;
        public double PowerWatt
        {
            get { return _PowerWatt; }
            set { _PowerWatt = value; OnPropertyChanged(nameof(PowerWatt)); }
        }
        /// <summary>
        /// Decodes single bits of bytes 3 and 4 of the block read by ReadStateRegister, so reg_read
        /// needs at least five bytes. In C# the shift binds tighter than &amp;, so each test is
        /// byte &amp; (1 &lt;&lt; n). For example, byte 3 = 0x48 sets DeviceStatus to FAULT and
        /// VCCUnderVoltageFault to true, and clears the other four flags. It always returns true.
        /// </summary>
        public bool RefreshFaultRegister(byte[] reg_read)
        {
            // Device Status[0x03][6]
            DeviceStatus = (reg_read[3] & 1 << 6) != 0 ? DeviceStatus.FAULT : DeviceStatus.RUNNING;

            // Fault Flag[0x03][6:0]
            VCCUnderVoltageFault = (reg_read[3] & 1 << 3) != 0;
            VCCOverVoltageFault = (reg_read[3] & 1 << 2) != 0;
            OverTemperatureFault = (reg_read[3] & 1 << 1) != 0;
            HardwareOverCurrentFault = (reg_read[3] & 1 << 0) != 0;
            HallFault = (reg_read[3] & 1 << 5) != 0;

            // CBC Current Limit[0x04][1]
            CBCCurrentLimitWarning = (reg_read[4] & 1 << 1) != 0;
            // The result carries no information; ReadStateRegister ignores it.
            return true;
        }

        /// <summary>
        /// Holds the fault byte and the warning byte from the last successful read, both zero
        /// before then. The stress test prints these two bytes in its log line.
        /// </summary>
        private byte[] _FaultRegister = new byte[2];
        /// <summary>
        /// Reads the status block once and, only if the I2C read succeeds, updates live readings,
        /// fault flags, history buffers and moving averages. On failure nothing changes and false
        /// is returned. It is called by the refresh timer, by CheckFault and indirectly by the
        /// stress test through AutoRefresh, so each call adds one history sample.
        /// </summary>
        public bool ReadStateRegister()
        {
            var _TuningContext = App.TuningContext;
            // Indices up to 18 are used below, so a successful result must contain at least 19
            // bytes.
            var (comm_result, reg_read) = _TuningContext.ReadI2C(0, 19);
            if (comm_result)
            {
                // Electrical frequency in Hz is derived from the 16-bit period count in bytes 8
                // (high) and 7 (low). For example, a raw count of 1000 gives 1e9 / (1000 * 2 * 250
                // * 40) = 50 Hz. A raw count of 0 means the motor is stopped, so it gives 0 Hz.
                int periodCount = reg_read[8] * 256 + reg_read[7];
                ElectricalFrequency = periodCount == 0 ? 0 : Math.Pow(10, 9) / (periodCount * 2 * 250 * 40);
                // Guards the division below. With zero pole pairs the mechanical value is forced
                // to 0 instead of becoming infinity or NaN before the int cast.
                if (_TuningContext.DBAll.BasicSettings.PolePairs == 0)
                {
                    MechanicalFrequency = 0;
                }
                else
                {
                    // 50 Hz with 4 pole pairs gives 50 / 4 * 60 = 750. 33.3 Hz gives 499.5,
                    // truncated to 499 by the cast.
                    MechanicalFrequency = (int)(ElectricalFrequency / _TuningContext.DBAll.BasicSettings.PolePairs * 60);
                }

                var _SpeedProfileViewModel = App.SpeedProfileViewModel;
                var BasicSettings = App.TuningContext.DBAll.BasicSettings;
                // Pushes the live speed to the speed profile view model in the unit the user
                // chose; that view model must already exist on App.
                if (BasicSettings.SpeedViewType == SpeedViewType.Electrical)
                {
                    _SpeedProfileViewModel.LiveMotorFrequency = ElectricalFrequency;
                }
                else
                {
                    _SpeedProfileViewModel.LiveMotorFrequency = MechanicalFrequency;
                }

                // Scales byte 10 by 0.122, so a raw 100 becomes 12.2 and the full byte range tops
                // out at 255 * 0.122 = 31.11.
                VCCVolttage = reg_read[10] * 0.122;

                // Only one of current or power is refreshed per read, chosen by MonitorChartType.
                // The other keeps its last value, and both still feed their moving averages below.
                if (_TuningContext.DBAll.BasicSettings.MonitorChartType == MonitorChartType.CurrentRMS)
                {
                    // Aphase_CS[0x01][6:0][7:0]
                    var db = App.TuningContext.DBAll.BasicSettings;
                    if (db.CS_GAIN == 0)
                    {
                        // Raw 16-bit value from bytes 6 (high) and 5 (low). With gain 0 and
                        // coefficient 1, a raw 1000 gives 610, and 0.61 in PhaseCurrentAmp.
                        // CS_GAIN 1 halves the scale to 0.305.
                        PhaseCurrent = (reg_read[6] * 256 + reg_read[5]) * 0.610 * db.CorrectionCoefficientGain;
                    }
                    else // CS_GAIN == 1
                    {
                        PhaseCurrent = (reg_read[6] * 256 + reg_read[5]) * 0.305 * db.CorrectionCoefficientGain;
                    }

                    PhaseCurrentAmp = PhaseCurrent / 1000.0;
                }
                else if (_TuningContext.DBAll.BasicSettings.MonitorChartType == MonitorChartType.PowerRMS)
                {
                    // Aphase_CS[0x01][6:0][7:0]
                    var db = App.TuningContext.DBAll.BasicSettings;
                    if (db.CS_GAIN == 0)
                    {
                        // Same raw value as the current path, scaled to watts: a raw 1000 with
                        // gain 0 and coefficient 1 gives 9.764, and with gain 1 gives 4.882.
                        PowerWatt = (reg_read[6] * 256 + reg_read[5]) * 9.764 / 1000 * db.CorrectionCoefficientGain;
                    }
                    else // CS_GAIN == 1
                    {
                        PowerWatt = (reg_read[6] * 256 + reg_read[5]) * 4.882 / 1000 * db.CorrectionCoefficientGain;
                    }
                }

                // Linear in byte 18 with a negative slope, so a larger raw value means a lower
                // temperature: a raw 100 gives 432 - 274.5 = 157.5.
                Temperature = 432.0 - 2.745 * reg_read[18];

                // Copies the fault flags [0x03] and the warning byte [0x04]. The stress test log
                // prints these bytes when a fault flag is set.
                _FaultRegister = reg_read[3..5];
                RefreshFaultRegister(reg_read);

                // History
                // Reset the history ranges
                HistoryHighSpeed = 0;
                HistoryLowSpeed = 0;
                HistoryHighPower = 0;
                HistoryLowPower = 0;
                HistoryHighCurrent = 0;
                HistoryLowCurrent = 0;
                HistoryHighTemperature = 0;
                HistoryLowTemperature = 0;

                // Shifts each history array one slot toward index 0 while tracking high and low
                // over the shifted values. The newest value is written after the loop, so it joins
                // the range only on the next read. Every array is shifted on every read, including
                // the one whose chart is not selected.
                for (int i = 0; i < SpeedHistoryPoints - 1; i++)
                {
                    HistorySpeed[i] = HistorySpeed[i + 1];
                    if (HistorySpeed[i] > HistoryHighSpeed)
                    {
                        HistoryHighSpeed = HistorySpeed[i];
                    }
                    if (HistorySpeed[i] < HistoryLowSpeed)
                    {
                        HistoryLowSpeed = HistorySpeed[i];
                    }

                    HistoryPower[i] = HistoryPower[i + 1];
                    if (HistoryPower[i] > HistoryHighPower)
                    {
                        HistoryHighPower = HistoryPower[i];
                    }
                    if (HistoryPower[i] < HistoryLowPower)
                    {
                        HistoryLowPower = HistoryPower[i];
                    }

                    HistoryCurrent[i] = HistoryCurrent[i + 1];
                    if (HistoryCurrent[i] > HistoryHighCurrent)
                    {
                        HistoryHighCurrent = HistoryCurrent[i];
                    }
                    if (HistoryCurrent[i] < HistoryLowCurrent)
                    {
                        HistoryLowCurrent = HistoryCurrent[i];
                    }

                    HistoryTemperature[i] = HistoryTemperature[i + 1];
                    if (HistoryTemperature[i] > HistoryHighTemperature)
                    {
                        HistoryHighTemperature = HistoryTemperature[i];
                    }
                    if (HistoryTemperature[i] < HistoryLowTemperature)
                    {
                        HistoryLowTemperature = HistoryTemperature[i];
                    }
                }

                // Expand range 10%
                var delta = Math.Abs(HistoryHighSpeed - HistoryLowSpeed) * .1;
                // Pads each range by 10 percent of its span on both ends: high 100 and low 0
                // become 110 and -10. An all-zero history keeps a range of 0 to 0.
                HistoryHighSpeed = HistoryHighSpeed + delta;
                HistoryLowSpeed = HistoryLowSpeed - delta;

                delta = Math.Abs(HistoryHighPower - HistoryLowPower) * .1;
                HistoryHighPower = HistoryHighPower + delta;
                HistoryLowPower = HistoryLowPower - delta;

                delta = Math.Abs(HistoryHighCurrent - HistoryLowCurrent) * .1;
                HistoryHighCurrent = HistoryHighCurrent + delta;
                HistoryLowCurrent = HistoryLowCurrent - delta;

                delta = Math.Abs(HistoryHighTemperature - HistoryLowTemperature) * .1;
                HistoryHighTemperature = HistoryHighTemperature + delta;
                HistoryLowTemperature = HistoryLowTemperature - delta;

                // The speed history always holds the mechanical value, even in electrical view.
                HistorySpeed[SpeedHistoryPoints - 1] = MechanicalFrequency;

                // power moving average
                latestPowerMA += (PowerWatt - powerMovingAverageBuffer[powerMAIndex]) / powerMovingAverageBuffer.Length;
                // Overwriting the slot has to come after the average update above, because that
                // update subtracts the slot's old value. For example, with all slots at 0 and
                // PowerWatt 8, the average becomes 2, and after four reads of 8 it reaches 8.
                powerMovingAverageBuffer[powerMAIndex] = PowerWatt;
                powerMAIndex++;
                if (powerMAIndex >= powerMovingAverageBuffer.Length) powerMAIndex = 0;
                // The plotted power point is the smoothed average, not the raw PowerWatt.
                HistoryPower[SpeedHistoryPoints - 1] = latestPowerMA;

                // current moving average
                latestCurrentMA += (PhaseCurrentAmp - currentMovingAverageBuffer[currentMAIndex]) / currentMovingAverageBuffer.Length;
                currentMovingAverageBuffer[currentMAIndex] = PhaseCurrentAmp;
                currentMAIndex++;
                if (currentMAIndex >= currentMovingAverageBuffer.Length) currentMAIndex = 0;
                // The plotted current is the smoothed PhaseCurrentAmp, in the same units as
                // PhaseCurrentAmp.
                HistoryCurrent[SpeedHistoryPoints - 1] = latestCurrentMA;

                // temperature moving average
                latestTemperatureMA += (Temperature - temperatureMovingAverageBuffer[temperatureMAIndex]) / temperatureMovingAverageBuffer.Length;
                temperatureMovingAverageBuffer[temperatureMAIndex] = Temperature;
                temperatureMAIndex++;
                if (temperatureMAIndex >= temperatureMovingAverageBuffer.Length) temperatureMAIndex = 0;
                // The plotted temperature is the smoothed value, so it lags a jump in the reading
                // by up to four samples.
                HistoryTemperature[SpeedHistoryPoints - 1] = latestTemperatureMA;

                // Raised after all arrays and ranges are updated, so a listener reacting to it
                // sees a complete sample.
                PlotDataReady = true;
            }
            // Returns only the communication result; a successful read with fault bits set still
            // returns true.
            return comm_result;
        }
        /// <summary>
        /// Elapsed handler of the one-shot refresh timer, running on a thread-pool thread. A failed
        /// read is ignored and the timer is still rearmed while AutoRefresh stays true.
        /// </summary>
        public void OnRefreshEvent(Object source, ElapsedEventArgs e)
        {
            ReadStateRegister();
            if (AutoRefresh) timerRefresh.Start();
        }
       
        /// <summary>
        /// Hooks change notifications from the shared settings objects and creates both one-shot
        /// timers. Neither timer is started here; polling begins through AutoRefresh, and the
        /// stress test through SpeedTestRunning.
        /// </summary>
        public BasicSettingsViewModel()
        {
            // Lets caption lists and LeadTime follow edits made to BasicSettings from anywhere in
            // the app; the routing is in BasicSettings_PropertyChanged.
            App.TuningContext.DBAll.BasicSettings.PropertyChanged += BasicSettings_PropertyChanged;

            // The stress-test timer ticks every 100 ms. With AutoReset off,
            // OnSpeedTestRefreshEvent restarts it at the end of each step while the test runs.
            timerSpeedTest = new System.Timers.Timer();
            timerSpeedTest.Interval = 100;
            timerSpeedTest.Elapsed += OnSpeedTestRefreshEvent;
            timerSpeedTest.AutoReset = false;

            // timerRefresh has to exist before AutoRefresh is first set, since the setter starts
            // or stops it.
            timerRefresh = new System.Timers.Timer();
            timerRefresh.Interval = 100;
            timerRefresh.Elapsed += OnRefreshEvent;
            timerRefresh.AutoReset = false;

            // Forwards FgDivider and FgMultiplier changes so the combined FgDividerSelected
            // selection stays in sync.
            App.TuningContext.DBAll.DisplayFault.PropertyChanged += DisplayFault_PropertyChanged;
        }

        /// <summary>
        /// Restores the saved AutoRefresh choice on Windows. When the key or value is missing,
        /// nothing changes. Assigning AutoRefresh starts or stops the refresh timer and writes the
        /// same value back to the registry.
        /// </summary>
        public void CheckAutoRefreshOption()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                RegistryKey? key = Registry.CurrentUser?.OpenSubKey(@"SOFTWARE\TelsaRel\MotorTuning");
                if (key != null)
                {
                    Object? value = key.GetValue("AutoRefresh");
                    // Unboxes to int, which holds for the DWORD written by the AutoRefresh setter;
                    // a value of any other registry type would throw InvalidCastException.
                    if (value != null) AutoRefresh = (int)value != 0;
                    key.Close();
                }
            }
        }
        /// <summary>
        /// Maps each changed setting to the view model properties derived from it, so bindings
        /// re-read them. A setting not listed here causes no notification even if some caption list
        /// reads it.
        /// </summary>
        private void BasicSettings_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName== nameof(DBBasicSettings.LeadTimeFactor)) 
            {
                OnPropertyChanged(nameof(LeadTime));
            }
            // All five lists whose captions scale with the current range are re-announced
            // together.
            if (e.PropertyName == nameof(DBBasicSettings.LockDetectionCurrentLimit))
            {
                OnPropertyChanged(nameof(CurrentLoopThresholdWithCaptions));
                OnPropertyChanged(nameof(CurrentLimitAfterOTWarningCaptions));
                OnPropertyChanged(nameof(OpenLoopCurrentLimitWithCaptions));
                OnPropertyChanged(nameof(AlignCurrentWithCaptions));
                OnPropertyChanged(nameof(PumpNoLoadCurrentThresholdCaptions));
            }
            // MaxSpeedWithCaptions is not raised here because its captions depend only on
            // SpeedViewType and PolePairs, not on MaxSpeed.
            if (e.PropertyName == nameof(DBBasicSettings.MaxSpeed))
            {
                OnPropertyChanged(nameof(PumpNoLoadSpeedThresholdCaptions));
                OnPropertyChanged(nameof(BrakeSpeedThresholdCaptions));
            }
            // PumpNoLoadSpeedThresholdCaptions always uses Hz, so a view-type change does not need
            // to refresh it.
            if (e.PropertyName == nameof(DBBasicSettings.SpeedViewType))
            {
                OnPropertyChanged(nameof(MaxSpeedWithCaptions));
                OnPropertyChanged(nameof(BrakeSpeedThresholdCaptions));
            }
            if (e.PropertyName == nameof(DBBasicSettings.PolePairs))
            {
                OnPropertyChanged(nameof(MaxSpeedWithCaptions));
                OnPropertyChanged(nameof(BrakeSpeedThresholdCaptions));
            }
        }

        /// <summary>
        /// Either half of the packed selection changing re-announces FgDividerSelected, which
        /// recomputes divider * 4 + multiplier on the next get.
        /// </summary>
        private void DisplayFault_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DBDisplayFault.FgMultiplier) ||
                e.PropertyName == nameof(DBDisplayFault.FgDivider))
            {
                OnPropertyChanged(nameof(FgDividerSelected));
            }
        }

        /// <summary>
        /// Same as ReadStateRegister, including the history shift, so each manual check also adds a
        /// plot sample.
        /// </summary>
        public bool CheckFault()
        {
            return ReadStateRegister();

        }

        /// <summary>
        /// Issues a single bit write through TuningContext.WriteI2CBit with fixed arguments and
        /// returns that call's result. The stress test calls it at the end of each cool-down.
        /// </summary>
        public bool ClearFault()
        {
            return App.TuningContext.WriteI2CBit(3, 7, 1, 1);
        }

        // Stress Test

        private int speedTestTotalCount = 100;
        /// <summary>
        /// Number of power cycles after which the PowerOff step stops the test; it defaults to 100.
        /// </summary>
        public int SpeedTestTotalCount { 
            get { return speedTestTotalCount; }
            set
            {
                speedTestTotalCount = value;
                OnPropertyChanged(nameof(SpeedTestTotalCount));
            }
        }

        /// <summary>
        /// Length of each Testing phase in seconds, counted from the time recorded at PowerOn.
        /// </summary>
        private int speedTestIntervalSeconds = 3;
        public int SpeedTestIntervalSeconds
        {
            get { return speedTestIntervalSeconds; }
            set
            {
                speedTestIntervalSeconds = value;
                OnPropertyChanged(nameof(SpeedTestIntervalSeconds));
            }
        }

        /// <summary>
        /// Completed cycles, raised once per Testing phase that runs its full interval. It is
        /// compared with SpeedTestTotalCount in PowerOff.
        /// </summary>
        private int speedTestCount = 0;
        public int SpeedTestCount { 
            get { return speedTestCount; }
            set
            {
                speedTestCount = value;
                OnPropertyChanged(nameof(SpeedTestCount));
            }
        }

        private bool speedTestRunning = false;
        /// <summary>
        /// Starting saves the current AutoRefresh choice and starts the step timer. Stopping stops
        /// the timer and restores that saved choice. This setter leaves SpeedTestCount,
        /// SpeedTestSuccess and SpeedTestState as they are, so stopping in the middle and starting
        /// again resumes at the saved state.
        /// </summary>
        public bool SpeedTestRunning
        {
            get { return speedTestRunning; }
            set
            {
                speedTestRunning = value;

                if (speedTestRunning)
                {
                    // Saved before the test's PowerOn step forces AutoRefresh on, so the user's
                    // choice can be put back when the run ends.
                    AutoRefreshStateBeforeSpeedTest = AutoRefresh;
                    timerSpeedTest.Start();
                    
                }
                else
                {
                    timerSpeedTest.Stop();
                    // Assigning AutoRefresh also writes the restored choice to the registry and
                    // starts or stops polling.
                    AutoRefresh = AutoRefreshStateBeforeSpeedTest;
                }

                OnPropertyChanged(nameof(SpeedTestRunning));
            }
        }

        /// <summary>
        /// Counts cycles in which none of the five fault flags was seen during Testing.
        /// </summary>
        private int speedTestSuccess = 0;
        public int SpeedTestSuccess
        {
            get { return speedTestSuccess; }
            set
            {
                speedTestSuccess = value;
                OnPropertyChanged(nameof(SpeedTestSuccess));
            }
        }

        /// <summary>
        /// One-shot stress-test timer created in the constructor; OnSpeedTestRefreshEvent rearms it
        /// only while SpeedTestRunning is true.
        /// </summary>
        System.Timers.Timer timerSpeedTest;
        /// <summary>
        /// Current step of the stress test: Idle, PowerOn, Testing, PowerOff or CoolingDown. It
        /// advances at most one step per 100 ms tick.
        /// </summary>
        private SpeedTestState speedTestState = SpeedTestState.Idle;
        public SpeedTestState SpeedTestState
        {
            get { return speedTestState; }
            set
            {
                speedTestState = value;
                OnPropertyChanged(nameof(SpeedTestState));
            }

        }
        /// <summary>
        /// Holds the AutoRefresh value seen when the test started, so SpeedTestRunning can restore
        /// it.
        /// </summary>
        bool AutoRefreshStateBeforeSpeedTest = false;
        /// <summary>
        /// Cleared at each PowerOn and set by any fault seen during Testing; it decides whether
        /// that cycle counts as a success.
        /// </summary>
        bool speedTestFaultOccured = false;
        /// <summary>
        /// Both times are seconds derived from DateTime.Now ticks and are compared against the
        /// interval and cool-down settings.
        /// </summary>
        double speedTestPowerOnTime = 0.0;
        double speedTestStoppedTime = 0.0;

        /// <summary>
        /// File that the Testing step appends fault lines to. An empty or invalid path only
        /// produces a logged warning.
        /// </summary>
        private string speedTestLogPath = "";
        public string SpeedTestLogPath
        {
            get { return speedTestLogPath; }
            set
            {
                speedTestLogPath = value;
                OnPropertyChanged(nameof(SpeedTestLogPath));
            }
        }

        private string speedTestLogFolder = "";
        public string SpeedTestLogFolder
        {
            get { return speedTestLogFolder; }
            set
            {
                speedTestLogFolder = value;
                OnPropertyChanged(nameof(SpeedTestLogFolder));
            }
        }

        /// <summary>
        /// Value written to I2cSpeedCommand at each PowerOn when the I2C command method is
        /// selected; PowerOff writes 0 to stop.
        /// </summary>
        private int speedTestI2cCommandValue = 99;
        /// <summary>
        /// Wait in seconds between stopping the motor and clearing faults for the next cycle; the
        /// default is 5.
        /// </summary>
        private int speedTestCoolingDownSeconds = 5;
        public int SpeedTestI2cCommandValue
        {
            get { return speedTestI2cCommandValue; }
            set
            {
                speedTestI2cCommandValue = value;
                OnPropertyChanged(nameof(SpeedTestI2cCommandValue));
            }
        }
        public int SpeedTestCoolingDownSeconds
        {
            get { return speedTestCoolingDownSeconds; }
            set
            {
                speedTestCoolingDownSeconds = value;
                OnPropertyChanged(nameof(SpeedTestCoolingDownSeconds));
            }
        }

        /// <summary>
        /// Chooses how each cycle starts and stops the motor: through I2cSpeedCommand, or by
        /// clearing and setting BrakeEnable. Until set, it holds the enum's default value.
        /// </summary>
        private SpeedTestCoolDownMethod speedTestCoolDownMethod;
        public SpeedTestCoolDownMethod SpeedTestCoolDownMethod
        {
            get { return speedTestCoolDownMethod; }
            set
            {
                speedTestCoolDownMethod = value;
                OnPropertyChanged(nameof(SpeedTestCoolDownMethod));
            }
        }

        /// <summary>
        /// Captions for the two cool-down methods, looked up from resources on each read.
        /// </summary>
        public Dictionary<SpeedTestCoolDownMethod, string> SpeedTestCoolDownMethodWithCaptions { get { return new Dictionary<SpeedTestCoolDownMethod, string>() { { SpeedTestCoolDownMethod.I2C_Command, (string)App.Current.Resources["langI²C Command"] }, { SpeedTestCoolDownMethod.Brake_Pin, (string)App.Current.Resources["langBrake Command"] } }; } }

        /// <summary>
        /// An empty property name tells WPF bindings that every property may have changed, so all
        /// of them re-read; SpeedTestCoolDownMethod is then announced by name as well.
        /// </summary>
        public void TriggerAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
            OnPropertyChanged(nameof(this.SpeedTestCoolDownMethod));
        }

        /// <summary>
        /// One step of the stress-test state machine, run on each tick of timerSpeedTest: Idle goes
        /// to PowerOn, PowerOn starts the motor and goes to Testing, Testing watches faults until
        /// the interval passes, PowerOff stops the motor and either ends the run or goes to
        /// CoolingDown, and CoolingDown clears faults and returns to PowerOn. Fault flags come from
        /// ReadStateRegister running on the refresh timer, so this method only reads them.
        /// </summary>
        public void OnSpeedTestRefreshEvent(Object source, ElapsedEventArgs e)
        {
            var _TuningContext = App.TuningContext;

            // Returning without rearming lets a stop take effect on the next tick without extra
            // clean-up.
            if (!SpeedTestRunning) return;

            // DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds as a double.
            double timeNow = DateTime.Now.Ticks / 10000000.0;

            switch (SpeedTestState)
            {
                // The first tick after a start only moves to PowerOn, so the motor starts about
                // 100 ms after SpeedTestRunning is set.
                case SpeedTestState.Idle:
                    SpeedTestState = SpeedTestState.PowerOn;
                    break;
                // Records the start time, starts the motor with the chosen method, and forces
                // AutoRefresh on so the fault flags are refreshed during Testing.
                case SpeedTestState.PowerOn:
                    speedTestPowerOnTime = timeNow;

                    switch (SpeedTestCoolDownMethod)
                    {
                        case SpeedTestCoolDownMethod.I2C_Command:
                            _TuningContext.DBAll.BasicSettings.I2cSpeedCommand = speedTestI2cCommandValue;
                            break;
                        case SpeedTestCoolDownMethod.Brake_Pin:
                            _TuningContext.DBAll.BasicSettings.BrakeEnable = false;
                            break;
                    }


                    AutoRefresh = true;
                    speedTestFaultOccured = false;
                    SpeedTestState = SpeedTestState.Testing;
                    break;
                // Runs every tick until SpeedTestIntervalSeconds have passed since PowerOn,
                // checking the latest fault flags each time.
                case SpeedTestState.Testing:
                    var nowString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The flags reflect the latest ReadStateRegister, and a line is appended on
                    // every tick while a flag stays set. A fault lasting one second therefore
                    // writes about ten lines, all within the same cycle.
                    if (VCCOverVoltageFault || VCCUnderVoltageFault || OverTemperatureFault || HardwareOverCurrentFault || HallFault)
                    {                     
                        speedTestFaultOccured = true;                    
                        // AppendAllText creates the file if it is missing. An empty or invalid log
                        // path throws; it is logged, so the test goes on and the timer is rearmed.
                        try
                        {
                            System.IO.File.AppendAllText(SpeedTestLogPath, $"[{nowString}] Fault Register [0x03]: {_FaultRegister[0]:x2} {_FaultRegister[1]:x2}" + Environment.NewLine);                        
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Warn(ex.Message);
                        }
                    }

                    // With PowerOn at t and an interval of 3 seconds, the cycle ends on the first
                    // tick at or after t + 3 s.
                    if (timeNow >= speedTestPowerOnTime + SpeedTestIntervalSeconds)
                    {
                        // A cycle counts as a success only if no fault was seen on any of its
                        // Testing ticks.
                        if (speedTestFaultOccured == false) SpeedTestSuccess++;
                        SpeedTestCount++;
                        SpeedTestState = SpeedTestState.PowerOff;
                    }
                    break;
                // Stops the motor with the opposite action to PowerOn: I2cSpeedCommand set to 0,
                // or BrakeEnable set to true.
                case SpeedTestState.PowerOff:
                    switch (SpeedTestCoolDownMethod)
                    {
                        case SpeedTestCoolDownMethod.I2C_Command:
                            _TuningContext.DBAll.BasicSettings.I2cSpeedCommand = 0.0;
                            break;
                        case SpeedTestCoolDownMethod.Brake_Pin:
                            _TuningContext.DBAll.BasicSettings.BrakeEnable = true;
                            break;
                    }

                    speedTestStoppedTime = timeNow;                    

                    // With the default total of 100, the run ends at this step right after the
                    // hundredth cycle, without a final cool-down.
                    if (SpeedTestCount >= SpeedTestTotalCount)
                    {
                        // Setting SpeedTestRunning to false stops the step timer and restores
                        // AutoRefresh. The state is then reset to Idle, so a later run begins with
                        // the Idle step.
                        SpeedTestRunning = false;
                        SpeedTestState = SpeedTestState.Idle;
                    }
                    else
                    {
                        SpeedTestState = SpeedTestState.CoolingDown;
                    }
                    break;
                // Waits SpeedTestCoolingDownSeconds after the stop, then clears faults and starts
                // the next cycle.
                case SpeedTestState.CoolingDown:
                    if (timeNow >= speedTestStoppedTime + SpeedTestCoolingDownSeconds)
                    {
                        // Calls ClearFault on the app-wide instance from
                        // App.BasicSettingsViewModel, not necessarily this one, and ignores the
                        // result.
                        App.BasicSettingsViewModel.ClearFault();
                        SpeedTestState = SpeedTestState.PowerOn;
                    }
                    break;
                default:
                    break;
            }

            // Rearms only while the test is still running; the step that ended the run leaves the
            // timer stopped.
            if (SpeedTestRunning)
            {
                timerSpeedTest.Start();
            }
        }
    }

    
}
