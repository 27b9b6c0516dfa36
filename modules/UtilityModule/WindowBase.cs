using System.Windows;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// The window that the program's own windows and dialogs derive from.
    /// </summary>
    public class WindowBase : Window
    {
        #region Static Property
        private static double _dpiScale = 1.0;

        /// <summary>
        /// Inverse of the device scale factor of the screen (1 / 1.5 at 150% scaling); the main
        /// window model sets it once the first window has been shown and multiplies positions by it.
        /// </summary>
        public static double DPIScale
        {
            get
            {
                return _dpiScale;
            }
            set
            {
                _dpiScale = value;
            }
        }
        #endregion
    }
}
