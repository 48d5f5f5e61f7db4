/*
 * Holds build identification values; TuningContext.FullVersion returns the string.
 */
namespace MotorTuning
{
    static class Version
    {
        public static string _full_version = "(2026-06-11 chip-6262 17e31d5)";
        public static long version_num = 202606111755;
    }
}
