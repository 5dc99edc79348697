/*
 * Dialog window hosting the technic info entry page; its close handler reports a true dialog
 * result to whichever window contains it.
 */
using System.Windows;
using System.Data.SQLite;
using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    /// <summary>
    ///  WriteTechnicInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class WriteTechnicInfoPage : Window
    {
        public WriteTechnicInfoPage()
        {
            InitializeComponent();
            Icon = Application.Current.MainWindow.Icon;
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                // ManagerPage continues to the layer parameter dialog only when this result is
                // true.
                window.DialogResult = true;
                window.Close();
            }
        }
    }
}
