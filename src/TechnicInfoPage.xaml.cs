/*
 * Code-behind for a WPF form that edits one process record: laser power, material, thickness,
 * process type, cut gas, nozzle type, nozzle diameter and remark. On initialization it fills the
 * material, gas and nozzle lists. The host then sets TechnicInfo (a "Key=value;" string) and
 * TriggerAction, and changes RefreshRandomNumber; the change callback parses the string into the
 * controls and applies the action's enabling rule, so the other two must be set first. Numeric
 * boxes are checked when they lose focus and reset to fallback values, unless escPressed asks the
 * next check to be skipped. Confirm checks material and nozzle type, copies the eight field texts
 * into TechnicInfoDic and raises the bubbling ConfirmClick for the host, while Cancel closes the
 * window with a false result.
 */
using System.Windows;
using System.Windows.Controls;
using Bravevia.Laser.CommonControls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace TechnicLibraryManager
{
    /// <summary>
    /// 工艺信息编辑页面
    /// </summary>
    public partial class TechnicInfoPage : UserControl
    {
        /// <summary>
        /// Read by SetCtrlAvailability during a refresh; the default 0 and any value other than 3
        /// leave every control as it is.
        /// </summary>
        private static readonly DependencyProperty TriggerActionProperty = DependencyProperty.Register("TriggerAction", typeof(int), typeof(TechnicInfoPage), new PropertyMetadata(0));
        /// <summary>
        /// Has no default value, so the host must assign a string before the first refresh, because
        /// the refresh parses it.
        /// </summary>
        private static readonly DependencyProperty TechnicInfoProperty = DependencyProperty.Register("TechnicInfo", typeof(string), typeof(TechnicInfoPage));
        /// <summary>
        /// WPF calls RefreshPage only when the value actually changes, so the host must assign a
        /// number different from the current one to force a reload.
        /// </summary>
        private static readonly DependencyProperty RefreshRandomNumberProperty = DependencyProperty.Register("RefreshRandomNumber", typeof(int), typeof(TechnicInfoPage), new PropertyMetadata(0, RefreshPage));

        /// <summary>
        /// Dash-separated gas names, replaced by the constructor argument; the default splits into
        /// three entries.
        /// </summary>
        private readonly string gasInfos = "Air-N2-O2";
        private List<string> gasList;
        private ObservableCollection<string> materialList = new ObservableCollection<string>();
        private List<NozzleCategory> nozzleCategories = new List<NozzleCategory>();
        private List<NozzleInfo> nozzleInfos = new List<NozzleInfo>();
        /// <summary>
        /// Keyed by NozzleType; each list is sorted by ascending diameter. Filled once in
        /// InitNozzleInfos and read by CboJetType_SelectionChanged to feed the diameter box.
        /// </summary>
        private Dictionary<string, List<NozzleInfo>> nozzleInfoCollection = new Dictionary<string, List<NozzleInfo>>();
        /// <summary>
        /// Set by the Escape key or by closing the window without a true result. The next numeric
        /// LostFocus handler clears it and skips its validation.
        /// </summary>
        private bool escPressed = false;

        public TechnicInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing "Air-N2", for example, rebuilds the gas box with two entries and selects Air.
        /// </summary>
        public TechnicInfoPage(string gasInfos) : this()
        {
            this.gasInfos = gasInfos;
            // InitializeComponent has already filled the gas list from the default.
            UpdateGasInfos();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Returning before base.OnInitialized means the designer neither raises Initialized
            // nor reads any data files.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            base.OnInitialized(e);

            UpdateMaterialSource();
            UpdateGasInfos();
            InitNozzleInfos();

            cboMaterial.ItemsSource = materialList;
            if (materialList.Count > 0)
                cboMaterial.SelectedIndex = 0;

            Loaded += OnLoaded;
        }

        /// <summary>
        /// string.Split always returns at least one element, so the box is always reassigned and
        /// its first entry selected; an empty string yields a single empty entry.
        /// </summary>
        private void UpdateGasInfos()
        {
            gasList = gasInfos.Split('-').ToList();
            if (gasList.Count > 0)
            {
                cboCutGas.ItemsSource = gasList;
                cboCutGas.SelectedIndex = 0;
            }
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // Unsubscribing first makes later Loaded events leave the Closing subscription count
            // at one.
            Loaded -= OnLoaded;

            // Done on Loaded rather than during initialization because the control only belongs to
            // a window once it is in the visual tree.
            var window = Window.GetWindow(this.Parent);
            window.Closing += TechnicInfoPage_Closing;
        }

        private void TechnicInfoPage_Closing(object sender, CancelEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.Closing -= TechnicInfoPage_Closing;

            // A cancel, or a close without confirming, leaves DialogResult false or null. The flag
            // then stops a LostFocus raised by the closing window from showing validation
            // messages.
            if (!window.DialogResult.HasValue || !window.DialogResult.Value)
                escPressed = true;
        }       

        /// <summary>
        /// 初始化喷嘴信息
        /// </summary>
        private void InitNozzleInfos()
        {
            // The defaults are added when ReadInfos reports failure or fills nothing. On a failed
            // read that still added entries, the defaults are appended after them.
            if (!NozzleHelper.ReadInfos(nozzleInfos) || nozzleInfos.Count == 0)
            {
                nozzleInfos.Add(new NozzleInfo { Name = Localizer.LS("UI.SingleJet", "单层"), NozzleDiameter = 1.0, NozzleType = "S" });
                nozzleInfos.Add(new NozzleInfo { Name = Localizer.LS("UI.DoubleJet", "双层"), NozzleDiameter = 1.0, NozzleType = "D" });
            }

            // GroupBy keeps first-appearance order, giving one category per distinct NozzleType,
            // named after its first nozzle. For S 1.5, D 1.0, S 1.0 this gives categories S (the
            // 1.5 nozzle's name) and D.
            foreach (IGrouping<string, NozzleInfo> group in nozzleInfos.GroupBy(x => x.NozzleType))
            {
                nozzleCategories.Add(new NozzleCategory { NozzleType = group.Key, Name = group.First().Name });
            }

            foreach (IGrouping<string, NozzleInfo> group in nozzleInfos.GroupBy(x => x.NozzleType))
            {
                if (!nozzleInfoCollection.ContainsKey(group.Key)) nozzleInfoCollection.Add(group.Key, new List<NozzleInfo>());
                // Continuing that example, the S list becomes [1.0, 1.5] and the D list [1.0]. The
                // first diameter shown for a type is therefore the smallest.
                group.ToList().OrderBy(n => n.NozzleDiameter).ToList().ForEach(n =>
                {
                    this.nozzleInfoCollection[group.Key].Add(n);
                });
            }

            // Selecting index 0 here lets CboJetType_SelectionChanged fill the diameter list for
            // the first type.
            cboJetType.ItemsSource = nozzleCategories;
            if (nozzleCategories.Count > 0)
                cboJetType.SelectedIndex = 0;
        }

        /// <summary>
        /// 更新材料源
        /// </summary>
        private void UpdateMaterialSource()
        {
            // The collection already bound to cboMaterial is refilled in place, so the box updates
            // without reassigning ItemsSource. A failed or empty read leaves it empty.
            materialList.Clear();
            List<MaterialInfo> infoList = new List<MaterialInfo>();
            if (MaterialHelper.ReadInfos(infoList))
            {
                if (infoList.Count > 0)
                    infoList.ForEach(o => materialList.Add(o.MaterialName));
            }
        }

        /// <summary>
        /// 操作类型（0查询 1新建 2修改 3删除）
        /// </summary>
        public int TriggerAction
        {
            get { return (int)GetValue(TriggerActionProperty); }
            set { SetValue(TriggerActionProperty, value); }
        }

        /// <summary>
        /// 工艺信息
        /// </summary>
        public string TechnicInfo
        {
            // Calls ToString on the stored object, so the getter relies on a string having been
            // assigned.
            get { return GetValue(TechnicInfoProperty).ToString(); }
            set { SetValue(TechnicInfoProperty, value); }
        }

        /// <summary>
        /// 刷新数据源随机数
        /// </summary>
        public int RefreshRandomNumber
        {
            get { return (int)GetValue(RefreshRandomNumberProperty); }
            set { SetValue(RefreshRandomNumberProperty, value); }
        }

        /// <summary>
        /// 刷新页面
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void RefreshPage(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TechnicInfoPage technicInfoPage = d as TechnicInfoPage;
            if (technicInfoPage == null)
                return;

            // Availability is applied even when the string fails to parse, in which case
            // SetCtrlDisplayInfo changes nothing.
            SetCtrlDisplayInfo(technicInfoPage);
            SetCtrlAvailability(technicInfoPage);
        }

        /// <summary>
        /// 设置控件显示信息
        /// </summary>
        /// <param name="technicInfoPage"></param>
        private static void SetCtrlDisplayInfo(TechnicInfoPage technicInfoPage)
        {
            string[] param = ParseTechnicInfo(technicInfoPage.TechnicInfo);

            if (param == null)
                return;

            // An empty value keeps whatever power is already shown.
            technicInfoPage.txtLaserPower.Text = param[0] == string.Empty ? technicInfoPage.txtLaserPower.Text : param[0];

            // Matching is by exact text. A value found in no item leaves the previous selection in
            // place.
            UpdateComboBoxSelectedIndex(technicInfoPage.cboMaterial, param[1]);//设置材料索引

            double thickness = 0;
            // A value that fails to parse leaves thickness at 0. The stored value is taken as
            // millimetres and shown in the current unit system; the shown value, used when the
            // field is empty, is in that unit already and goes back to millimetres first.
            double.TryParse(param[2] == string.Empty ? technicInfoPage.txtMaterialThickness.Text : param[2], out thickness);
            if (param[2] == string.Empty)
                thickness = UnitService.SLUToMetric(thickness, "mm");
            technicInfoPage.txtMaterialThickness.Text = UnitService.MetricToSLU_Str(thickness, "mm");

            UpdateComboBoxSelectedIndex(technicInfoPage.cboProcessType, param[3]);//设置加工类型索引

            UpdateComboBoxSelectedIndex(technicInfoPage.cboCutGas, param[4]);//设置切割气体索引

            // The jet type goes before the diameter because a type change repopulates
            // cboJetDiameter and selects its first entry, which the diameter step then overwrites.
            if (!string.IsNullOrEmpty(param[5]))
                technicInfoPage.cboJetType.Text = param[5];

            double diameter = 0;//枪头孔径不能为空
            // The diameter is always rewritten through the unit conversion, so an unparsable
            // value shows as 0. An empty field keeps the shown value, which is in display units.
            double.TryParse(string.IsNullOrEmpty(param[6]) ? technicInfoPage.cboJetDiameter.Text : param[6], out diameter);
            if (string.IsNullOrEmpty(param[6]))
                diameter = UnitService.SLUToMetric(diameter, "mm");
            technicInfoPage.cboJetDiameter.Text = UnitService.MetricToSLU_Str(diameter, "mm");//设置喷嘴孔径信息

            // The remark is always overwritten, even with an empty value.
            technicInfoPage.txtRemark.Text = param[7];
        }

        /// <summary>
        /// 设置控件可用性
        /// </summary>
        /// <param name="technicInfoPage"></param>
        private static void SetCtrlAvailability(TechnicInfoPage technicInfoPage)
        {
            // Nothing here enables a control, so boxes disabled for action 3 stay disabled if a
            // later refresh uses another action.
            switch (technicInfoPage.TriggerAction)
            {
                case 1: //添加、修改
                case 2:
                    break;
                case 3:
                    technicInfoPage.txtMaterialThickness.IsEnabled = false;//材料厚度
                    technicInfoPage.txtLaserPower.IsEnabled = false;//激光器功率
                    break;
            }
        }

        /// <summary>
        /// 解析工艺信息
        /// </summary>
        /// <param name="technicInfoStr">工艺信息字符串</param>
        /// <returns></returns>
        private static string[] ParseTechnicInfo(string technicInfoStr)
        {
            // Keys must appear in this exact order and case, each value ending with ';'. Leading
            // spaces are consumed by \s*, but the greedy group keeps trailing ones: "LaserPower=
            // 500 ;" yields "500 ".
            string pattern = @"LaserPower\s*=\s*([\s\S]*)\s*;\s*Material\s*=\s*([\s\S]*)\s*;\s*MaterialThickness\s*=\s*([\s\S]*)\s*;\s*ProcessType\s*=\s*([\s\S]*)\s*;" +
                @"\s*CutGas\s*=\s*([\s\S]*)\s*;\s*JetType\s*=\s*([\s\S]*)\s*;\s*JetDiameter\s*=\s*([\s\S]*)\s*;\s*Remark\s*=\s*([\s\S]*)\s*;";
            Regex regex = new Regex(pattern);
            string[] arr = new string[8];
            // Null tells SetCtrlDisplayInfo to leave the controls untouched. A missing field value
            // comes back as string.Empty, which is what that method tests for.
            if (!Regex.IsMatch(technicInfoStr, pattern))
                arr = null;
            else
            {
                // Each further match overwrites all eight entries, so with several matches the
                // last one wins.
                for (Match match = regex.Match(technicInfoStr); match.Success; match = match.NextMatch())
                {
                    for (int index = 1; index <= 8; index++)
                        arr[index - 1] = match.Groups[index].Value;
                }
            }
            return arr;
        }

        /// <summary>
        /// 更新组合框选中项
        /// </summary>
        /// <param name="cmb">组合框</param>
        /// <param name="content">值</param>
        private static void UpdateComboBoxSelectedIndex(ComboBox cmb, string content)
        {
            for (int index = 0; index < cmb.Items.Count; index++)
            {
                // Items may be ComboBoxItem elements, compared by Content, or plain bound objects,
                // compared by ToString. The first equal item wins.
                if ((!(cmb.Items[index] is ComboBoxItem) ? cmb.Items[index].ToString() : ((cmb.Items[index] as ComboBoxItem).Content).ToString()) == content)
                {
                    cmb.SelectedIndex = index;
                    break;
                }
            }
        }

        #region 事件

        public event RoutedEventHandler ConfirmClick
        {
            add { AddHandler(ConfirmClickEvent, value); }
            remove { RemoveHandler(ConfirmClickEvent, value); }
        }
        /// <summary>
        /// Bubbling lets a containing window handle ConfirmClick without referencing the page
        /// directly.
        /// </summary>
        public static readonly RoutedEvent ConfirmClickEvent = EventManager.RegisterRoutedEvent("ConfirmClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(TechnicInfoPage));

        protected void OnConfirmClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TechnicInfoPage.ConfirmClickEvent, this);
            RaiseEvent(newEventArgs);
        }

        #endregion

        #region 按钮事件

        /// <summary>
        /// 确定按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The process name is used as the caption of every message box on this page.
            string captionStr = Process.GetCurrentProcess().ProcessName;

            if (string.IsNullOrWhiteSpace(Material))
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.EmptyMaterial", "材料为空，请选择对应材料。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                return;
            }

            if (string.IsNullOrEmpty(JetType))
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.EmptyJetType", "喷嘴为空，请选择对应喷嘴。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                return;
            }

            // A new dictionary is built on each successful confirm, so TechnicInfoDic stays null
            // until then. Keys match the names ParseTechnicInfo expects, and values are the raw
            // control texts, with thickness and diameter in the displayed unit.
            TechnicInfoDic = new Dictionary<object, object>();
            TechnicInfoDic.Add("LaserPower", LaserPower);
            TechnicInfoDic.Add("Material", Material);
            TechnicInfoDic.Add("MaterialThickness", MaterialThickness);
            TechnicInfoDic.Add("ProcessType", ProcessType);
            TechnicInfoDic.Add("CutGas", CutGas);
            TechnicInfoDic.Add("JetType", JetType);
            TechnicInfoDic.Add("JetDiameter", JetDiameter);
            TechnicInfoDic.Add("Remark", Remark);

            // The window is neither closed nor given a DialogResult here; that is left to
            // ConfirmClick handlers.
            OnConfirmClickEvent();
        }

        /// <summary>
        /// 取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                // A false result also makes the Closing handler set escPressed, so the focused box
                // skips validation as the window closes.
                win.DialogResult = false;
                win.Close();
            }
        }
        #endregion

        #region 材料

        /// <summary>
        /// 材料管理点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaterialManageClick(object sender, RoutedEventArgs e)
        {
            var window = UIHelper.GetOwnerWindow();

            var dialog = new MaterialManageDialog
            {
                Owner = window
            };
            // Only a true result reloads the materials. Because the list is cleared and refilled,
            // the previous selection is replaced by the first material.
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                UpdateMaterialSource();
                if (materialList.Count > 0)
                    cboMaterial.SelectedIndex = 0;
            }
        }
        #endregion

        #region 切割信息

        /// <summary>
        /// 孔径更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtJetDiameter_LostFocus(object sender, RoutedEventArgs e)
        {
            // The flag is consumed by whichever numeric box loses focus first.
            if (escPressed)
            {
                escPressed = false;
                return;
            }

            double diameter = 0;
            NumericTextBox txtBox = sender as NumericTextBox;
            string captionStr = Process.GetCurrentProcess().ProcessName;
            if (string.IsNullOrWhiteSpace(txtBox.Text))
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.EmptyDiameter", "孔径值为空，请输入孔径值。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                // Each invalid case resets to 1 mm, converted to the displayed unit.
                txtBox.Text = UnitService.MetricToSLU_Str(1, "mm");
                return;
            }

            // A positive value stays exactly as typed and is not reformatted through the unit
            // conversion.
            if (double.TryParse(txtBox.Text, out diameter))
            {
                if (diameter <= 0)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.InvalidDiameter", "孔径值必须大于0！"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                    txtBox.Text = UnitService.MetricToSLU_Str(1, "mm");
                }
            }
            else
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.ErrorType", "类型不匹配，请输入正确的数值。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                txtBox.Text = UnitService.MetricToSLU_Str(1, "mm");
            }
        }

        /// <summary>
        /// 激光器功率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtLaserPower_LostFocus(object sender, RoutedEventArgs e)
        {
            if (escPressed)
            {
                escPressed = false;
                return;
            }

            double power = 0;
            NumericTextBox txtBox = sender as NumericTextBox;
            string captionStr = Process.GetCurrentProcess().ProcessName;
            if (string.IsNullOrWhiteSpace(txtBox.Text))
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.EmptyPower", "功率值为空，请输入功率值。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                // The power fallback is a plain number with no unit conversion.
                txtBox.Text = "500";
                return;
            }

            if (double.TryParse(txtBox.Text, out power))
            {
                if (power <= 0)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.InvalidLaserPower", "功率值必须大于0！"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                    txtBox.Text = "500";
                    return;
                }
            }
            else
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.ErrorType", "类型不匹配，请输入正确的数值。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                txtBox.Text = "500";
                return;
            }
        }

        /// <summary>
        /// 材料厚度更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtMaterialThickness_LostFocus(object sender, RoutedEventArgs e)
        {
            if (escPressed)
            {
                escPressed = false;
                return;
            }

            double thickness = 0;
            NumericTextBox txtBox = sender as NumericTextBox;
            string captionStr = Process.GetCurrentProcess().ProcessName;
            // The finally block rewrites the box on every path, including the early returns, so
            // invalid input is replaced with the 10 mm fallback, shown in the current unit.
            // thickness is in that unit on every path, so it goes back to millimetres for the
            // shared formatting.
            try
            {
                if (string.IsNullOrWhiteSpace(txtBox.Text))
                {
                    CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.EmptyThickness", "厚度值为空，请输入厚度值。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                    thickness = UnitService.MetricToSLU(10, "mm");
                    return;
                }

                if (double.TryParse(txtBox.Text, out thickness))
                {
                    // The bounds are inclusive, so 0.1 mm and 100 mm converted to the displayed
                    // unit both pass.
                    double minLength = UnitService.MetricToSLU(0.1, "mm");
                    double maxLength = UnitService.MetricToSLU(100.0, "mm");

                    if (thickness < minLength || thickness > maxLength)
                    {
                        CustomMessageBox.ShowOK(string.Format(Localizer.LS("Generic.Check_LE_GE_Unit", "验证失败：输入值应在[{0},{1}]{2}之间"), UnitService.MetricToSLU_Str(0.1, "mm"), UnitService.MetricToSLU_Str(100.0, "mm"), ""), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                        // For example, a value above the converted 100 mm maximum is replaced by
                        // the converted 10 mm, and the finally block then writes it back
                        // formatted.
                        thickness = UnitService.MetricToSLU(10, "mm");
                        return;
                    }
                }
                else
                {
                    CustomMessageBox.ShowOK(Localizer.LS("TechnicInfo.ErrorType", "类型不匹配，请输入正确的数值。"), captionStr, Localizer.LS("UI.Sure", "确定"), "Error");
                    // TryParse has already set thickness to 0, so a fallback is assigned. Only
                    // UnitSystem 1 converts it; any other system uses 10.0 directly.
                    thickness = UnitService.UnitSystem == 1 ? UnitService.MetricToSLU(10, "mm") : 10.0;
                    return;
                }
            }
            finally
            {
                txtBox.Text = UnitService.MetricToSLU_Str(UnitService.SLUToMetric(thickness, "mm"), "mm");
            }
        }
        #endregion

        /// <summary>
        /// Add shortcut keys:Esc,Enter
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The flag makes the LostFocus raised by the focus move below skip validation, so
            // Escape leaves the edited value unchecked.
            if (e.Key == Key.Escape)
            {
                escPressed = true;
            }

            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                // Moving focus to the confirm button makes the edited field lose focus, which runs
                // its validation. Enter does not click the button. The flag is cleared after, in
                // case no numeric box lost focus to consume it.
                BtnConfirm.Focus();
                escPressed = false;
            }
        }

        #region 修改工艺信息

        /// <summary>
        /// 激光器功率
        /// </summary>
        public string LaserPower { get { return txtLaserPower.Text; } }

        /// <summary>
        /// 材料
        /// </summary>
        public string Material { get { return cboMaterial.Text; } }

        /// <summary>
        /// 材料厚度
        /// </summary>
        public string MaterialThickness { get { return txtMaterialThickness.Text; } }

        /// <summary>
        /// 切割类型
        /// </summary>
        public string ProcessType { get { return cboProcessType.Text; } }

        /// <summary>
        /// 切割气体
        /// </summary>
        public string CutGas { get { return cboCutGas.Text; } }

        /// <summary>
        /// 枪头类型
        /// </summary>
        public string JetType { get { return cboJetType.Text; } }

        /// <summary>
        /// 枪头孔径
        /// </summary>
        public string JetDiameter { get { return cboJetDiameter.Text; } }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get { return txtRemark.Text; } }

        private void CboJetType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared or non-category selection, including null, is ignored and leaves the
            // diameter list as it is.
            if (!(cboJetType.SelectedItem is NozzleCategory))
                return;

            NozzleCategory nozzleCategory = cboJetType.SelectedItem as NozzleCategory;

            // A type with no entry in nozzleInfoCollection leaves the diameter box with no items.
            cboJetDiameter.ItemsSource = nozzleInfoCollection.ContainsKey(nozzleCategory.NozzleType) ? nozzleInfoCollection[nozzleCategory.NozzleType] : null;

            // Index 0 is the smallest diameter for the type, because InitNozzleInfos sorted each
            // list.
            if (cboJetDiameter.Items.Count > 0)
                cboJetDiameter.SelectedIndex = 0;
        }

        /// <summary>
        /// 工艺信息字典
        /// </summary>
        public Dictionary<object, object> TechnicInfoDic { get; private set; }
        #endregion
    }
}
