using System;
using System.Runtime.Serialization;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Wrapps a DXGrid FormatConditionBase to serialize it to xaml.
    /// </summary>
    public class FormatConditionBaseWrapper : ConditionalWrapper
    {
        /// <summary>
        /// VERSION OF FormatWrapper OBJECT
        /// </summary>
        public const int CurrentVersion = 2;
        /// <summary>
        /// Version of stored userlayout. If > 1 values are stored currentCulture independent.
        /// </summary>
        public int Version { get; set; } = 1;

        /// <summary>
        /// for xml serialization
        /// </summary>
        public FormatConditionBaseWrapper()
        {
        }
        
        /// <summary>
        /// The type of the condition
        /// </summary>
        public FormatConditionType ConditionType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the condition should be applied to a whole row. GridColumn only.
        /// </summary>
        public ConditionalValue<bool> ApplyToRow { get; set; } // FormatConditionBase

        /// <summary>
        /// Gets or sets a value determining the expression applied to data in a data-aware control bound to a collection of data.
        /// </summary>
        public ConditionalValue<string> Expression { get; set; } // FormatConditionBase

        /// <summary>
        /// Gets or sets a name of the column to which the object's formatting is applied.
        /// </summary>
        public ConditionalValue<string> FieldName { get; set; } // FormatConditionBase

        /// <summary>
        /// Gets or sets a value indicating whether the conditional format stays valid in a data-aware control when sorting, resizing or reordering columns.
        /// </summary>
        public ConditionalValue<bool> Fixed { get; set; } // FormatConditionBase

        /// <summary>
        /// Gets or sets a value indicating whether the object's formatting is applied to data in a data-aware control.
        /// </summary>
        public ConditionalValue<bool> IsEnabled { get; set; } // FormatConditionBase

        /// <summary>
        /// Gets or sets the name of a predefined format to be applied.
        /// </summary>
        public ConditionalValue<string> PredefinedFormatName { get; set; } // FormatConditionBase
        
        /// <summary>
        /// Gets or sets a Format object applied to cells when specified conditions are met.
        /// </summary>
        public ConditionalValue<FormatWrapper> Format { get; set; }  // ExpressionConditionBase

        /// <summary>
        /// Gets or sets the maximum value to be interpreted by an indicator.
        /// </summary>
        public ConditionalValue<object> MaxValue { get; set; } // IndicatorFormatConditionBase

        /// <summary>
        /// Gets or sets the minimum value to be interpreted by an indicator.
        /// </summary>
        public ConditionalValue<object> MinValue { get; set; } // IndicatorFormatConditionBase

        /// <summary>
        /// Gets or sets a value determining the expression applied to selectively apply format conditions.
        /// </summary>
        public ConditionalValue<string> SelectiveExpression { get; set; } // IndicatorFormatConditionBase

        /// <summary>
        /// Gets or sets the first value used to format cells.
        /// </summary>
        public ConditionalValue<object> Value1 { get; set; } // FormatCondition

        /// <summary>
        /// Gets or sets the second value used to format cells.
        /// </summary>
        public ConditionalValue<object> Value2 { get; set; } // FormatCondition

        /// <summary>
        /// Gets or sets a the rule, used to compare values of all cells in a column.
        /// </summary>
        public ConditionalValue<ConditionRule> ValueRule { get; set; } // FormatCondition

        /// <summary>
        /// Gets or sets the TopBottom rule that is used to compare values of all cells in a column. 
        /// </summary>
        public ConditionalValue<TopBottomRule> Rule { get; set; } // TopBottomRuleFormatCondition

        /// <summary>
        /// Gets or sets the threshold for rule calculations. 
        /// </summary>
        public ConditionalValue<double> Threshold { get; set; } // TopBottomRuleFormatCondition

        /// <summary>
        /// Gets or sets a UniqueDuplicateRule which should be checked by the conditional format.
        /// </summary>
        public ConditionalValue<UniqueDuplicateRule> UniqueDuplicateRule { get; set; } // UniqueDuplicateRuleFormatCondition

        /// <summary>
        /// Gets or sets a ColorScaleFormat object applied to column cells when their values satisfy the specified rule.
        /// </summary>
        public ConditionalValue<ColorScaleFormatWrapper> ColorScaleFormat { get; set; } // ColorScaleFormatCondition

        /// <summary>
        /// Gets or sets a DataBarFormat object applied to column cells when their values satisfy the specified rule.
        /// </summary>
        public ConditionalValue<DataBarFormatWrapper> DataBarFormat { get; set; } // DataBarFormatCondition

        /// <summary>
        /// Gets or sets an IconSetFormat object applied to column cells when their values satisfy the specified rule.
        /// </summary>
        public ConditionalValue<IconSetFormatWrapper> IconSetFormat { get; set; } // IconSetFormatCondition

        /// <summary>
        /// Converts an FormatConditionBase to a wrapper.
        /// </summary>
        /// <param name="cond">The object to wrap. Wrap only if type is different from default, otherwise null.</param>
        /// <returns>The wrapped object.</returns>
        public static FormatConditionBaseWrapper FromDXType(DevExpress.Xpf.Grid.FormatConditionBase cond)
        {
            // Unknown covers null and any condition kind not listed. These yield null, and so does
            // the default branch below.
            var conditionType = GetType(cond);
            if (conditionType == FormatConditionType.Unknown) return null;
            // New wrappers are stamped with the current version, so field names are not rewritten
            // when they are loaded later.
            var result = new FormatConditionBaseWrapper { ConditionType = conditionType, Version = CurrentVersion };
            switch (conditionType)
            {
                case FormatConditionType.FormatCondition:
                    result.WrapFormatCondition((FormatCondition)cond);
                    break;
                case FormatConditionType.TopBottomRuleFormatCondition:
                    result.WrapTopBottomRuleFormatCondition((TopBottomRuleFormatCondition)cond);
                    break;
                case FormatConditionType.UniqueDuplicateRuleFormatCondition:
                    result.WrapUniqueDuplicateRuleFormatCondition((UniqueDuplicateRuleFormatCondition)cond);
                    break;
                case FormatConditionType.ColorScaleFormatCondition:
                    result.WrapColorScaleFormatCondition((ColorScaleFormatCondition)cond);
                    break;
                case FormatConditionType.DataBarFormatCondition:
                    result.WrapDataBarFormatCondition((DataBarFormatCondition)cond);
                    break;
                case FormatConditionType.IconSetFormatCondition:
                    result.WrapIconSetFormatCondition((IconSetFormatCondition)cond);
                    break;
                default:
                    return null;
            }
            return result;
        }

        /// <summary>
        /// Get the type
        /// </summary>
        static FormatConditionType GetType(DevExpress.Xpf.Grid.FormatConditionBase cond)
        {
            // The order of these checks decides which case wins if one condition type derives from
            // another listed type.
            if (cond is FormatCondition) return FormatConditionType.FormatCondition;
            else if(cond is TopBottomRuleFormatCondition) return FormatConditionType.TopBottomRuleFormatCondition;
            else if (cond is UniqueDuplicateRuleFormatCondition) return FormatConditionType.UniqueDuplicateRuleFormatCondition;
            else if (cond is ColorScaleFormatCondition) return FormatConditionType.ColorScaleFormatCondition;
            else if (cond is DataBarFormatCondition) return FormatConditionType.DataBarFormatCondition;
            else if (cond is IconSetFormatCondition) return FormatConditionType.IconSetFormatCondition;
            return FormatConditionType.Unknown;
        }

        void WrapFormatConditionBase(DevExpress.Xpf.Grid.FormatConditionBase c)
        {
            Expression.AssignFrom(c, DevExpress.Xpf.Grid.FormatConditionBase.ExpressionProperty);
            FieldName.AssignFrom(c, DevExpress.Xpf.Grid.FormatConditionBase.FieldNameProperty);
            PredefinedFormatName.AssignFrom(c, DevExpress.Xpf.Grid.FormatConditionBase.PredefinedFormatNameProperty);
            IsEnabled.AssignFrom(c, DevExpress.Xpf.Grid.FormatConditionBase.IsEnabledProperty);
            Fixed.AssignFrom(c, DevExpress.Xpf.Grid.FormatConditionBase.FixedProperty);
            ApplyToRow.AssignFrom(c, DevExpress.Xpf.Grid.FormatConditionBase.ApplyToRowProperty);
        }

        /// <summary>
        /// Each level wraps its base first, so the common FormatConditionBase fields are always
        /// filled before the fields specific to a subtype.
        /// </summary>
        void WrapExpressionConditionBase(DevExpress.Xpf.Grid.ExpressionConditionBase c)
        {

            WrapFormatConditionBase(c);
            // The nested Format is turned into its own wrapper so that it can be serialized. A
            // null Format gives a null wrapper.
            Format.AssignFrom(c, DevExpress.Xpf.Grid.ExpressionConditionBase.FormatProperty, a => FormatWrapper.FromDXType(c.Format));
        }

        void WrapIndicatorFormatConditionBase(DevExpress.Xpf.Grid.IndicatorFormatConditionBase c)
        {
            WrapFormatConditionBase(c);
            MaxValue.AssignFrom(c, DevExpress.Xpf.Grid.IndicatorFormatConditionBase.MaxValueProperty);
            MinValue.AssignFrom(c, DevExpress.Xpf.Grid.IndicatorFormatConditionBase.MinValueProperty);
            SelectiveExpression.AssignFrom(c, DevExpress.Xpf.Grid.IndicatorFormatConditionBase.SelectiveExpressionProperty);
        }

        /// <summary>
        /// Capitalizes the first letter of every path segment after the first. For example,
        /// "order.customer.name" becomes "order.Customer.Name". An empty segment, such as one
        /// between two dots, throws on [0].
        /// </summary>
        static string GetFieldName(string colPath)
        {
            var parts = colPath.Split('.');
            for (int i = 1; i < parts.Length; i++)
            {
                parts[i] = char.ToUpper(parts[i][0]) + parts[i].Substring(1);
            }
            return string.Join(".", parts);
        }

        void WrapFormatCondition(DevExpress.Xpf.Grid.FormatCondition c)
        {
            WrapExpressionConditionBase(c);
            Value1.AssignFrom(c, DevExpress.Xpf.Grid.FormatCondition.Value1Property);
            Value2.AssignFrom(c, DevExpress.Xpf.Grid.FormatCondition.Value2Property);
            ValueRule.AssignFrom(c, DevExpress.Xpf.Grid.FormatCondition.ValueRuleProperty);
        }

        void WrapTopBottomRuleFormatCondition(DevExpress.Xpf.Grid.TopBottomRuleFormatCondition c)
        {
            WrapExpressionConditionBase(c);
            Rule.AssignFrom(c, DevExpress.Xpf.Grid.TopBottomRuleFormatCondition.RuleProperty);
            Threshold.AssignFrom(c, DevExpress.Xpf.Grid.TopBottomRuleFormatCondition.ThresholdProperty);
        }
        void WrapUniqueDuplicateRuleFormatCondition(DevExpress.Xpf.Grid.UniqueDuplicateRuleFormatCondition c)
        {
            WrapExpressionConditionBase(c);
            UniqueDuplicateRule.AssignFrom(c, DevExpress.Xpf.Grid.UniqueDuplicateRuleFormatCondition.RuleProperty);
        }
        void WrapColorScaleFormatCondition(DevExpress.Xpf.Grid.ColorScaleFormatCondition c)
        {
            WrapIndicatorFormatConditionBase(c);
            ColorScaleFormat.AssignFrom(c, DevExpress.Xpf.Grid.ColorScaleFormatCondition.FormatProperty, a => ColorScaleFormatWrapper.FromDXType(c.Format));
        }
        void WrapDataBarFormatCondition(DevExpress.Xpf.Grid.DataBarFormatCondition c)
        {
            WrapIndicatorFormatConditionBase(c);
            DataBarFormat.AssignFrom(c, DevExpress.Xpf.Grid.DataBarFormatCondition.FormatProperty, a => DataBarFormatWrapper.FromDXType(c.Format));
        }

        void WrapIconSetFormatCondition(DevExpress.Xpf.Grid.IconSetFormatCondition c)
        {
            WrapIndicatorFormatConditionBase(c);
            IconSetFormat.AssignFrom(c, DevExpress.Xpf.Grid.IconSetFormatCondition.FormatProperty, a => IconSetFormatWrapper.FromDXType(c.Format));
        }

        void UnWrapFormatConditionBase(DevExpress.Xpf.Grid.FormatConditionBase c)
        {
            Expression.AssignTo(c, DevExpress.Xpf.Grid.FormatConditionBase.ExpressionProperty);
            FieldName.AssignTo(c, DevExpress.Xpf.Grid.FormatConditionBase.FieldNameProperty);
            PredefinedFormatName.AssignTo(c, DevExpress.Xpf.Grid.FormatConditionBase.PredefinedFormatNameProperty);
            IsEnabled.AssignTo(c, DevExpress.Xpf.Grid.FormatConditionBase.IsEnabledProperty);
            Fixed.AssignTo(c, DevExpress.Xpf.Grid.FormatConditionBase.FixedProperty);
            ApplyToRow.AssignTo(c, DevExpress.Xpf.Grid.FormatConditionBase.ApplyToRowProperty);
        }

        void UnWrapExpressionConditionBase(DevExpress.Xpf.Grid.ExpressionConditionBase c)
        {
            UnWrapFormatConditionBase(c);
            Format.AssignTo(c, DevExpress.Xpf.Grid.ExpressionConditionBase.FormatProperty, a => a.ToDXType());
        }

        void UnWrapIndicatorFormatConditionBase(DevExpress.Xpf.Grid.IndicatorFormatConditionBase c)
        {
            UnWrapFormatConditionBase(c);
            MaxValue.AssignTo(c, DevExpress.Xpf.Grid.IndicatorFormatConditionBase.MaxValueProperty);
            MinValue.AssignTo(c, DevExpress.Xpf.Grid.IndicatorFormatConditionBase.MinValueProperty);
            SelectiveExpression.AssignTo(c, DevExpress.Xpf.Grid.IndicatorFormatConditionBase.SelectiveExpressionProperty);
        }

        /// <summary>
        /// The type parameter is not read in this method.
        /// </summary>
        void UnWrapFormatCondition(DevExpress.Xpf.Grid.FormatCondition c, ERPDataType? type = null)
        {
            UnWrapExpressionConditionBase(c);
            Value1.AssignTo(c, DevExpress.Xpf.Grid.FormatCondition.Value1Property);
            Value2.AssignTo(c, DevExpress.Xpf.Grid.FormatCondition.Value2Property);
            ValueRule.AssignTo(c, DevExpress.Xpf.Grid.FormatCondition.ValueRuleProperty);
        }

        void UnWrapTopBottomRuleFormatCondition(DevExpress.Xpf.Grid.TopBottomRuleFormatCondition c)
        {
            UnWrapExpressionConditionBase(c);
            Rule.AssignTo(c, DevExpress.Xpf.Grid.TopBottomRuleFormatCondition.RuleProperty);
            Threshold.AssignTo(c, DevExpress.Xpf.Grid.TopBottomRuleFormatCondition.ThresholdProperty);
        }
        void UnWrapUniqueDuplicateRuleFormatCondition(DevExpress.Xpf.Grid.UniqueDuplicateRuleFormatCondition c)
        {
            UnWrapExpressionConditionBase(c);
            UniqueDuplicateRule.AssignTo(c, DevExpress.Xpf.Grid.UniqueDuplicateRuleFormatCondition.RuleProperty);
        }

        void UnWrapColorScaleFormatCondition(DevExpress.Xpf.Grid.ColorScaleFormatCondition c)
        {
            UnWrapIndicatorFormatConditionBase(c);
            ColorScaleFormat.AssignTo(c, DevExpress.Xpf.Grid.ColorScaleFormatCondition.FormatProperty, a => a.ToDXType());
        }

        void UnWrapDataBarFormatCondition(DevExpress.Xpf.Grid.DataBarFormatCondition c)
        {
            UnWrapIndicatorFormatConditionBase(c);
            DataBarFormat.AssignTo(c, DevExpress.Xpf.Grid.DataBarFormatCondition.FormatProperty, a => a.ToDXType());
        }

        void UnWrapIconSetFormatCondition(DevExpress.Xpf.Grid.IconSetFormatCondition c)
        {
            UnWrapIndicatorFormatConditionBase(c);
            IconSetFormat.AssignTo(c, DevExpress.Xpf.Grid.IconSetFormatCondition.FormatProperty, a => a.ToDXType());
        }

        /// <summary>
        /// Converts an wrapped format to an FormatConditionBase object.
        /// </summary>
        /// <returns>The unwrapped object.</returns>
        public FormatConditionBase ToDXType()
        {
            // Builds a fresh DevExpress condition of the stored kind and then copies back every
            // wrapped value. An unrecognized ConditionType yields null.
            FormatConditionBase result;
            switch (this.ConditionType)
            {
                case FormatConditionType.FormatCondition:
                    result = new FormatCondition();
                    UnWrapFormatCondition((FormatCondition)result);
                    break;
                case FormatConditionType.TopBottomRuleFormatCondition:
                    result = new TopBottomRuleFormatCondition();
                    UnWrapTopBottomRuleFormatCondition((TopBottomRuleFormatCondition)result);
                    break;
                case FormatConditionType.UniqueDuplicateRuleFormatCondition:
                    result = new UniqueDuplicateRuleFormatCondition();
                    UnWrapUniqueDuplicateRuleFormatCondition((UniqueDuplicateRuleFormatCondition)result);
                    break;
                case FormatConditionType.ColorScaleFormatCondition:
                    result = new ColorScaleFormatCondition();
                    UnWrapColorScaleFormatCondition((ColorScaleFormatCondition)result);
                    break;
                case FormatConditionType.DataBarFormatCondition:
                    result = new DataBarFormatCondition();
                    UnWrapDataBarFormatCondition((DataBarFormatCondition)result);
                    break;
                case FormatConditionType.IconSetFormatCondition:
                    result = new IconSetFormatCondition();
                    UnWrapIconSetFormatCondition((IconSetFormatCondition)result);
                    break;
                default:
                    return null;
            }
            return result;
        }

        /// <summary>
        /// Upgrades layouts that were stored before version 2. Their field paths are re-cased by
        /// GetFieldName, and the object is then marked current so the upgrade is not applied a
        /// second time.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // A condition without a field name (an expression-only row condition) has nothing to
            // re-case.
            if (this.Version < 2 && this.FieldName.Value != null)
            {
                var fieldName = GetFieldName(this.FieldName.Value);
                this.FieldName.Value = fieldName;
            }
            this.Version = CurrentVersion;
        }
    }
}
