namespace Ray.Aproject.ImageViewModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Brush colour and line thickness panel for overlays. The main window sets its view model
    /// (ObjectConfigurationViewModel).
    /// </summary>
    public partial class ObjectConfigurationView : UserControl
    {
        public ObjectConfigurationView()
        {
            InitializeComponent();
        }
    }
}
