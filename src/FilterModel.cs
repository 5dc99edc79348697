/*
 * Holds one filter entry for data binding: a checked flag and a text value. Each setter raises
 * PropertyChanged on every set, even when the value is unchanged.
 */
using System.ComponentModel;
using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    public class FilterModel : INotifyPropertyChanged
    {
        private bool isChecked;
        /// <summary>
        /// Raw stored text that Content reads through, so an empty value here shows a localized
        /// placeholder instead.
        /// </summary>
        internal string OriginContent { get; set; } = string.Empty;

        public FilterModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public string Content
        {
            get
            {
                // Only the exact empty string maps to the placeholder; a null value is returned
                // unchanged.
                if (OriginContent == string.Empty)
                {
                    return Localizer.LS("FilterData.Empty", "(空白)");
                }
                else
                {
                    return OriginContent;
                }
            }

            set
            {
                this.OriginContent = value;
                this.OnPropertyChanged("Content");
            }
        }
    }
}
