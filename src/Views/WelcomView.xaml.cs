/*
 * Welcome window whose only logic forwards the OK button to the MainWindowModel held in its
 * DataContext.
 */
using System.Windows.Controls;

namespace Ray.Aproject.SmartDent.Views
{
    /// <summary>
    /// Interaction logic for WelcomView.xaml
    /// </summary>
    public partial class WelcomView : UtilityModule.WindowBase
    {

        public WelcomView()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, System.Windows.RoutedEventArgs e)
        {
            ((MainWindowModel)DataContext).OK();
        }

    }
}
