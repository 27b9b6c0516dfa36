namespace Ray.Aproject.ImageViewModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Implant selection panel. Its view model (ImplantSelectingViewModel) is set by the main
    /// window model.
    /// </summary>
    public partial class ImplantSelectingView : UserControl
    {
        public ImplantSelectingView()
        {
            InitializeComponent();
        }
    }
}
