/*
 * Pairs a display Name with a typed Value for list editors. ToString returns Name, so an item
 * shows its name wherever it is rendered as text.
 */
using DevExpress.Mvvm;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class ComboItem<T> : ViewModelBase
    {
        public ComboItem()
        {
        }
        public string Name { get; set; }
        public T Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
