using System.ComponentModel;

namespace TorroNix.Collections
{
    /// <summary>A property of an element of an ItemObservableCollection changed.</summary>
    internal class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public ItemPropertyChangedEventArgs(object item, string propertyName) : base(propertyName)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
