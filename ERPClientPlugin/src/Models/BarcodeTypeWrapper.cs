/*
 * Pairs a SelectBarcodeType value with a translated display name, computed once in the
 * constructor.
 */
using MelnoTec.Common;
using DevExpress.Mvvm;
using rg;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class BarcodeTypeWrapper : ViewModelBase
    {
        public BarcodeTypeWrapper(SelectBarcodeType type)
        {
            BarcodeType = type;
            DisplayName = GetDisplayName(type);
        }
        string GetDisplayName(SelectBarcodeType type)
        {
            switch (type)
            {
                case SelectBarcodeType.Generate:
                    return tr._("Generieren");
                case SelectBarcodeType.Barcode:
                    return tr._("Barcode");
                case SelectBarcodeType.BarcodeRegex:
                    return tr._("Barcode (regulärer Ausdruck)");
                default:
                    // Enum values without a dedicated text fall back to ToString with a format
                    // string.
                    return type.ToString(r.bcm(-643500277));
            }
        }
        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public SelectBarcodeType BarcodeType
        {
            get { return GetValue<SelectBarcodeType>(); }
            set { SetValue(value); }
        }
    }
}
