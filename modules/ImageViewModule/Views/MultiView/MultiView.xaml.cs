using System.Windows.Controls;

namespace Ray.Aproject.ImageViewModule.Views.MultiView
{
    /// <summary>
    /// The multi view; its XAML creates its MultiViewModel.
    /// </summary>
    public partial class MultiView : UserControl
    {
        public MultiView()
        {
            InitializeComponent();
        }
    }
}
