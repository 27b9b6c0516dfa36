/*
 * Code-behind for a message box window derived from WindowBase; its constructor only loads the
 * markup-defined components.
 */
using System.Windows;
using System.Windows.Controls;
using Ray.Aproject.SmartDent.ViewModels;
using Ray.Aproject.UtilityModule;
using System.Windows.Controls.Primitives;

namespace Ray.Aproject.SmartDent
{ 
    public partial class MessageBox : WindowBase
    {
        public MessageBox()
        {
            this.InitializeComponent();            
        }
    }
}
