/*
 * Bindable record of one material with an order number, a name and a shorthand. Every setter
 * stores the value and raises PropertyChanged with the property's name, even if unchanged.
 */
using System.ComponentModel;

namespace TechnicLibraryManager
{
    public class MaterialInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name and shorthand start as empty strings rather than null, so bindings read empty text
        /// before any assignment, while the order number starts at 0.
        /// </summary>
        private string materialName = string.Empty;
        private string materialShorthand = string.Empty;
        private int orderID;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int OrderID
        {
            get { return this.orderID; }
            set
            {
                this.orderID = value;
                this.OnPropertyChanged("OrderID");
            }
        }

        public string MaterialName
        {
            get { return this.materialName; }
            set
            {
                this.materialName = value;
                this.OnPropertyChanged("MaterialName");
            }
        }

        public string MaterialShorthand
        {
            get { return this.materialShorthand; }
            set
            {
                this.materialShorthand = value;
                this.OnPropertyChanged("MaterialShorthand");
            }
        }
    }
}
