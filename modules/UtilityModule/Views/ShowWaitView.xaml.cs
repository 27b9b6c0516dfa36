namespace Ray.Aproject.UtilityModule.Views
{
    /// <summary>
    /// Shown while work runs: its DataContext's ReadyComment over an endless progress bar. The
    /// caller closes it when the work is done.
    /// </summary>
    public partial class ShowWaitView : WindowBase
    {
        public ShowWaitView()
        {
            InitializeComponent();
        }
    }
}
