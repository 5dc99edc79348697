using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TechnicLibraryManager
{
    /// <summary>
    /// MaterialManageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialManageDialog : Window
    {
        private readonly ObservableCollection<MaterialInfo> materials;

        public MaterialManageDialog()
        {
            InitializeComponent();

            Icon = Application.Current.MainWindow.Icon;

            var infos = new List<MaterialInfo>();
            MaterialHelper.ReadInfos(infos);
            materials = new ObservableCollection<MaterialInfo>(infos);
            dgrdMaterial.ItemsSource = materials;
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // A row being edited is committed first, so its text is saved too.
            dgrdMaterial.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);

            // Rows with a blank name are not kept.
            MaterialHelper.SaveInfos(materials.Where(m => !string.IsNullOrWhiteSpace(m.MaterialName)).ToList());
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
