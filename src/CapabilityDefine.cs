/*
 * Declares the option sets used across the motor tuning code as plain enums with no attributes and
 * no explicit values. Each member takes its number from its position, starting at zero, so the
 * order of members alone fixes every numeric value. Several enums that look alike are numbered
 * differently, and some lists are not sorted by the quantity their names mention.
 */
namespace MotorTuning
{
/// <summary>
/// The eight named rates take 0 to 7, OUTPUT_Immediately is 8 and AdaptiveAcc is 9; inserting
/// another rate would shift both of the last two.
/// </summary>
public enum Accelerate
{
    Acc8VCC,
    Acc4VCC,
    Acc2VCC,
    Acc1VCC,
    Acc05VCC,
    Acc025VCC,
    Acc0125VCC,
    Acc00625VCC,
    OUTPUT_Immediately,
    AdaptiveAcc
}
public enum AdjustmentSpeed
{
    SpeedSlow,
    SpeedFast
}
public enum AdvanceAngle
{
    Degree30,
    Degree60,
    Degree90,
    Degree120
}
public enum AlignCurrent
{
    AlignCurrent0_1A,
    AlignCurrent0_2A,
    AlignCurrent0_4A,
    AlignCurrent0_6A,
    AlignCurrent0_8A,
    AlignCurrent1_2A,
    AlignCurrent1_6A,
    AlignCurrent2_0A
}
public enum AlignCurrentIncreaseRate
{
    ALIGN_CURR_RAMP_RATE_1,
    ALIGN_CURR_RAMP_RATE_5,
    ALIGN_CURR_RAMP_RATE_15,
    ALIGN_CURR_RAMP_RATE_50,
    ALIGN_CURR_RAMP_RATE_75,
    ALIGN_CURR_RAMP_RATE_125,
    ALIGN_CURR_RAMP_RATE_250,
    ALIGN_CURR_RAMP_RATE_500
}
public enum AlignMode
{
    Align,
    OrthogonalAlign,
    DynamicAlign
}
public enum AlignTime
{
    AlignTime10ms,
    AlignTime50ms,
    AlignTime100ms,
    AlignTime150ms,
    AlignTime200ms,
    AlignTime300ms,
    AlignTime400ms,
    AlignTime500ms,
    AlignTime750ms,
    AlignTime1s,
    AlignTime1500ms,
    AlignTime2s,
    AlignTime3s,
    AlignTime4s,
    AlignTime5s,
    AlignTime7500ms
}
public enum BrakeControlMode
{
    BrakePin,
    I2CControl
}
/// <summary>
/// Has no 1500ms entry and ends with BrakeTime10s at 15, so from index 10 on each value is one step
/// longer than in AlignTime: index 10 is 2s here but 1500ms there, so the two cannot be converted
/// by number.
/// </summary>
public enum BrakeTime
{
    BrakeTime10ms,
    BrakeTime50ms,
    BrakeTime100ms,
    BrakeTime150ms,
    BrakeTime200ms,
    BrakeTime300ms,
    BrakeTime400ms,
    BrakeTime500ms,
    BrakeTime750ms,
    BrakeTime1s,
    BrakeTime2s,
    BrakeTime3s,
    BrakeTime4s,
    BrakeTime5s,
    BrakeTime7500ms,
    BrakeTime10s
}
public enum ClockModeStartFreq
{
    StartFreq_10,
    StartFreq_20,
    StartFreq_30,
    StartFreq_40,
    StartFreq_50,
    StartFreq_60,
    StartFreq_80,
    StartFreq_100
}
public enum ConnectionMode
{
    CH341,
    DebuggerBoard,
}
public enum ControlMode
{
    AdjustableSoftSwitch,
    QuasiSine,
    Sine,
    SensorlessFoc,
    SensorlessSquare,
    ThreeHallSquare,
    ThreeHallFoc,
    OneHallFoc,
    OpenWindow,
    Sensorless,
    Hall_Hall,
    Sensorless_Hall,
    Hall_Sensorless
}
public enum CurveMode
{
    NoCurve,
    SpeedLoop,
    PwmRemap,
    PowerLoop,
    CurrentLoop
}
public enum DetectionCurrent
{
    Current02A,
    Current04A,
    Current06A,
    Current08A,
    Current10A,
    Current12A,
    Current14A,
    Current16A,
    Current18A,
    Current20A,
    Current22A,
    Current24A,
    Current26A,
    Current28A,
    Current30A,
    Current32A
}
public enum DetectionFrequency
{
    Freq15,
    Freq30,
    Freq60,
    Freq120
}
/// <summary>
/// Unknown is 0, so an uninitialized DeviceStatus field reads as Unknown rather than Normal.
/// </summary>
public enum DeviceStatus
{
    Unknown,
    Normal,
    Hi_Z,
    FAULT,
    RUNNING
}
public enum DirectSelect
{
    ForwardSpin,
    ReverseSpin
}
/// <summary>
/// None takes 0, so every AlignTime name here is one higher than in AlignTime:
/// DynTime.AlignTime10ms is 1 while AlignTime.AlignTime10ms is 0, and a numeric cast between the
/// two lands one entry off.
/// </summary>
public enum DynTime
{
    None,
    AlignTime10ms,
    AlignTime50ms,
    AlignTime100ms,
    AlignTime150ms,
    AlignTime200ms,
    AlignTime300ms,
    AlignTime400ms,
    AlignTime500ms,
    AlignTime750ms,
    AlignTime1s,
    AlignTime1500ms,
    AlignTime2s,
    AlignTime3s,
    AlignTime4s,
    AlignTime5s,
    AlignTime7500ms
}
public enum ExportFormat
{
    Config,
    CFormat
}
public enum FGControl
{
    FGControl_1xFG,
    FGControl_0_5xFG,
    FGControl_0_25xFG,
    FGControl_2xFG,
    FGControl_1xIFG,
    FGControl_0_5xIFG,
    FGControl_RD,
    FGControl_IRD
}
public enum FgDivider
{
    DIV1,
    DIV3,
    DIV4,
    DIV5
}
/// <summary>
/// Laid out divider-major in the order of FgDivider and FgMultiplier, so a member's value equals
/// divider index times 4 plus multiplier index; for example DIV4_3X is 2 * 4 + 2 = 10.
/// </summary>
public enum FgDividerItem
{
    DIV1_1X,
    DIV1_2X,
    DIV1_3X,
    DIV1_4X,
    DIV3_1X,
    DIV3_2X,
    DIV3_3X,
    DIV3_4X,
    DIV4_1X,
    DIV4_2X,
    DIV4_3X,
    DIV4_4X,
    DIV5_1X,
    DIV5_2X,
    DIV5_3X,
    DIV5_4X
}
public enum FgMultiplier
{
    M1,
    M2,
    M3,
    M4
}
/// <summary>
/// Has no members; a variable of this type still defaults to 0 and accepts any int through a cast.
/// </summary>
public enum FirstOrderAcceleration
{
}
public enum ForwardSpinMode
{
    NoSyncBrake,
    Sync,
    BrakeSync,
    Brake
}
public enum HallPos
{
    Pos0,
    Pos30
}
public enum HallType
{
    HallElement,
    HallSensor
}
public enum InputPWMPolarity
{
    Positive,
    Negative
}
public enum KeLockLevel
{
    KE0_5__2,
    KE0_75__1_5
}
/// <summary>
/// Values are positional, not sorted by current: LOCK_CURR_5_12A is 14 and LOCK_CURR_0_25A is 15,
/// so comparing two members with &lt; or &gt; does not compare their amperes.
/// </summary>
public enum LockDetectionCurrent
{
    LOCK_CURR_0_2A,
    LOCK_CURR_0_4A,
    LOCK_CURR_0_6A,
    LOCK_CURR_0_8A,
    LOCK_CURR_1_0A,
    LOCK_CURR_1_2A,
    LOCK_CURR_1_4A,
    LOCK_CURR_1_6A,
    LOCK_CURR_2_0A,
    LOCK_CURR_2_4A,
    LOCK_CURR_2_8A,
    LOCK_CURR_3_2A,
    LOCK_CURR_3_84A,
    LOCK_CURR_4_48A,
    LOCK_CURR_5_12A,
    LOCK_CURR_0_25A,
    LOCK_CURR_0_5A,
    LOCK_CURR_0_75A,
    LOCK_CURR_1_25A,
    LOCK_CURR_1_5A,
    LOCK_CURR_1_75A,
    LOCK_CURR_2_5A,
    LOCK_CURR_3_0A,
    LOCK_CURR_3_5A,
    LOCK_CURR_4_0A,
    LOCK_CURR_4_8A,
    LOCK_CURR_5_6A,
    LOCK_CURR_6_4A
}
/// <summary>
/// Also out of size order: LOCK_LIMIT_3A is 0, LOCK_LIMIT_4_8A is 1 and LOCK_LIMIT_1_5A is 2.
/// </summary>
public enum LockDetectionCurrentLimit
{
    LOCK_LIMIT_3A,
    LOCK_LIMIT_4_8A,
    LOCK_LIMIT_1_5A,
    LOCK_LIMIT_0_75A
}
public enum LowPowerMode
{
    LowPowerMode_Disable,
    LowPowerMode_Standby,
    LowPowerMode_Sleep
}
public enum MaxSpeedSet
{
    MS_64,
    MS_128,
    MS_192,
    MS_256,
    MS_384,
    MS_512,
    MS_1024,
    MS_1536,
}
public enum MonitorChartType
{
    None,
    CurrentRMS,
    PowerRMS
}
public enum OTWarningCurrentLimit
{
    Limit_None,
    Limit_1A,
    Limit_1_5A,
    Limit_2A
}
public enum OpenLoopCurrentLimit
{
    OL_CURR_02A,
    OL_CURR_04A,
    OL_CURR_06A,
    OL_CURR_08A,
    OL_CURR_12A,
    OL_CURR_16A,
    OL_CURR_20A,
    OL_CURR_25A
}
public enum PwmModulationMode
{
    PWM_5SPWM,
    PWM_7SPWM,
}
/// <summary>
/// Numbered from the highest fraction down, so a larger value names a lower threshold;
/// SpeedThreshold follows the same descending pattern.
/// </summary>
public enum ReverseDriveThreshold
{
    ReverseDriveThreshold080VCC,
    ReverseDriveThreshold060VCC,
    ReverseDriveThreshold050VCC,
    ReverseDriveThreshold040VCC,
    ReverseDriveThreshold030VCC,
    ReverseDriveThreshold020VCC,
    ReverseDriveThreshold010VCC,
    ReverseDriveThreshold005VCC
}
/// <summary>
/// Like FirstOrderAcceleration, declares no members.
/// </summary>
public enum SecondOrderAcceleration
{
}
public enum SpeedInputMode
{
    I2cSpeedControl,
    PwmCtrlMode,
    AnalogMode
}
public enum SpeedLoopAccelerate
{
    Accelerate_1X,
    Accelerate_2X,
    Accelerate_4X,
    Accelerate_8X,
    Accelerate_16X,
    Accelerate_32X
}
public enum SpeedPinFloatingMode
{
    FullSpeed,
    Shutdown
}
public enum SpeedProfileMode
{
    NoSpeedLoop,
    Linear,
    TwoDirection,
    MAX
}
public enum SpeedTestState
{
    Idle,
    PowerOn,
    Testing,
    PowerOff,
    CoolingDown
}
public enum SpeedTestCoolDownMethod
{
    I2C_Command,
    Brake_Pin
}
public enum SpeedThreshold
{
    SpeedThreshold60Hz,
    SpeedThreshold40Hz,
    SpeedThreshold20Hz,
    SpeedThreshold16Hz,
    SpeedThreshold12Hz,
    SpeedThreshold09Hz,
    SpeedThreshold06Hz,
    SpeedThreshold03Hz
}
public enum SpeedViewType
{
    Electrical,
    Mechanical
}
public enum SwitchingFreq
{
    SwitchingFreq_25K,
    SwitchingFreq_50K,
    SwitchingFreq_100K,
    SwitchingFreq_200K
}
/// <summary>
/// Declared without public, so it is internal to its assembly; None at 0 is its default value.
/// </summary>
enum TabItem
{
    None,
    BasicSetting,
    DisplayFault,
    SpeedProfile,
    SystemIntegration
}
public enum UILanguage
{
    English,
    Chinese,
}
public enum VoFilter
{
    Motor_L_Large,
    Motor_L_Middle,
    Motor_L_Small,
    Motor_L_VerySmall
}
public enum VoFilter2
{
    X1,
    X2,
    X3,
    X4,
    X5,
    X6,
    X7,
    X8
}
}
