/*
 * Dialog for picking a technic library entry: confirming copies the hosted page's selected layer
 * parameters into LayerParams and closes the window.
 */
using System.Windows;
using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    /// <summary>
    ///     SelectPage.xaml 的交互逻辑
    /// </summary>
    public partial class SelectPage : Window
    {
        public SelectPage()
        {
            InitializeComponent();

            Icon = Application.Current.MainWindow.Icon;
            Owner = UIHelper.GetOwnerWindow();
        }

        public string LayerParams { get; set; }

        private void TechnicLibraryPage_OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // This is null if Content is not a TechnicLibraryPage. DialogResult is left unset, so
            // callers read LayerParams instead.
            this.LayerParams = (this.Content as TechnicLibraryPage)?.SelectedLayerParams;
            this.Close();
        }
    }
}
