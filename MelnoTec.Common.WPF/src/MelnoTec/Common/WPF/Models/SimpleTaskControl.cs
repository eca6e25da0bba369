/*
 * Abstract base for the entries of the simple task dialog: bindable Text and Description plus
 * fixed font sizes and a header colour. A subclass can supply its own layout through GetTemplate.
 */
using DevExpress.Mvvm;
using System.Windows;

namespace MelnoTec.Common.WPF.Models
{
    public abstract class SimpleTaskControl : BindableBase
    {
        public const string ForeGroundColor = "#003399";

        public SimpleTaskControl()
        {
            // Both texts start empty rather than null.
            Text = string.Empty;
            Description = string.Empty;
        }

        public string Text
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Description
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public double BigFontSize
        {
            get { return 16.0; }
        }
        public double NormalFontSize
        {
            get { return 12.0; }
        }
        public string HeaderFontColor
        {
            get { return "#003399"; }
        }

        /// <summary>
        /// Returning null makes SimpleTaskTemplateSelector fall back to a resource template chosen
        /// by the concrete type.
        /// </summary>
        public virtual DataTemplate GetTemplate()
        {
            return null;
        }
    }
}
