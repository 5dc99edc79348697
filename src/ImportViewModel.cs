/*
 * Describes one row of an import list: a check flag, technic details, and parse and import
 * outcomes. Only IsChecked, TechnicInfo, ParseResult and ImportStatus raise PropertyChanged when
 * set, so only those report later changes to bound views; the other properties are plain
 * auto-properties read as they stand.
 */
using System.ComponentModel;


namespace TechnicLibraryManager
{
    public class ImportViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Setting it raises no PropertyChanged, unlike IsChecked below.
        /// </summary>
        public int MapID { get; set; }

        bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        string technicInfo=string.Empty;
        public string TechnicInfo {
            get { return technicInfo; }
            set
            {
                technicInfo = value;
                OnPropertyChanged(nameof(TechnicInfo));
            }
        }
        /// <summary>
        /// The string properties here start as empty strings, so they are not null unless set to
        /// null; the double ones start at 0.
        /// </summary>
        public string Material { get; set; }=string.Empty;
        public double LaserPower { get; set; }
        public double MaterialThickness { get; set; }

        public string ProcessType { get; set; }=string.Empty;
        public string CutGas { get; set; }=string.Empty;
        public double JetDiameter { get; set; }

        public string JetType { get; set; }=string.Empty;

        public string Remark { get; set; }=string.Empty;

        string parseResult = string.Empty;
        public string ParseResult { get => parseResult;
            set
            {
                parseResult = value;
                OnPropertyChanged(nameof(ParseResult));
            }
        }

        string importStatus = string.Empty;
        public string ImportStatus
        {
            get => importStatus;
            set
            {
                importStatus = value;
                OnPropertyChanged(nameof(ImportStatus));
            }
        }
        // 属性变更事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 属性变更通知方法
        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
