/*
 * Holds the layer number, layer name and file path entered for one import, and tells bound
 * listeners through PropertyChanged each time one of the three is assigned.
 */
using System.ComponentModel;

namespace TechnicLibraryManager
{
    internal class ImportTechnicPageViewModel : INotifyPropertyChanged
    {
        private int layerIndex;

        // 属性变更事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 属性变更通知方法
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public int LayerIndex
        {
            get { return layerIndex; }
            set
            {
                // The event is raised after the field is stored, so a listener reading LayerIndex
                // sees the new value; it fires on every assignment, even of the same number.
                layerIndex = value;
                OnPropertyChanged(nameof(LayerIndex));
            }
        }

        private string layerName = string.Empty;

        public string LayerName
        {
            get { return layerName; }
            set
            {
                layerName = value;
                OnPropertyChanged(nameof(LayerName));
            }
        }

        private string technicFilePath = string.Empty;

        public string TechnicFilePath
        {
            get { return technicFilePath; }
            set
            {
                technicFilePath = value;
                OnPropertyChanged(nameof(TechnicFilePath));
            }
        }
    }
}
