using System;
using System.Windows;
using System.Windows.Threading;

using Ray.Aproject.LogModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.UtilityModule.Views;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// The program's message boxes, shown in this module's own dialog window. ShowDialog places it
    /// over OwnerWindow; EmergencyShowDialog keeps it on top of every window, for messages that
    /// must be seen while other dialogs are open.
    /// </summary>
    public static class UtilMessageBox
    {
        #region Field
        private static Window _ownerWindow = null;
        #endregion

        #region Property
        /// <summary>
        /// The window the message boxes are placed over (the main window once it is loaded).
        /// </summary>
        public static Window OwnerWindow
        {
            get
            {
                return _ownerWindow;
            }
            set
            {
                _ownerWindow = value;
            }
        }
        #endregion

        #region ShowDialog
        public static MessageBoxResult ShowDialog(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(message, caption, button, image, false, 0, false);
        }

        /// <param name="isResource">true when message and caption are keys of StringResource</param>
        public static MessageBoxResult ShowDialog(string message, string caption, MessageBoxButton button, bool isResource)
        {
            return Show(message, caption, button, MessageBoxImage.None, isResource, 0, false);
        }

        /// <param name="isResource">true when message and caption are keys of StringResource</param>
        public static MessageBoxResult ShowDialog(string message, string caption, MessageBoxButton button, MessageBoxImage image, bool isResource)
        {
            return Show(message, caption, button, image, isResource, 0, false);
        }

        /// <summary>
        /// A notice that closes itself after the seconds given (or on OK).
        /// </summary>
        /// <param name="isResource">true when message and caption are keys of StringResource</param>
        public static MessageBoxResult ShowDialog(string message, string caption, double seconds, bool isResource)
        {
            return Show(message, caption, MessageBoxButton.OK, MessageBoxImage.None, isResource, seconds, false);
        }

        /// <summary>
        /// A message box on top of every window; message and caption are shown as given.
        /// </summary>
        public static MessageBoxResult EmergencyShowDialog(string message, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage? image = null)
        {
            return Show(message, caption, button, image ?? MessageBoxImage.None, false, 0, true);
        }
        #endregion

        #region Method
        private static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image, bool isResource, double seconds, bool isEmergency)
        {
            try
            {
                if (isResource)
                {
                    message = string.IsNullOrEmpty(message) ? message : StringResource.Handle.FindResource(message);
                    caption = string.IsNullOrEmpty(caption) ? caption : StringResource.Handle.FindResource(caption);
                }

                MessageBoxView view = new MessageBoxView(message, caption, button, image);

                if (isEmergency)
                {
                    view.Topmost = true;
                }
                else if (_ownerWindow != null && _ownerWindow.IsLoaded && _ownerWindow.IsVisible)
                {
                    view.Owner = _ownerWindow;
                    view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                if (seconds > 0)
                {
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(seconds);
                    timer.Tick += new EventHandler((sender, e) =>
                    {
                        timer.Stop();
                        view.Close();
                    });
                    view.Closed += new EventHandler((sender, e) =>
                    {
                        timer.Stop();
                    });
                    timer.Start();
                }

                view.ShowDialog();

                return view.Result;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return MessageBoxResult.None;
        }
        #endregion
    }
}
