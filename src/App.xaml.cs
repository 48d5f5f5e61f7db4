using System.Windows;
using NLog;

namespace MotorTuning
{
    /// <summary>
    /// The program's start: creates the shared context and the view models that the windows read
    /// through App, then opens the main window.
    /// </summary>
    public partial class App : Application
    {
        public static Logger Logger = LogManager.GetCurrentClassLogger();
        internal static TuningContext TuningContext = null!;
        internal static MainWindowModel MainWindowModel = null!;
        internal static BasicSettingsViewModel BasicSettingsViewModel = null!;
        internal static SpeedProfileViewModel SpeedProfileViewModel = null!;
        internal static ProductionViewModel ProductionViewModel = null!;
        internal static ManualI2CViewModel ManualI2CViewModel = null!;
        internal static SystemIntegrationViewModel SystemIntegrationViewModel = null!;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The view models read App.TuningContext in their constructors, so it comes first.
            TuningContext = new TuningContext();
            MainWindowModel = new MainWindowModel();
            BasicSettingsViewModel = new BasicSettingsViewModel();
            SpeedProfileViewModel = new SpeedProfileViewModel();
            ProductionViewModel = new ProductionViewModel();
            ManualI2CViewModel = new ManualI2CViewModel();
            SystemIntegrationViewModel = new SystemIntegrationViewModel();
            TuningContext.DBAll.InitDb();
            BasicSettingsViewModel.CheckAutoRefreshOption();
            // The main window writes to the chip as it starts, so the debugger board is found first.
            TuningContext.ConnectDebugger();
            new MainWindow().Show();
        }
    }
}
