/*
 * Shows technic records from a database in a WPF DataGrid with per-column value filters, checkbox
 * multi-selection, delete, backup and restore, and routed events (new, edit, confirm, import) for
 * the hosting window to handle. On first Loaded it checks the database password, reads rows
 * through DataTransfer, turns each DataRow into a ViewModel in sourceDatas, and builds
 * originFilterLists, which holds the distinct values of each grid column. A filter button opens a
 * popup that edits a copy of one column's list. Confirming writes the checked states back and
 * installs OnFilterApplied on the default view. The popup and currentFilterPropertyName fields
 * carry state from Filter_Click to the popup handlers, so a popup's handlers act on the column
 * chosen most recently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    public partial class TechnicLibraryPage : UserControl
    {
        //源数据表
        private ObservableCollection<ViewModel> sourceDatas;
        // 是否加载过.
        private bool hasLoaded;

        //原始过滤规则列表
        private Dictionary<string, ObservableCollection<FilterModel>> originFilterLists;
        //当前过滤的属性名称
        private string currentFilterPropertyName = string.Empty;
        // Filter Popup.
        private Popup popup;

        /// <summary>
        /// The grid's ItemsSource is bound once to sourceDatas. Later loads clear and refill that
        /// same collection, so its default collection view, with its sort descriptions and filter,
        /// stays in place across reloads.
        /// </summary>
        public TechnicLibraryPage()
        {
            this.InitializeComponent();
            this.sourceDatas = new ObservableCollection<ViewModel>();
            this.originFilterLists = new Dictionary<string, ObservableCollection<FilterModel>>();
            this.dgrdLayerTechnic.ItemsSource = this.sourceDatas;

            // Loaded can fire again each time the control is re-attached to a visual tree, which
            // is why the handler uses the hasLoaded flag.
            this.Loaded += this.TechnicLibraryLoaded;
        }

        /// <summary>
        /// 数据读取的初始化方法.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">打开命令的参数</param>
        private void TechnicLibraryLoaded(object sender, RoutedEventArgs e)
        {
            // In the designer no database access or styling is attempted.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // Styles are reapplied on every Loaded, before the hasLoaded check, while data loading
            // below runs only on the first Loaded.
            this.SetStyles(this);
            if (this.hasLoaded)
            {
                return;
            }
            // The flag is set before password verification, so a failed check is logged once and
            // not retried by later Loaded events; only the refresh paths load data after that.
            this.hasLoaded = true;
            if (!DataTransfer.GetInstance().VerifyPassword())
            {
                var message = Localizer.LS("TechnicLibraryManager.CannotOpenDb", "文件被加密或者文件不是数据库文件，请解密或删除文件后再使用软件");
                Log.Error(string.Format("{0}:{1}", DataTransfer.GetInstance().DatabaseFullPath, message), "TechnicInfoPage");
                return;
            }
            DataSet ds = null;
            // The narrowed query is used only when FilterSourceData is true and MaterialThickness
            // is nonzero. LaserPower may still be 0 and is passed as is.
            if (this.FilterSourceData && this.MaterialThickness != 0)
            {
                ds = this.GetFilterData(this.LaserPower, this.MaterialThickness);
            }
            else
            {
                ds = this.GetAllData();
            }

            this.LoadSourceDatas(ds);
            this.LoadFilterLists();
        }

        /// <summary>
        /// 启动的窗体.
        /// </summary>
        public Window StartWindow { get; set; }

        /// <summary>
        /// 加载源数据.
        /// </summary>
        /// <param name="ds">数据源</param>
        private void LoadSourceDatas(DataSet ds)
        {
            // Clearing first means a null DataSet, a DataSet without tables or an empty first
            // table leaves the grid empty.
            this.sourceDatas.Clear();
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            // The waiting dialog is owned by the global owner window when started from the technic
            // library, otherwise by StartWindow. Each row is added through Dispatcher.Invoke, so
            // the collection bound to the grid is changed on the control's thread whichever thread
            // runs this callback.
            WaitingDialog.Show(this.StartFromTechnicLibrary ? UIHelper.GetOwnerWindow() : this.StartWindow, () =>
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    ViewModel viewModel = this.GenerateViewModelByRow(row);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.sourceDatas.Add(viewModel);
                    }));
                }
            });

            // The default sort is applied only when the view has no sort descriptions yet, so a
            // sort the user chose by clicking a header survives reloads. The first row is then
            // selected.
            if (this.sourceDatas.Count > 0)
            {
                var cvm = CollectionViewSource.GetDefaultView(this.sourceDatas);
                if (cvm.SortDescriptions.Count <= 0)
                {
                    this.LoadDefaultSortRule(cvm);
                }
                this.dgrdLayerTechnic.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 加载默认排序规则.
        /// </summary>
        /// <param name="collectionView">The collection view.</param>
        private void LoadDefaultSortRule(ICollectionView collectionView)
        {
            // Builds sort descriptions from the columns whose SortDirection is already set, in
            // column order, so the first such column is the primary key. SortDescription is a
            // struct, so each Add stores a copy and reusing one variable is harmless. The current
            // culture governs string comparison.
            if (!collectionView.CanSort)
            {
                return;
            }
            collectionView.SortDescriptions.Clear();
            collectionView.Culture = CultureInfo.CurrentCulture;
            SortDescription sortDescription = new SortDescription();
            foreach (DataGridColumn column in this.dgrdLayerTechnic.Columns)
            {
                if (!string.IsNullOrEmpty(column.SortMemberPath))
                {
                    if (column.SortDirection != null)
                    {
                        sortDescription.PropertyName = column.SortMemberPath;
                        sortDescription.Direction = (ListSortDirection)column.SortDirection;
                        collectionView.SortDescriptions.Add(sortDescription);
                    }
                }
            }
            collectionView.Refresh();
        }

        /// <summary>
        /// 由DataRow生成对应的ViewModel.
        /// </summary>
        /// <param name="row">数据行</param>
        /// <returns></returns>
        private ViewModel GenerateViewModelByRow(DataRow row)
        {
            ViewModel viewModel = new ViewModel();
            int oid = 0;
            // An OID that does not parse leaves 0. LaserPower below likewise falls back to 0.
            int.TryParse(row["OID"].ToString(), out oid);
            viewModel.OID = oid;
            viewModel.IsChecked = false;
            viewModel.ProcessType = row["ProcessType"].ToString();
            viewModel.Material = row["Material"].ToString();
            // Thickness and jet diameter are stored in millimetres. They are converted by
            // UnitService.MetricToSLU and rounded to UnitService.UnitDigits() decimals, so the
            // grid shows them in the unit system UnitService reports.
            viewModel.MaterialThickness = Math.Round(UnitService.MetricToSLU(row["MaterialThickness"], "mm"), UnitService.UnitDigits());
            double laserPower = 0;
            double.TryParse(row["LaserPower"].ToString(), out laserPower);
            viewModel.LaserPower = laserPower;
            viewModel.CutGas = row["CutGas"].ToString();
            viewModel.JetType = row["JetType"].ToString();
            viewModel.JetDiameter = Math.Round(UnitService.MetricToSLU(row["JetDiameter"], "mm"), UnitService.UnitDigits());
            viewModel.Remark = row["Remark"].ToString();
            return viewModel;
        }

        /// <summary>
        /// 获取选中工艺的ID
        /// </summary>
        public int SelectedMapID
        {
            get
            {
                // -1 signals that no row is selected; otherwise the OID of the selected ViewModel
                // is returned.
                if (this.dgrdLayerTechnic.SelectedIndex == -1)
                {
                    return -1;
                }
                return (this.dgrdLayerTechnic.SelectedItem as ViewModel).OID;
            }
        }

        public double LaserPower { get; set; }

        public double MaterialThickness { get; set; }

        /// <summary>
        /// 获取选中图层参数.
        /// </summary>
        public string SelectedLayerParams
        {
            get
            {
                // Queries the database on every read. It returns an empty string when nothing is
                // selected or the technic has no layer rows. For two rows with LayerIndex 0 and 1
                // the result is "SelectedLayerParams = {\r\t\r[0]=p0\r[1]=p1\r}", where p0 and p1
                // are their LayerParams values.
                if (this.dgrdLayerTechnic.SelectedIndex == -1)
                {
                    return string.Empty;
                }
                StringBuilder sb = new StringBuilder();
                var selectedTechnic = this.dgrdLayerTechnic.SelectedItem as ViewModel;

                DataSet selectedLayerParamSet = DataTransfer.GetInstance().GetSelectedLayerTechnics(selectedTechnic.OID);
                if (selectedLayerParamSet == null || selectedLayerParamSet.Tables[0].Rows.Count == 0)
                {
                    return string.Empty;
                }
                sb.Append("SelectedLayerParams = {\r\t");
                for (int i = 0; i < selectedLayerParamSet.Tables[0].Rows.Count; i++)
                {
                    sb.AppendFormat("\r[{0}]={1}", selectedLayerParamSet.Tables[0].Rows[i]["LayerIndex"], selectedLayerParamSet.Tables[0].Rows[i]["LayerParams"]);
                }
                sb.Append("\r}");

                return sb.ToString();
            }
        }

        private DataSet GetAllData()
        {
            return DataTransfer.GetInstance().SelectAllMapData();
        }

        private DataSet GetFilterData(double laserPower, double materialThickness)
        {
            return DataTransfer.GetInstance().SelectFilterMapData(laserPower, materialThickness);
        }

        /// <summary>
        /// The property-changed callback fires only when StartFromTechnicLibrary changes, so the
        /// panels are also set here once XAML has been applied. That covers the default false
        /// value, which never raises the callback.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SetCtrlVisibility(this);
        }

        /// <summary>
        /// 是否从工艺库启动.
        /// </summary>
        public bool StartFromTechnicLibrary
        {
            get { return (bool)GetValue(StartFromTechnicLibraryProperty); }
            set { SetValue(StartFromTechnicLibraryProperty, value); }
        }

        /// <summary>
        /// Defaults to false, which shows the import panel. BootSourceChanged re-evaluates the
        /// panels whenever the value changes.
        /// </summary>
        private static readonly DependencyProperty StartFromTechnicLibraryProperty = DependencyProperty.Register("StartFromTechnicLibrary", typeof(bool), typeof(TechnicLibraryPage), new PropertyMetadata(false, BootSourceChanged));
        private static void BootSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetCtrlVisibility(d as TechnicLibraryPage);
        }

        /// <summary>
        /// 设置控件的显示隐藏. 
        /// </summary>
        /// <param name="technicLibrary">工艺库实例</param>
        private static void SetCtrlVisibility(TechnicLibraryPage technicLibrary)
        {
            // True shows the management panel and hides the import panel; false does the reverse.
            // The two panels are never both visible.
            if (technicLibrary.StartFromTechnicLibrary)
            {
                technicLibrary.stackPanelMainBottom.Visibility = Visibility.Visible;
                technicLibrary.stackPanelImportBottom.Visibility = Visibility.Collapsed;
            }
            else
            {
                technicLibrary.stackPanelMainBottom.Visibility = Visibility.Collapsed;
                technicLibrary.stackPanelImportBottom.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 用于指示刷新界面数据.
        /// </summary>
        public int RefreshDataSourceRandomNumber
        {
            get { return (int)GetValue(RefreshDataSourceRandomNumberProperty); }
            set { SetValue(RefreshDataSourceRandomNumberProperty, value); }
        }

        /// <summary>
        /// Only the change matters: setting a different number triggers a reload, while setting the
        /// same number again raises no callback and does nothing.
        /// </summary>
        private static readonly DependencyProperty RefreshDataSourceRandomNumberProperty =
            DependencyProperty.Register("RefreshDataSourceRandomNumber", typeof(int), typeof(TechnicLibraryPage), new PropertyMetadata(0, RefreshDataSource));
        internal static void RefreshDataSource(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The reload always uses all data, ignoring FilterSourceData. It clears the view
            // filter, rebuilds the filter lists from the fresh rows and unchecks select-all, the
            // same steps as Fresh_Click and RefreshSourceData.
            TechnicLibraryPage control = d as TechnicLibraryPage;
            control.RemoveFilter();
            control.LoadSourceDatas(control.GetAllData());
            control.LoadFilterLists();
            control.chkAll.IsChecked = false;
        }

        /// <summary>
        /// Write-only trigger: true runs the full reload sequence and false is ignored.
        /// </summary>
        public bool RefreshSourceData
        {
            set
            {
                if (value)
                {
                    this.RemoveFilter();
                    this.LoadSourceDatas(this.GetAllData());
                    this.LoadFilterLists();
                    this.chkAll.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// 是否需要将原始数据套过滤器进行过滤.
        /// </summary>
        public bool FilterSourceData { get; set; }
        /// <summary>
        /// 移除过滤.
        /// </summary>
        private void RemoveFilter()
        {
            // An accept-all predicate is installed on the default view instead of a null filter,
            // so every row is shown again. The per-column lists are rebuilt separately by
            // LoadFilterLists.
            ICollectionView itemsCollection = CollectionViewSource.GetDefaultView(dgrdLayerTechnic.ItemsSource);

            if (itemsCollection != null && itemsCollection.CanFilter)
            {
                itemsCollection.Filter = obj =>
                {
                    return true;
                };
            }
        }

        /// <summary>
        /// 刷新数据事件
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void Fresh_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveFilter();
            this.LoadSourceDatas(this.GetAllData());
            this.LoadFilterLists();
            this.chkAll.IsChecked = false;
        }

        /// <summary>
        /// 新建工艺事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            this.OnNewClickEvent();
        }

        /// <summary>
        /// 删除工艺事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // dgrdLayerTechnic.Items reflects the filtered view, so only checked rows that pass
            // the current filter are deleted.
            int[] deleteIDs = this.dgrdLayerTechnic.Items.Cast<ViewModel>().Where(v => v.IsChecked).Select(v => v.OID).ToArray();
            if (deleteIDs.Length == 0)
            {
                CustomMessageBox.ShowOK(Localizer.LS("TechnicLibrary.NoSelectedDeleteTechnics", "没有选中任何工艺，请选择需要删除的工艺！"),
                    Localizer.LS("UI.Tips", "提示"), Localizer.LS("UI.Confirm", "确定"), "Information");
                return;
            }
            // The confirmation dialog uses the running process name as its caption.
            var caption = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            if (CustomMessageBox.ShowOKCancel(Localizer.LS("TechnicLibrary.DeleteTechnics", "确定删除选中工艺？"),
                caption, Localizer.LS("UI.Confirm", "确定"), Localizer.LS("UI.Cancel", "取消"), "Question") != MessageBoxResult.OK)
            {
                return;
            }
            // res is assigned inside the waiting-dialog callback. A result of -1 from
            // DeleteTechnics is treated as failure and leaves the grid untouched.
            int res = 0;
            WaitingDialog.Show(UIHelper.GetOwnerWindow(), () =>
            {
                res = DataTransfer.GetInstance().DeleteTechnics(deleteIDs);
            });

            if (res != -1)
            {
                // Reloading refills the grid but keeps the current view filter and filter lists.
                // Select-all is cleared only when no rows remain visible.
                this.LoadSourceDatas(this.GetAllData());
                this.chkAll.IsChecked = this.dgrdLayerTechnic.Items.Count == 0 ? false : this.chkAll.IsChecked;
                Log.Information(Localizer.LS("TechnicLibrary.DeleteTechnicCompleted", "删除工艺成功。"));
            }
        }

        /// <summary>
        /// 修改工艺事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            this.OnEditClickEvent();
        }

        /// <summary>
        /// 备份工艺事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            // As in Delete_Click, only checked rows visible under the current filter are backed
            // up.
            var queryList = this.dgrdLayerTechnic.Items.Cast<ViewModel>().Where(viewModel => viewModel.IsChecked).Select(viewModel => viewModel.OID).ToList();
            if (queryList.Count == 0)
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.NoSelectedTechnic", "当前没有选中工艺！"),
                    Localizer.LS("UI.Tips", "提示"), Localizer.LS("UI.Confirm", "确定"), "Information");
                return;
            }

            string defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            var saveFilePath = this.ChooseSaveFile(Localizer.LS("Technic.BackupTechnics", "工艺备份"), defaultFolder);
            if (saveFilePath == null)
            {
                return;
            }

            // An existing file at the chosen path is deleted first. If deletion fails, the error
            // is logged and the backup still proceeds.
            if (System.IO.File.Exists(saveFilePath))
            {
                try
                {
                    System.IO.File.Delete(saveFilePath);
                }
                catch (Exception ex)
                {
                    Log.Error("Message:" + ex.Message);
                }
            }

            // The selected technics, the material data and the nozzle data are written in that
            // order to the same file path.
            WaitingDialog.Show(UIHelper.GetOwnerWindow(), () =>
            {
                DataTransfer.GetInstance().SaveBackupData(saveFilePath, queryList);
                DataTransfer.GetInstance().BackUpMaterialMaintain(saveFilePath);
                DataTransfer.GetInstance().BackUpNozzleInfo(saveFilePath);
            });

            Log.Information(Localizer.LS("TechnicLibrary.BackUpTechnicCompleted", "备份工艺成功。"));
        }

        private string ChooseSaveFile(string title, string initFolder)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = title;
            // The suggested name is "TechnicsBackUp-" followed by the current date in yyyy-MM-dd
            // form and ".dat". Null is returned when the dialog is cancelled or closed.
            dlg.FileName = string.Format("{0}{1}{2}", "TechnicsBackUp-", DateTime.Now.ToString("yyyy-MM-dd"), ".dat");
            dlg.DefaultExt = ".dat";
            dlg.Filter = "dat File|*.dat";
            dlg.InitialDirectory = initFolder;

            var result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                return dlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// 复原工艺事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            Window ownerWindow = UIHelper.GetOwnerWindow();

            RestoreTechnicDialog dlg = new RestoreTechnicDialog(this) { Owner = ownerWindow };
            dlg.ShowDialog();
        }

        private void ManageMaterial_Click(object sender, RoutedEventArgs e)
        {
            Window ownerWindow = UIHelper.GetOwnerWindow();
            MaterialManageDialog dlg = new MaterialManageDialog() { Owner = ownerWindow };
            dlg.ShowDialog();
        }

        /// <summary>
        /// 确认事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.OnConfirmClickEvent();
        }

        /// <summary>
        /// 导入工艺事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            this.OnImportClickEvent();
        }

        /// <summary>
        /// 取消事件.
        /// </summary>
        /// <param name="sender">用户控件对象</param>
        /// <param name="e">Click命令的参数</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The Cancel button closes whatever window hosts this control.
            Window.GetWindow(this).Close();
        }

        #region NewCommandBinding

        /// <summary>
        /// Each of these routed events bubbles from this control. The page only raises them, and
        /// the host reacts to new, edit, confirm and import.
        /// </summary>
        public static readonly RoutedEvent NewClickEvent = EventManager.RegisterRoutedEvent("NewClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(TechnicLibraryPage));

        public event RoutedEventHandler NewClick
        {
            add { this.AddHandler(NewClickEvent, value); }
            remove { this.RemoveHandler(NewClickEvent, value); }
        }

        protected void OnNewClickEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(NewClickEvent, this);
            this.RaiseEvent(eventArgs);
        }
        #endregion

        #region EditCommandBinding

        public static readonly RoutedEvent EditClickEvent = EventManager.RegisterRoutedEvent("EditClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(TechnicLibraryPage));

        public event RoutedEventHandler EditClick
        {

            add { this.AddHandler(EditClickEvent, value); }
            remove { this.RemoveHandler(EditClickEvent, value); }

        }

        protected void OnEditClickEvent()
        {

            RoutedEventArgs eventArgs = new RoutedEventArgs(EditClickEvent, this);
            this.RaiseEvent(eventArgs);
        }
        #endregion

        #region ConfirmCommandBinding

        public static readonly RoutedEvent ConfirmClickEvent = EventManager.RegisterRoutedEvent("ConfirmClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(TechnicLibraryPage));

        public event RoutedEventHandler ConfirmClick
        {

            add { this.AddHandler(ConfirmClickEvent, value); }
            remove { this.RemoveHandler(ConfirmClickEvent, value); }

        }

        protected void OnConfirmClickEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(ConfirmClickEvent, this);
            this.RaiseEvent(eventArgs);
        }

        #endregion

        #region ImportCommandBinding

        public static readonly RoutedEvent ImportClickEvent = EventManager.RegisterRoutedEvent("ImportClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(TechnicLibraryPage));

        public event RoutedEventHandler ImportClick
        {

            add { this.AddHandler(ImportClickEvent, value); }
            remove { this.RemoveHandler(ImportClickEvent, value); }

        }

        protected void OnImportClickEvent()
        {

            RoutedEventArgs eventArgs = new RoutedEventArgs(ImportClickEvent, this);
            this.RaiseEvent(eventArgs);
        }
        #endregion

        /// <summary>
        /// CheckBox 全选事件 
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="e">命令的参数</param>
        private void ChkAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the header checkbox state to every row currently in the view; rows hidden by
            // the filter keep their state.
            CheckBox checkbox = sender as CheckBox;

            for (int i = 0; i < this.dgrdLayerTechnic.Items.Count; i++)
            {
                //修改列表每行的状态               
                (this.dgrdLayerTechnic.Items[i] as ViewModel).IsChecked = (bool)checkbox.IsChecked;
            }
        }

        /// <summary>
        /// DataGrid的CheckBox的事件
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="e">命令的参数</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Checking a row sets select-all only when no visible row is still unchecked. For
            // example, with three visible rows, checking the third while the other two are checked
            // turns select-all on. Unchecking any row turns select-all off.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsChecked == true)
            {
                var notCheckedRows = this.dgrdLayerTechnic.Items.Cast<ViewModel>().Where(item => !item.IsChecked).ToList();
                this.chkAll.IsChecked = (notCheckedRows.Count == 0);
            }
            else
            {
                this.chkAll.IsChecked = checkBox.IsChecked;
            }
        }

        /// <summary>
        /// Filter按钮点击事件.
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="e">命令的参数</param>
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // Any popup that is still open is closed and dropped first. The button's Tag holds the
            // bound property name that keys originFilterLists. SetStyles skips tagged buttons,
            // which keeps the filter buttons' own style.
            if (this.popup != null)
            {
                this.popup.IsOpen = false;
                this.popup = null;
            }
            string filterPropertyName = (sender as Button).Tag.ToString();
            this.currentFilterPropertyName = filterPropertyName;
            PopupFilterList(sender, filterPropertyName);
        }

        /// <summary>
        /// PopupFilter
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="filterPropertyName">命名</param>
        private void PopupFilterList(object sender, string filterPropertyName)
        {
            // StaysOpen false lets a click outside close the popup without applying anything. The
            // child order matters: the handlers read the data grid as Children[0] of the popup's
            // grid.
            UIElement element = sender as UIElement;
            this.popup = new Popup();
            popup.Opened += this.Popup_Opened;
            popup.PlacementTarget = element;
            popup.Height = 300;
            popup.Width = 230;
            popup.StaysOpen = false;

            // Create grid content of popup.
            var grid = CreatePopupGrid();

            // Create data grid which is showed in popup.
            var dataGrid = CreatePopupDatagrid(filterPropertyName);

            // Create confirm/cancel buttons which showed in popup.
            var cancelBtn = CreatePopupCancelButton();
            var confirmBtn = CreatePopupConfirmButton();

            // Add data grid and buttons into grid panel.
            grid.Children.Add(dataGrid);
            grid.Children.Add(cancelBtn);
            grid.Children.Add(confirmBtn);

            popup.Child = grid;
            popup.IsOpen = true;
        }

        /// <summary>
        /// When the popup opens, the header checkbox is set from the stored list for the current
        /// property: checked only if every entry there is checked.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            var showPopup = sender as Popup;
            if (showPopup == null)
            {
                return;
            }

            var showGrid = showPopup.Child as Grid;
            var showDataGrid = showGrid.Children[0] as DataGrid;
            var showHeaderChk = (showDataGrid.Columns[0] as DataGridCheckBoxColumn).Header as CheckBox;

            var filterModels = this.originFilterLists[this.currentFilterPropertyName].Where(item => !item.IsChecked).ToList();
            if (filterModels.Count == 0)
            {
                showHeaderChk.IsChecked = true;
            }
            else
            {
                showHeaderChk.IsChecked = false;
            }
        }

        /// <summary>
        /// 创建Popup Cancel按钮.
        /// </summary>
        /// <returns>PopupCancel按钮</returns>
        private Button CreatePopupCancelButton()
        {
            // Cancel sits at the right of row 1, under the data grid, and Confirm at the left of
            // the same row. Confirm has TabIndex 0, so it comes first in tab order.
            Button cancelBtn = new Button
            {
                TabIndex = 1,
                IsTabStop = true,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 5, 10, 0),
                Height = 30,
                Width = 80
            };
            Grid.SetRow(cancelBtn, 1);
            cancelBtn.HorizontalAlignment = HorizontalAlignment.Right;
            cancelBtn.Content = Localizer.LS("UI.Cancel", "取消");
            cancelBtn.Click += new RoutedEventHandler(FilterCancelClick);

            return cancelBtn;
        }

        /// <summary>
        /// 创建Popup Confirm按钮
        /// </summary>
        /// <returns></returns>
        private Button CreatePopupConfirmButton()
        {
            Button confirmBtn = new Button
            {
                TabIndex = 0,
                IsTabStop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(10, 5, 0, 0),
                Height = 30,
                Width = 80
            };
            Grid.SetRow(confirmBtn, 1);
            confirmBtn.Content = Localizer.LS("UI.Confirm", "确定");
            confirmBtn.Click += new RoutedEventHandler(FilterConfirmClick);

            return confirmBtn;
        }

        /// <summary>
        /// 创建Popup Datagrid
        /// </summary>
        /// <param name="filterPropertyName">过滤属性名</param>
        /// <returns></returns>
        private DataGrid CreatePopupDatagrid(string filterPropertyName)
        {
            // The name dgrdFilter makes SetStyles leave this grid alone. ItemsSource is a deep
            // copy of the stored list, so ticking entries changes nothing until Confirm writes the
            // copy back. Cancel, or closing the popup, discards it.
            DataGrid datagrid = new DataGrid();

            datagrid.Style = this.FindResource("FilterDataGridStyle") as Style;
            datagrid.ColumnHeaderStyle = this.FindResource("FilterDataGridColumHeaderStyle") as Style;

            // CheckBox Column.
            DataGridCheckBoxColumn checkBoxCol = new DataGridCheckBoxColumn();
            checkBoxCol.Width = 25;
            CheckBox header = new CheckBox
            {
                Name = "chkSelectAll",
                Style = this.FindResource("FilterHeaderCheckStyle") as Style
            };
            checkBoxCol.Header = header;

            checkBoxCol.ElementStyle = this.TryFindResource("FilterCheckStyle") as Style;
            // DataGrid text column.
            DataGridTextColumn textColumn = new DataGridTextColumn();
            textColumn.Width = 195;
            TextBlock tb = new TextBlock()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Text = Localizer.LS("TechnicLibrary.SelectAll", "(全选)"),
                Foreground = this.FindResource("NormalForeground") as Brush
            };
            textColumn.Header = tb;

            textColumn.ElementStyle = this.FindResource("FilterTextStyle") as Style;
            textColumn.CellStyle = this.FindResource("FilterCellStyle") as Style;

            datagrid.Columns.Add(checkBoxCol);
            datagrid.Columns.Add(textColumn);

            datagrid.Name = "dgrdFilter";
            datagrid.ItemsSource = GetDeepCopyCollection(this.originFilterLists[filterPropertyName]);
            Grid.SetRow(datagrid, 0);
            return datagrid;
        }

        /// <summary>
        /// CheckBox_ALL的事件
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="e">命令的参数</param>
        private void CheckBoxSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // The header checkbox sets every entry in the open popup's grid to its own state.
            if (this.popup == null)
            {
                return;
            }
            bool isChecked = (sender as CheckBox).IsChecked == true;
            var currentGrid = this.popup.Child as Grid;
            var currentDataGrid = currentGrid.Children[0] as DataGrid;
            foreach (var item in currentDataGrid.Items)
            {
                (item as FilterModel).IsChecked = isChecked;
            }
        }

        /// <summary>
        /// CheckBox的CheckBox_Click事件
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="e">命令的参数</param>
        private void FilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // After an entry is toggled, the header is checked only if every entry in the popup is
            // checked. The first unchecked entry found clears it and stops the scan.
            if (this.popup == null)
            {
                return;
            }
            CheckBox currentCheckBox = sender as CheckBox;
            var currentGrid = this.popup.Child as Grid;
            var currentDataGrid = currentGrid.Children[0] as DataGrid;
            var currentHeader = (currentDataGrid.Columns[0] as DataGridCheckBoxColumn).Header as CheckBox;
            if (currentCheckBox.IsChecked == true)
            {
                foreach (var item in currentDataGrid.Items)
                {
                    if (!(item as FilterModel).IsChecked)
                    {
                        currentHeader.IsChecked = false;
                        return;
                    }
                }
                currentHeader.IsChecked = true;
            }
            else
            {
                currentHeader.IsChecked = false;
            }
        }

        /// <summary>
        /// Row 0 holds the value list and row 1 the buttons. Both rows are Auto height inside the
        /// fixed 300 by 230 size.
        /// </summary>
        private Grid CreatePopupGrid()
        {
            Grid grid = new Grid();

            grid.Height = 300;
            grid.Width = 230;
            grid.Background = this.FindResource("PopupBackground") as Brush;
            grid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });

            return grid;
        }

        /// <summary>
        /// 加载过滤属性对应的属性值列表.
        /// </summary>
        private void LoadFilterLists()
        {
            // Rebuilt from the rows in the grid's view, keyed by each column's binding path, which
            // is the same key that filter buttons pass through Tag.
            this.originFilterLists.Clear();
            // Starts at column index 1, the first column after the check box column; every
            // column from there on has a filter button.
            for (int index = 1; index < this.dgrdLayerTechnic.Columns.Count; index++)
            {
                // Every column from index 1 must be a DataGridTextColumn with a Binding. Otherwise
                // the cast yields null and this line throws.
                string propertyName = ((this.dgrdLayerTechnic.Columns[index] as DataGridTextColumn).Binding as Binding).Path.Path;

                List<FilterModel> itemModels = new List<FilterModel>();

                foreach (var item in this.dgrdLayerTechnic.Items)
                {
                    // The value is read by reflection from a non-public instance field whose name
                    // is the binding path with a lower-case first letter; for example, path
                    // ProcessType reads field processType. The ViewModel must have such a field
                    // for every filtered column.
                    string value = item.GetType().GetField(this.ConvertInitialChar(propertyName), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(item).ToString();
                    itemModels.Add(new FilterModel { IsChecked = true, Content = value });
                }

                ObservableCollection<FilterModel> sourceFilterList = new ObservableCollection<FilterModel>();
                if (itemModels.Count > 0)
                {
                    // Entries are de-duplicated on OriginContent, keeping the first of each value
                    // in first-seen order, and all start checked. For example, Material values
                    // Steel, Al, Steel give the list Steel, Al.
                    sourceFilterList = new ObservableCollection<FilterModel>(itemModels.GroupBy(x => x.OriginContent).Select(y => y.First()).ToList());
                }

                // With no rows the list stays empty, and OnFilterApplied then rejects every row
                // for that column.
                this.originFilterLists.Add(propertyName, sourceFilterList);
            }
        }

        /// <summary>
        /// 将大写Char转化为小写
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <returns></returns>
        private string ConvertInitialChar(string propertyName)
        {
            // Lower-cases the first character and keeps the rest; for example, "LaserPower"
            // becomes "laserPower". A non-empty name is required, since Substring(0, 1) throws on
            // an empty string.
            return propertyName.Substring(0, 1).ToLower() + propertyName.Substring(1, propertyName.Length - 1);
        }

        /// <summary>
        /// 过滤确认事件.
        /// </summary>
        /// <param name="sender">控件对象</param>
        /// <param name="e">命令的参数</param>
        private void FilterConfirmClick(object sender, RoutedEventArgs e)
        {
            //应用过滤规则.
            this.UpdateDatasource();
            // The predicate checks every column's list, so confirming one column keeps the choices
            // already made in the others. The first visible row is then selected.
            ICollectionView itemsCollection = CollectionViewSource.GetDefaultView(dgrdLayerTechnic.ItemsSource);

            if (itemsCollection != null && itemsCollection.CanFilter)
            {
                //过滤规则附件.
                itemsCollection.Filter = this.OnFilterApplied;
            }

            if (this.popup != null)
            {
                this.popup.IsOpen = false;
            }
            if (this.dgrdLayerTechnic.Items.Count > 0)
            {
                this.dgrdLayerTechnic.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 保存过滤条件.
        /// </summary>
        private void UpdateDatasource()
        {
            // Replaces the stored list for the current property with the popup's entries. Only
            // IsChecked and OriginContent are carried over, because those are the two fields
            // OnFilterApplied reads.
            if (this.popup == null)
            {
                return;
            }
            var currentGrid = this.popup.Child as Grid;
            var currentDataGrid = currentGrid.Children[0] as DataGrid;
            ObservableCollection<FilterModel> updateDatasource = new ObservableCollection<FilterModel>();
            foreach (FilterModel model in currentDataGrid.Items)
            {
                // OriginContent is copied, not Content, so a blank entry still matches blank values.
                updateDatasource.Add(new FilterModel { IsChecked = model.IsChecked, OriginContent = model.OriginContent });
            }
            this.originFilterLists[this.currentFilterPropertyName] = updateDatasource;
        }

        /// <summary>
        /// New FilterModel objects are created, so changes made in the popup do not reach the
        /// stored list until UpdateDatasource.
        /// </summary>
        private ObservableCollection<FilterModel> GetDeepCopyCollection(ObservableCollection<FilterModel> collection)
        {
            var deepCopyCollection = new ObservableCollection<FilterModel>();
            foreach (var item in collection)
            {
                deepCopyCollection.Add(new FilterModel { IsChecked = item.IsChecked, Content = item.Content, OriginContent = item.OriginContent });
            }
            return deepCopyCollection;
        }

        /// <summary>
        /// 过滤取消事件
        /// </summary>
        /// <param name="sender">控件事件</param>
        /// <param name="e">命名的参数</param>
        private void FilterCancelClick(object sender, RoutedEventArgs e)
        {
            // Only closes the popup. The edited copy is dropped and the stored list and view
            // filter stay as they were.
            if (this.popup != null)
            {
                this.popup.IsOpen = false;
            }
        }

        /// <summary>
        /// 过滤规则.
        /// </summary>
        /// <param name="obj">集合</param>
        /// <returns>Bool值</returns>
        private bool OnFilterApplied(object obj)
        {
            // A row passes only if, for every column list, at least one checked entry's
            // OriginContent equals the row's property value as a string. For example, if
            // ProcessType has Cut checked and Mark unchecked, a Mark row is hidden whatever the
            // other columns allow. Any empty list, or any item that is not a ViewModel, is
            // rejected.
            if (obj is ViewModel)
            {
                ViewModel currentModel = obj as ViewModel;
                bool filtered = true;
                foreach (var item in this.originFilterLists)
                {
                    if (item.Value.ToList().Count == 0)
                    {
                        filtered = false;
                        break;
                    }
                    // The row value is read through the public property named by the list key,
                    // while LoadFilterLists reads the matching private field.
                    if (item.Value.ToList().Where(filterModel => filterModel.IsChecked).Where(x => currentModel.GetType().GetProperty(item.Key).GetValue(currentModel).ToString() == x.OriginContent).ToList().Count == 0)
                    {
                        filtered = false;
                        break;
                    }
                }
                return filtered;
            }
            return false;
        }

        #region 增添样式

        /// <summary>
        /// Both style properties default to null, and SetStyles leaves a control type untouched
        /// while its style is null.
        /// </summary>
        public static readonly DependencyProperty DataGridStyleProperty = DependencyProperty.Register(
            "DataGridStyle", typeof(Style), typeof(TechnicLibraryPage), new UIPropertyMetadata(null));

        public Style DataGridStyle
        {
            set { this.SetValue(DataGridStyleProperty, value); }
            get { return (Style)GetValue(DataGridStyleProperty); }
        }

        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register(
            "ButtonStyle", typeof(Style), typeof(TechnicLibraryPage), new UIPropertyMetadata(null));

        public Style ButtonStyle
        {
            set { this.SetValue(ButtonStyleProperty, value); }
            get { return (Style)GetValue(ButtonStyleProperty); }
        }

        /// <summary>
        /// Walks the visual tree recursively, applying DataGridStyle to data grids and ButtonStyle
        /// to buttons. A grid named dgrdFilter and any button with a Tag are skipped together with
        /// their subtrees, because the continue also bypasses the recursive call.
        /// </summary>
        private void SetStyles(DependencyObject obj)
        {
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(obj, i);
                if (d is DataGrid && this.DataGridStyle != null)
                {
                    if ((d as DataGrid).Name == "dgrdFilter")
                    {
                        continue;
                    }
                    (d as DataGrid).Style = this.DataGridStyle;
                }
                else if (d is Button && this.ButtonStyle != null)
                {
                    Button button = d as Button;
                    if (button.Tag != null)
                    {
                        continue;
                    }
                    button.Style = this.ButtonStyle;
                }
                this.SetStyles(d);
            }
        }

        /// <summary>
        /// 双击选中行.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgrdLayerTechnic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click anywhere on the grid raises ConfirmClick, the same event as the
            // Confirm button.
            RoutedEventArgs eventArgs = new RoutedEventArgs(ConfirmClickEvent, this);
            this.RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Row headers show the one-based index: the row at index 0 shows 1. The header is set each
        /// time a row is loaded, so recycled rows are renumbered.
        /// </summary>
        private void DgrdLayerTechnic_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            //设置行头编号.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        #endregion
    }
}
