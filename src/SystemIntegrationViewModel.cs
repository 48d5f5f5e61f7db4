/*
 * Holds system integration settings for binding: five bool flags and one int, each kept in a
 * private field and written through the base class's SetProperty, plus a fixed table of captions.
 */
using System.Collections.Generic;

namespace MotorTuning
{
    class SystemIntegrationViewModel : BaseViewModel
    {
        private bool systemIntegrationPremium;
        private bool lowPowerModeDisable;
        private bool regADJ_MODE;
        private bool regOPT_RCP_DIS;
        private bool regPI_ACC3_MODE2;
        private int regPI_SAT_THR;
        /// <summary>
        /// Keys 0 to 3 map to the captions 1, 2, 4 and 8, each caption doubling the one before.
        /// </summary>
        private Dictionary<int, string> _PI_SAT_THRSelectionWithCaptions = new Dictionary<int, string>()
        {
            [0] = "1", [1] = "2", [2] = "4", [3] = "8"
        };
        public bool SystemIntegrationPremium { get => systemIntegrationPremium; set => SetProperty(ref systemIntegrationPremium, value); }
        public bool LowPowerModeDisable { get => lowPowerModeDisable; set => SetProperty(ref lowPowerModeDisable, value); }
        public bool RegADJ_MODE { get => regADJ_MODE; set => SetProperty(ref regADJ_MODE, value); }
        public bool RegOPT_RCP_DIS { get => regOPT_RCP_DIS; set => SetProperty(ref regOPT_RCP_DIS, value); }
        public bool RegPI_ACC3_MODE2 { get => regPI_ACC3_MODE2; set => SetProperty(ref regPI_ACC3_MODE2, value); }
        /// <summary>
        /// The setter discards its value, so the property always returns the dictionary created
        /// with the instance.
        /// </summary>
        public Dictionary<int, string> PI_SAT_THRSelectionWithCaptions { get => _PI_SAT_THRSelectionWithCaptions; set => _ = value; }
        public int RegPI_SAT_THR { get => regPI_SAT_THR; set => SetProperty(ref regPI_SAT_THR, value); }
    }
}
