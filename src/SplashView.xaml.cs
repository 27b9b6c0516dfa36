/*
 * A splash window with no behaviour of its own beyond loading its XAML layout.
 */
using System.Windows;
using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.SmartDent
{
    public partial class SplashView : WindowBase
    {
        #region CONSTRUCTOR
        public SplashView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
