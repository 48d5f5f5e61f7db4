/*
 * Opens an about window whose bindings read the application-wide tuning context.
 */
using System.Windows;

namespace MotorTuning
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            DataContext = App.TuningContext;
        }
    }
}
