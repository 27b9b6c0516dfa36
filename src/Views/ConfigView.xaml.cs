using System;
using System.Windows.Controls;

namespace Ray.Aproject.SmartDent.Views
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView : UserControl
    {
        public ConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the password box directly, because its Password is not exposed for
        /// binding.
        /// </summary>
        public String Password
        {
            get { return _password.Password.ToString(); }
            set { _password.Password = value; }
        }
    }
}
