using System.ComponentModel;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// A key (the text shown) and its value, as items of the lists that combo boxes bind to.
    /// </summary>
    public class RayKeyValuePair<K, V> : INotifyPropertyChanged
    {
        #region Field
        private K _key;
        private V _value;
        #endregion

        #region 생성자
        public RayKeyValuePair(K key, V value)
        {
            _key = key;
            _value = value;
        }
        #endregion

        #region Property
        public K Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        public V Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public override string ToString()
        {
            return (_key == null) ? string.Empty : _key.ToString();
        }
    }
}
