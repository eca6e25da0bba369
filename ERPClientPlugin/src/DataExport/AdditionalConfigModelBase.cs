/*
 * Abstract base for view models that edit the additional settings of an export configuration.
 * Subclasses load settings from a configuration with SetData, serialize them with GetData and
 * report HasChanged. DataInfo and CustomFunctions are reached by walking up three Parent levels
 * and are null if any level is missing. The protected helpers convert between plain values and
 * expressions wrapped in square brackets.
 */
using System;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    internal abstract class AdditionalConfigModelBase : ViewModelBase, IAdditionalExportConfigModel
    {
        /// <summary>
        ///     Eventuell vorhandenes übergeordnetes ViewModel.
        /// </summary>
        public MgmtEditExportConfigModel Parent { get; protected set; }

        /// <summary>
        ///     Gibt an, ob die zugehörige Daten verändert wurden.
        /// </summary>
        public abstract bool HasChanged { get; }

        /// <summary>
        ///     Skriptinhalt
        /// </summary>
        public string Script
        {
            // The value is held in ViewModelBase property storage under the name "Script", so
            // setting it goes through SetValue's change notification.
            get { return GetValue<string>(nameof(Script)); }
            set { SetValue(value, nameof(Script)); }
        }

        /// <summary>
        ///     Bestimmt die Daten des Models.
        /// </summary>
        public abstract void SetData(MgmtExportConfiguration config, MgmtEditExportConfigModel parent);

        /// <summary>
        ///     Liefert die Daten des Models.
        /// </summary>
        public abstract string GetData();

        protected virtual void OnScriptChanged()
        {
        }

        public ERPDataInfo DataInfo => Parent?.Parent?.Parent?.GetDataInfo(false);

        /// <summary>
        /// Unlike the members around it this has no null check, so Parent must be set before it is
        /// read.
        /// </summary>
        public bool IsReadOnly => Parent.IsReadOnly;

        public CustomFunctionCollection CustomFunctions => Parent?.Parent?.Parent?.ElementCache?.Addon?.CustomFunctions;

        protected string BoolToString(bool b)
        {
            return b ? bool.TrueString : bool.FalseString;
        }

        protected string MaskExpression(string expr)
        {
            if (!IsMaskedExpression(expr))
            {
                // "Amount" becomes "[Amount]", an already bracketed value stays as it is, and null
                // or empty input becomes "[]".
                return "[" + expr + "]";
            }

            return expr;
        }

        protected string MigrateExpression(string oldValue)
        {
            if (!IsMaskedExpression(oldValue))
            {
                // Wraps an unbracketed value in a String call, so "Name" becomes "[String(Name)]".
                return "[String(" + oldValue + ")]";
            }

            return oldValue;
        }

        protected string MigrateExpression(bool oldValue)
        {
            return @"[" + (oldValue ? @"True" : @"False") + "]";
        }

        protected bool IsMaskedExpression(string expr)
        {
            if (string.IsNullOrEmpty(expr))
            {
                return false;
            }

            // Only the first and last characters are checked, so "[a] + [b]" counts as masked.
            return expr.StartsWith(@"[") && expr.EndsWith(@"]");
        }

        protected string UnmaskExpression(string expr)
        {
            if (!IsMaskedExpression(expr))
            {
                return expr;
            }

            // Removes exactly one character from each end, so "[Amount]" becomes "Amount".
            string withoutOpening = expr.Substring(1);
            return withoutOpening.Substring(0, withoutOpening.Length - 1);
        }
    }
}
