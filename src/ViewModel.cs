using System.ComponentModel;

namespace TechnicLibraryManager
{
    /// <summary>
    /// One row of the technic list. TechnicLibraryPage.LoadFilterLists reads each column's value
    /// from the private field named as its property with a lower-case first letter.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private bool isChecked;
        private double laserPower;
        private string material = string.Empty;
        private double materialThickness;
        private string processType = string.Empty;
        private string cutGas = string.Empty;
        private string jetType = string.Empty;
        private double jetDiameter;
        private string remark = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int OID { get; set; }

        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public double LaserPower
        {
            get { return this.laserPower; }
            set { this.laserPower = value; }
        }

        public string Material
        {
            get { return this.material; }
            set { this.material = value; }
        }

        public double MaterialThickness
        {
            get { return this.materialThickness; }
            set { this.materialThickness = value; }
        }

        public string ProcessType
        {
            get { return this.processType; }
            set { this.processType = value; }
        }

        public string CutGas
        {
            get { return this.cutGas; }
            set { this.cutGas = value; }
        }

        public string JetType
        {
            get { return this.jetType; }
            set { this.jetType = value; }
        }

        public double JetDiameter
        {
            get { return this.jetDiameter; }
            set { this.jetDiameter = value; }
        }

        public string Remark
        {
            get { return this.remark; }
            set { this.remark = value; }
        }
    }
}
