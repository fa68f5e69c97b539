/*
 * One language entry, with a title, a font family and a font size, as deserialized from a lang
 * file by LangsModel; each assignment raises PropertyChanged.
 */
using System.ComponentModel;

namespace FlowCheckMac_Net4.Models
{
    public class LangModel : INotifyPropertyChanged
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, "Title"); }
        }

        private string _family;
        public string Family
        {
            get { return _family; }
            set { SetProperty(ref _family, value, "Family"); }
        }

        /// <summary>
        /// A double, so the JSON value can hold a fractional size.
        /// </summary>
        private double _fontSize;
        public double FontSize
        {
            get { return _fontSize; }
            set { SetProperty(ref _fontSize, value, "FontSize"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnProperyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SetProperty<T>(ref T storage, T value, string propertyName)
        {
            storage = value;
            OnProperyChanged(propertyName);
        }
    }
}
