/*
 * Window hosting a technic library page that creates and edits entries. Each action opens
 * LayerParamDialog with a built parameter string, and on confirmation writes through
 * TechnicLibraryManager and sets RefreshSourceData on the hosted TechnicLibraryPage. The colors
 * and gas lists either keep the defaults here or come from the second constructor.
 */
using System.Text;
using System.Windows;
using LayerParam;
using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    /// <summary>
    ///     ManagerPage.xaml 的交互逻辑
    /// </summary>
    public partial class ManagerPage : Window
    {
        private readonly string colors = "15461120-255-65535-16744351-8364031-8126629-8339279";
        private readonly string gasInfos = "Air-N2-O2";

        public ManagerPage()
        {
            InitializeComponent();
            Icon = Application.Current.MainWindow.Icon;
            Owner = UIHelper.GetOwnerWindow();
        }

        /// <summary>
        /// Runs the default constructor first, then replaces the readonly defaults, which C# allows
        /// only inside a constructor.
        /// </summary>
        public ManagerPage(string colors, string gasInfos) : this()
        {
            this.colors = colors;
            this.gasInfos = gasInfos;
        }

        private void TechnicLibraryPage_OnNewClick(object sender, RoutedEventArgs e)
        {
            // Step one collects technic info; anything but a true dialog result cancels the whole
            // creation.
            var writeTechnicInfoPage = new WriteTechnicInfoPage {Owner = this, Content = new TechnicInfoPage(gasInfos)};
            var ret = writeTechnicInfoPage.ShowDialog();
            if (!ret.HasValue || !ret.Value)
            {
                return;
            }

            var technicInfoDic = (writeTechnicInfoPage.Content as TechnicInfoPage)?.TechnicInfoDic;

            var builder = new StringBuilder();
            // Braces are passed as arguments because literal braces in a format string would need
            // escaping. The result reads Params={LayerParams={},EditMode=2,...,Colors=[[colors]]},
            // with empty layer params for a new entry.
            builder.AppendFormat(
                "Params={0}LayerParams={1}{2}{3},EditMode=2,SystemUnit={4},LayerParamIniFilePath=[[{5}]],LayerTechicIniFilePath=[[{6}]],\r\n                  Colors=[[{7}]]{8}","{", "{", string.Empty, "}",
                (int)CoordinateType.MM, "LayerParam.ini", "LayerTechnicDialog.ini", colors, "}");

            var layerParamDialog = new LayerParamDialog(builder.ToString(), technicInfoDic, this);
            layerParamDialog.ShowDialog();

            if (!layerParamDialog.DialogResult.HasValue || !layerParamDialog.DialogResult.Value)
            {
                return;
            }

            // The doubled braces in the interpolation emit literal braces around the dialog's
            // LayerParams, and the list refreshes only if the insert reports success.
            if (TechnicLibraryManager.InsertTechnic($"TechnicLibrary_LayerParams={{{layerParamDialog.LayerParams}}}", technicInfoDic))
            {
                if (this.Content is TechnicLibraryPage)
                    (this.Content as TechnicLibraryPage).RefreshSourceData = true;
            }
        }

        private void TechnicLibraryPage_OnEditClick(object sender, RoutedEventArgs e)
        {
            if (!(this.Content is TechnicLibraryPage))
            {
                return;
            }

            var page = this.Content as TechnicLibraryPage;

            var layerParams = page.SelectedLayerParams;
            var technicMapID = page.SelectedMapID;

            if (string.IsNullOrEmpty(layerParams) || technicMapID == -1)
            {
                return;
            }

            // Keeps what lies between the first opening brace and the last character: for X={a=1},
            // start is 3 and length is 7-3-1=3, giving a=1. With no brace the start is 0 and only
            // the last character is dropped.
            var firstLeftBraceIndex = layerParams.IndexOf('{') + 1;
            var validLength = layerParams.Length - firstLeftBraceIndex - 1;
            layerParams = layerParams.Substring(firstLeftBraceIndex, validLength);

            var builder = new StringBuilder();
            builder.AppendFormat(
                "Params={0}LayerParams={1}{2}{3},EditMode=2,SystemUnit={4},LayerParamIniFilePath=[[{5}]],LayerTechicIniFilePath=[[{6}]],\r\n                  Colors=[[{7}]]{8}","{", "{", layerParams, "}",
                (int)CoordinateType.MM, "LayerParam.ini", "LayerTechnicDialog.ini", colors, "}");

            var layerParamDialog = new LayerParamDialog(builder.ToString(), this);
            layerParamDialog.ShowDialog();

            if (!layerParamDialog.DialogResult.HasValue || !layerParamDialog.DialogResult.Value)
            {
                return;
            }

            layerParams = layerParamDialog.LayerParams;


            if (TechnicLibraryManager.UpdateTechnic(technicMapID, layerParams))
            {
                page.RefreshSourceData = true;
            }
        }
    }
}
