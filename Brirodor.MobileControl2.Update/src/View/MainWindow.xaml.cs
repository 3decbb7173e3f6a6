using System.Windows;

namespace Brirodor.MobileControl2.Update.View
{
    /// <summary>
    /// Main window: shows the shell's current content through the screens' data templates.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
