/*
 * Holds the settings of a computed field as config values: the expression text, its data type,
 * display and date types, and a mask. The data type drives the three Show flags that decide which
 * mask or display options apply, and setting it raises change notifications for those flags. The
 * display and date types are stored through integer wrapper properties.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Xpf.ExpressionEditor;
using System;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Settings for a computed field. The expression and its data type decide which mask and
    /// display dialogs are relevant.
    /// </summary>
    [SimpleConfigDialog(SettingsType.Expression, "Ausdruck", 992, PropertyNames =new [] { nameof(Expression), nameof(ExpressionDataType)})]
    [ControlDialog(typeof(Dialogs.ExpressionMaskSettings), 993)]
    [ControlDialog(typeof(Dialogs.ExpressionDisplaySettings), 994)]
    [ControlDialog(typeof(Dialogs.ExpressionDateSettings), 995)]
    class ExpressionConfigModel: ConfigModelBase
    {
        // Only references the string so translation tooling picks up the dialog title.
        static readonly string[] _attributeTranslationMarking = new[] { tr._("Ausdruck") };

        public ExpressionConfigModel()
        {
            
        }

        [ConfigValue("expression",ERPConfigType.EntityFieldReadFormula)]
        public string Expression
        {
            get => this.GetValue<string>();
            set=> this.SetValue(value);
        }

        // Nullable, so an unset data type leaves ShowDecimalMask, ShowDisplayType and ShowDateMask
        // all false.
        [ConfigValue("expr_data_type", ERPConfigType.ExpressionDataType)]
        public ERPExpressionDataType? ExpressionDataType
        {
            get => this.GetValue<ERPExpressionDataType?>();
            // The Show* flags depend on the data type, so they are raised along with it.
            set { this.SetValue(value); RaisePropertiesChanged (nameof(ShowDateMask), nameof(ShowDecimalMask), nameof(ShowDisplayType)); }
        }

        // The config store reads and writes the enum as its int value through this wrapper. A set
        // casts the int to the enum; if that assignment throws, the exception is logged and
        // Default is used instead.
        [ConfigValue("display_type", ERPConfigType.ExpressionDisplayType)]
        public int DisplayTypeInt { get => (int)this.DisplayType; set { try { this.DisplayType = (ERPExpressionDisplayType)value; } catch (Exception ex) { Logging.WriteException(ex); this.DisplayType = ERPExpressionDisplayType.Default; } } }
        // Same pattern as DisplayTypeInt, falling back to Date if the assignment throws.
        [ConfigValue("date_type", ERPConfigType.ExpressionDateType)]
        public int  DateTypeInt { get => (int)this.DateType; set { try { this.DateType = (ERPExpressionDateType)value; } catch (Exception ex) { Logging.WriteException(ex); this.DateType = ERPExpressionDateType.Date; } } }

        // DisplayType and DateType carry no ConfigValue attribute, so they are persisted only
        // through the int wrappers above.
        public ERPExpressionDisplayType DisplayType
        {
            get => this.GetValue<ERPExpressionDisplayType>();
            set => this.SetValue(value);
        }

        public ERPExpressionDateType DateType
        {
            get => this.GetValue<ERPExpressionDateType>();
            set => this.SetValue(value);
        }

        [ConfigValue("mask", ERPConfigType.ExpressionMask)]
        public string Mask
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        public string DecimalMaskHelp => Properties.Resources.decimal_help;

        // Whole numbers and decimals share the numeric mask.
        public bool ShowDecimalMask => this.ExpressionDataType == ERPExpressionDataType.DecimalNumber ||this.ExpressionDataType == ERPExpressionDataType.Number ;

        // Display type options apply only to text expressions.
        public bool  ShowDisplayType=> this.ExpressionDataType == ERPExpressionDataType.Text;

        // Only the Date data type shows the date mask.
        public bool ShowDateMask => this.ExpressionDataType == ERPExpressionDataType.Date;

     


    }
}
