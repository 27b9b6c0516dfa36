namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// A key (the text shown) and its value, as items of the lists that combo boxes bind to.
    /// </summary>
    public class RayKeyValuePair<K, V>
    {
        #region 생성자
        public RayKeyValuePair(K key, V value)
        {
            Key = key;
            Value = value;
        }
        #endregion

        #region Property
        public K Key { get; private set; }

        public V Value { get; private set; }
        #endregion
    }
}
