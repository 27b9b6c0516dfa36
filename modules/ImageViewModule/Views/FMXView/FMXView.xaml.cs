using System.Windows.Controls;

namespace Ray.Aproject.ImageViewModule.Views.FMXView
{
    /// <summary>
    /// The FMX view; its XAML creates its FMXViewModel.
    /// </summary>
    public partial class FMXView : UserControl
    {
        public FMXView()
        {
            InitializeComponent();
        }
    }
}
