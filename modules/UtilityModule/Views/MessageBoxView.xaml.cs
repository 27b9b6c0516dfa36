/*
 * Builds a dialog from a caption, a message, a system icon and a button set, and records which
 * button closed it. The constructor creates the buttons at run time in the panel from the markup,
 * each carrying its MessageBoxResult in Tag. A click copies that Tag to Result and closes the
 * window, so the caller reads Result after ShowDialog however the window closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Ray.Aproject.LogModule;

namespace Ray.Aproject.UtilityModule.Views
{
    /// <summary>
    /// The dialog window of UtilMessageBox: the message, the image and the buttons asked for;
    /// Result is the button chosen.
    /// </summary>
    internal partial class MessageBoxView : WindowBase
    {
        #region Field
        private MessageBoxResult _result;
        #endregion

        #region 생성자
        public MessageBoxView(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            InitializeComponent();

            // An error while filling the window is logged, leaving it with whatever was set up to
            // that point.
            try
            {
                // A null caption or message shows as empty text rather than failing.
                this.Title = caption ?? string.Empty;
                this.MessageText.Text = message ?? string.Empty;
                SetImage(image);

                // Closing the window without a button gives what the Windows message box gives:
                // Cancel where there is one, otherwise No or OK.
                switch (button)
                {
                    case MessageBoxButton.OKCancel:
                        // IsDefault marks the button that Enter presses and IsCancel the one
                        // Escape presses, so here Enter gives OK and Escape gives Cancel.
                        AddButton("OK", MessageBoxResult.OK, true, false);
                        AddButton("Cancel", MessageBoxResult.Cancel, false, true);
                        _result = MessageBoxResult.Cancel;
                        break;
                    case MessageBoxButton.YesNo:
                        AddButton("Yes", MessageBoxResult.Yes, true, false);
                        AddButton("No", MessageBoxResult.No, false, true);
                        _result = MessageBoxResult.No;
                        break;
                    case MessageBoxButton.YesNoCancel:
                        AddButton("Yes", MessageBoxResult.Yes, true, false);
                        // No is neither default nor cancel, so Escape goes to Cancel.
                        AddButton("No", MessageBoxResult.No, false, false);
                        AddButton("Cancel", MessageBoxResult.Cancel, false, true);
                        _result = MessageBoxResult.Cancel;
                        break;
                    case MessageBoxButton.OK:
                    // Any other value, such as an undefined number, falls back to one OK button.
                    default:
                        // The single OK button answers both Enter and Escape.
                        AddButton("OK", MessageBoxResult.OK, true, true);
                        _result = MessageBoxResult.OK;
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Property
        public MessageBoxResult Result
        {
            get
            {
                return _result;
            }
        }
        #endregion

        #region Method
        private void AddButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            Button button = new Button();
            button.Content = text;
            button.Tag = result;
            button.MinWidth = 80;
            button.Margin = new Thickness(8, 0, 0, 0);
            button.IsDefault = isDefault;
            button.IsCancel = isCancel;
            button.Click += new RoutedEventHandler(OnButtonClick);

            this.ButtonPanel.Children.Add(button);
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag set in AddButton holds the result, so one handler serves every button.
                _result = (MessageBoxResult)((Button)sender).Tag;
                this.Close();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Shows Windows' own icon for the image; None shows none.
        /// </summary>
        private void SetImage(MessageBoxImage image)
        {
            System.Drawing.Icon icon = null;

            // Error, Stop and Hand share one value in MessageBoxImage, as do Warning with
            // Exclamation and Information with Asterisk, so these four cases cover every named
            // image.
            switch (image)
            {
                case MessageBoxImage.Hand:
                    icon = System.Drawing.SystemIcons.Hand;
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxImage.Exclamation:
                    icon = System.Drawing.SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Asterisk:
                    icon = System.Drawing.SystemIcons.Asterisk;
                    break;
            }

            // With no icon, the image keeps the visibility set in the markup.
            if (icon != null)
            {
                // Turns the icon handle into a WPF bitmap of the whole icon, since Int32Rect.Empty
                // takes the full image.
                this.MessageImage.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                this.MessageImage.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
