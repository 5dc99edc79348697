/*
 * Lets the user pick a .dat backup, validates it through DataTransfer, loads and parses its
 * technic records into grid rows, and restores the rows the user checked. BtnSelectPath_Click
 * fills sourceDatas, which BtnRestore_Click later filters, so a file has to be loaded before a
 * restore does anything. The restore runs three DataTransfer calls inside a WaitingDialog action,
 * reads the path and conflict choice through Dispatcher-marshalled properties, then logs the three
 * counts and flags the owning page for refresh when any technic came back. The two checkbox
 * handlers keep the header "select all" box in step with the per-row boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Controls;
using Bravevia.Laser.CommonControls;
using System.Diagnostics;

namespace TechnicLibraryManager
{
    /// <summary>
    /// RestoreTechnicDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RestoreTechnicDialog : Window
    {
        #region Constructors and Destructor

        /// <summary>
        /// Keeps the opening page so a restore can set its RefreshSourceData flag, and borrows the
        /// main window's icon, so Application.Current.MainWindow must already exist.
        /// </summary>
        public RestoreTechnicDialog(TechnicLibraryPage technicLibraryPage)
        {
            InitializeComponent();

            Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.technicLibraryPage = technicLibraryPage;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Rows shown in the grid; cleared when a new file is picked and replaced by a new
        /// collection after a successful load.
        /// </summary>
        private ObservableCollection<ImportViewModel> sourceDatas =
            new ObservableCollection<ImportViewModel>();

        #endregion

        #region Private Properties

        /// <summary>
        /// Dispatcher.Invoke runs the delegate synchronously on the window's dispatcher thread, so
        /// the text box can be read from inside the WaitingDialog action; the captured local holds
        /// the value before it is returned.
        /// </summary>
        private string BackupFilePath
        {
            get
            {
                string backupFilePath = string.Empty;

                Dispatcher.Invoke(() => { backupFilePath = GetBackupFilePath(); });

                return backupFilePath;
            }
        }

        private string GetBackupFilePath()
        {
            // Surrounding whitespace is dropped, so " C:\a.dat " becomes "C:\a.dat".
            return txtFilePath.Text.Trim();
        }

        private int GetConflictSolution()
        {
            return cboSolution.SelectedIndex;
        }

        /// <summary>
        /// Turns the combo index into the string handed to RestoreBackupData: index 0 gives "Skip",
        /// any other index, including -1 when nothing is selected, gives "Cover".
        /// </summary>
        private string ConflictSolution
        {
            get
            {
                string conflictSolution = string.Empty;

                int currentIdx = 0;

                Dispatcher.Invoke(() => { currentIdx = GetConflictSolution(); });

                //选0则为跳过，否则为覆盖
                switch (currentIdx)
                {
                    case 0:
                        {
                            conflictSolution = "Skip";
                            break;
                        }
                    default:
                        {
                            conflictSolution = "Cover";
                            break;
                        }
                }

                return conflictSolution;
            }
        }

        #endregion

        #region Parent And Child Controls

        private TechnicLibraryPage technicLibraryPage;

        #endregion

        #region UI Events

        /// <summary>
        /// Loads a backup in stages, each stopping with an error message on failure: choose the
        /// file, check validity, read records, parse them into rows.
        /// </summary>
        private void BtnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            // Wpf 下获得桌面路径  
            string initFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            string backupFilePath =
                ChooseImportFile(Localizer.LS("UI.SelectBackupTechnics", "选择工艺备份"), initFolder);
            if (backupFilePath == null)
            {
                return;
            }

            // Clearing before validation empties the grid's current collection, so a rejected file
            // leaves no stale rows from the previous backup to restore.
            sourceDatas.Clear();


            // The path is shown even if the file is rejected next, and BtnRestore_Click reads the
            // path from this box rather than from the loaded data.
            txtFilePath.Text = backupFilePath;

            string caption = Process.GetCurrentProcess().ProcessName;
            bool checkValidity = DataTransfer.GetInstance().CheckDataBaseValidity(backupFilePath);
            if (!checkValidity)
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.InvalidBackupFile", "请选择有效的工艺备份文件！"), caption,
                                        Localizer.LS("UI.Sure", "确定"), "Error");
                return;
            }


            List<ImportViewModel> importViewModels = null;
            List<LayerTechnicMap> backupTechnics = null;

            WaitingDialog.Show(this,
                               () =>
                               {
                                   backupTechnics = DataTransfer.GetInstance().
                                                    GetAllBackupDatas(backupFilePath);
                               });

            // A null result and an empty list both count as a backup with no technics.
            if (backupTechnics == null || backupTechnics.Count == 0)
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.EmptyBackupFile", "备份文件中没有包含工艺！"), caption,
                                        Localizer.LS("UI.Sure", "确定"), "Error");
                return;
            }

            WaitingDialog.Show(this,
                               () =>
                               {
                                   importViewModels = DataTransfer.GetInstance().
                                                            ParseBackupData(backupTechnics);
                               });

            // A new collection replaces the cleared one, which is why ItemsSource is reassigned
            // below.
            sourceDatas = new ObservableCollection<ImportViewModel>(importViewModels);

            // The header box is checked whenever there are rows; the rows' own IsChecked values
            // come from ParseBackupData.
            chkAll.IsChecked = sourceDatas.Count > 0;

            dgrdImportInfo.ItemsSource = sourceDatas;
        }

        /// <summary>
        /// Returns the chosen .dat path, or null when the dialog is cancelled or closed.
        /// </summary>
        private string ChooseImportFile(string title, string initFolder)
        {
            var ofd = new OpenFileDialog();

            ofd.Title = title;
            ofd.DefaultExt = ".dat";
            ofd.Filter = "dat File|*.dat";
            ofd.InitialDirectory = initFolder;

            var result = ofd.ShowDialog();
            if (result == true)
            {
                return ofd.FileName;
            }
            else
            {
                return null;
            }
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            List<ImportViewModel> checkedList = sourceDatas
                .Where(importViewModel => importViewModel.IsChecked).ToList();
            if (checkedList.Count == 0)
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.NoSelectedImportTechnic", "请选择需要还原的工艺！"), Localizer.LS("UI.Tips", "提示"), Localizer.LS("UI.Confirm", "确定"),
                    "Information");
                return;
            }

            // Keeps only rows whose ImportStatus equals the text that the "UI.NotRestored" key
            // currently yields, so rows already marked restored are skipped.
            List<ImportViewModel> importList = checkedList
                .Where(importViewModel => importViewModel.IsChecked &&
                    importViewModel.ImportStatus == Localizer.LS("UI.NotRestored", "未还原")).ToList();

            if (importList.Count == 0)
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.NoImportTechnic", "选中工艺已经导入工艺库，没有需要还原的工艺！"), Localizer.LS("UI.Tips", "提示"), Localizer.LS("UI.Confirm", "确定"),
                    "Information");
                return;
            }

            // Slots 0, 1 and 2 hold the technic, material and nozzle counts, in the order of {0},
            // {1} and {2} in the log message.
            int[] restoredCounts = new int[3];

            WaitingDialog.Show(this,
                               () =>
                               {
                                   restoredCounts[0] = DataTransfer.GetInstance().
                                                            RestoreBackupData(BackupFilePath,
                                                                                ConflictSolution,
                                                                                importList);

                                   // The material and nozzle restores take only the file path, so
                                   // they run the same way whichever rows were checked.
                                   restoredCounts[1] = DataTransfer.GetInstance().
                                                            RestoreMaterialMaintain(BackupFilePath);

                                   restoredCounts[2] = DataTransfer.GetInstance().
                                                            RestoreNozzleInfo(BackupFilePath);
                               });

            // Only a restored technic triggers a page refresh; material or nozzle counts alone
            // leave the flag untouched.
            if (restoredCounts[0] > 0)
            {
                technicLibraryPage.RefreshSourceData = true;
            }

            Log.Information(
                string.Format(Localizer.LS("TechnicLibrary.RestoreBackupCompleted", "工艺数据还原完成：共还原{0}条工艺信息，{1}条材料信息，{2}条喷嘴信息。"), restoredCounts[0],
                restoredCounts[1], restoredCounts[2]), null);
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the header box's state onto every row in the grid.
        /// </summary>
        private void ChkAll_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            for (int i = 0; i < dgrdImportInfo.Items.Count; i++)
            {
                var item = dgrdImportInfo.Items[i] as ImportViewModel;

                item.IsChecked = checkBox.IsChecked.Value;
            }
        }

        /// <summary>
        /// Checking a row checks the header only when no row is left unchecked; with three rows and
        /// two checked, checking the third leaves zero unchecked and the header becomes checked.
        /// Unchecking any row always unchecks the header.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox.IsChecked == true)
            {
                List<ImportViewModel> unCheckedViewModelList = dgrdImportInfo.Items.Cast<ImportViewModel>()
                    .Where(item => item.IsChecked == false).ToList();
                chkAll.IsChecked = unCheckedViewModelList.Count() == 0 ? true : false;
            }
            else
            {
                chkAll.IsChecked = checkBox.IsChecked;
            }
        }

        #endregion
    }
}
