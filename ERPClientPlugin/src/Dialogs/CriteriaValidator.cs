/*
 * Checks a criteria expression from the DevExpress expression editor against a tree of ERPDataInfo
 * nodes, adding errors to the inherited list or throwing exceptions. CriteriaValidatorProvider
 * gives the editor a new CriteriaValidator for each context. The validator walks the operator tree
 * through its Visit overrides. Property operands are resolved by FindFilterProperty against a
 * stack of scopes whose last entry is the innermost, and compared operands are checked for type
 * convertibility. Aggregates are validated by a child validator whose scope stack adds the
 * collection, and its errors are merged back.
 */
using System;
using System.Linq;
using DevExpress.Data;
using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Data.Filtering;
using DevExpress.Data.Native;
using DevExpress.DataAccess.Localization;
using DevExpress.DataAccess.Native.ExpressionEditor;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	#region CriteriaValidator

	class CriteriaValidator : DevExpress.Data.Filtering.Helpers.ErrorsEvaluatorCriteriaValidator
	{
		/// <summary>
		/// A shared empty list is passed to the base class, because property lookup here goes
		/// through editorDataInfo instead.
		/// </summary>
		static readonly System.Collections.Generic.List<IBoundProperty> emptyPropertyList = new System.Collections.Generic.List<IBoundProperty>();

		readonly ExpressionEditorContext context;
		readonly System.Collections.Generic.IEnumerable<IBoundProperty> parameters;
		readonly System.Collections.Generic.IEnumerable<ICustomFunctionOperator> functions;
		/// <summary>
		/// Scope stack: index 0 is the outermost data info, and the last element is the scope of
		/// the nearest enclosing aggregate.
		/// </summary>
		readonly ERPDataInfo[] editorDataInfo;
		/// <summary>
		/// Chooses whether names in the expression are matched against FieldName or DisplayName.
		/// </summary>
		readonly bool useFieldNames;

		public CriteriaValidator(ExpressionEditorContext context, ERPDataInfo info, bool useFieldNames)
			: this(context, new ERPDataInfo[] { info }, useFieldNames)
		{
		}

		internal CriteriaValidator(ExpressionEditorContext context, ERPDataInfo[] info, bool useFieldNames)
			: base(emptyPropertyList)
		{
			this.context = context;
			this.editorDataInfo = info;
			this.useFieldNames = useFieldNames;
			// Parameters and custom functions are copied into lists once, so each Visit call
			// searches a fixed snapshot of the context.
			this.parameters = context.Parameters.Select(a => new BoundProperty(a.Name, a.Type)).ToList();
			this.functions = context.Functions.Where(a => a.CustomFunctionOperator != null).Select(a => a.CustomFunctionOperator).ToList();
		}

		protected override string InvalidPropertyMessage
		{
			get
			{
				return tr._("error-invalid-property-in-criteria");
			}
		}

		public override void Visit(FunctionOperator theOperator)
		{
			base.Visit(theOperator);
			if (theOperator.OperatorType == FunctionOperatorType.Custom)
			{
				// A custom function carries its name as its first operand; if that operand is not
				// a constant, the name is not checked.
				var cf = theOperator.Operands[0] as ConstantValue;
				if (cf == null)
				{
					return;
				}
				string functionName = cf.Value.ToString();
                // The name is looked up case-insensitively among the context's functions first,
                // then among functions registered globally with CriteriaOperator.
                if (
					(CustomFunctions.FirstOrDefault((a) => { return string.Equals(a.Name, functionName, StringComparison.OrdinalIgnoreCase); })
                        ?? CriteriaOperator.GetCustomFunction(functionName)) == null)
				{
					errors.Add(new DevExpress.Data.Filtering.Helpers.CriteriaValidatorError(string.Format(DataAccessLocalizer.GetString(DataAccessStringId.UnknownFunction), functionName)));
				}
			}
		}

		public override void Visit(OperandValue theOperand)
		{
			base.Visit(theOperand);
			var parameter = theOperand as OperandParameter;
			if (parameter != null)
			{
				// Unlike function names, parameter names must match exactly, including case.
				if (!Parameters.Any((a) => { return string.Equals(a.Name, parameter.ParameterName, StringComparison.Ordinal); }))
				{
					errors.Add(new DevExpress.Data.Filtering.Helpers.CriteriaValidatorError(
						string.Format(DataAccessLocalizer.GetString(DataAccessStringId.CriteriaInvalidParameter), parameter.ParameterName)));
				}
			}
		}

		protected System.Collections.Generic.IEnumerable<IBoundProperty> Parameters
		{
			get
			{
				return this.parameters;
			}
		}

		protected System.Collections.Generic.IEnumerable<ICustomFunctionOperator> CustomFunctions
		{
			get
			{
				return this.functions;
			}
		}

		public override void Visit(BetweenOperator theOperator)
		{
			// The test expression is checked against both bounds, so a constant of the wrong type
			// on either side fails.
			IntValidateOperandType(theOperator.TestExpression, theOperator.BeginExpression);
			IntValidateOperandType(theOperator.TestExpression, theOperator.EndExpression);
			Validate(theOperator.TestExpression);
			Validate(theOperator.EndExpression);
			Validate(theOperator.BeginExpression);
		}
		public override void Visit(BinaryOperator theOperator)
		{
			IntValidateOperandType(theOperator.LeftOperand, theOperator.RightOperand);
			Validate(theOperator.LeftOperand);
			Validate(theOperator.RightOperand);
		}

		public override void Visit(UnaryOperator theOperator)
		{
			Validate(theOperator.Operand);
		}

		public override void Visit(InOperator theOperator)
		{
			foreach (CriteriaOperator op in theOperator.Operands)
			{
				IntValidateOperandType(theOperator.LeftOperand, op);
			}
			Validate(theOperator.LeftOperand);
			Validate(theOperator.Operands);
		}

		public override void Visit(GroupOperator theOperator)
		{
			foreach (CriteriaOperator op in theOperator.Operands)
			{
				// Only constant operands are type-checked here, and each must convert to bool;
				// properties and nested operators pass and are validated recursively below.
				if (!IntVerifyOperandType(op, typeof(bool)))
				{
					throw new Exception(tr._("error-criteria-invalid-operand-group"));
				}
			}
			Validate(theOperator.Operands);
		}

		public override void Visit(OperandProperty theOperand)
		{
			if (theOperand == null)
			{
				throw new Exception("OperandProperty is Null");
			}
			ERPDataInfo info = FindFilterProperty(theOperand);
			// A property is accepted only when it resolves, is not a list and has
			// CanCreateExpression set; lists are reached through Visit(AggregateOperand).
			if (info == null || info.IsList || !info.CanCreateExpression)
			{
				throw new Exception(string.Format(this.InvalidPropertyMessage, theOperand.PropertyName));
			}
		}

		public override void Visit(AggregateOperand theOperand)
		{
			// A top-level aggregate is rejected before CollectionProperty is used.
			if (theOperand.IsTopLevel)
			{
				throw new InvalidOperationException(tr._("error-isnested-error"));
			}
			ERPDataInfo info = FindFilterProperty(theOperand.CollectionProperty);
			if (info == null || !info.IsList)
			{
				throw new Exception(string.Format(this.InvalidPropertyMessage, theOperand.CollectionProperty.PropertyName));
			}
			// The child validator has the collection as its innermost scope, so names in Condition
			// and AggregatedExpression resolve against the collection's info, and ^. steps back
			// out to this validator's scopes.
			CriteriaValidator validator = new CriteriaValidator(this.context, editorDataInfo.Concat(new ERPDataInfo[] { info }).ToArray(), useFieldNames);
			if (!object.Equals(theOperand.Condition, null))
			{
				validator.Validate(theOperand.Condition);
			}
			if (!object.Equals(theOperand.AggregatedExpression, null))
			{
				validator.Validate(theOperand.AggregatedExpression);
			}
			errors.AddRange(validator.errors);
		}

		private Type GetFilterType(ERPDataInfo info)
		{
			Type type = info.FieldType;
			// Nullable types are unwrapped, so an int? field is compared as int.
			if (type != null && type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
			{
				return type.GetGenericArguments()[0];
			}
			return type;
		}

		protected void IntValidateOperandType(CriteriaOperator op1, CriteriaOperator op2)
		{
			ERPDataInfo filterProperty;
			if (!IntVerifyOperandType(op1, op2, out filterProperty))
			{
				// The message names the property in the same form the expression uses, either
				// FieldName or DisplayName.
				string filterPropertyName = filterProperty != null ? (useFieldNames ? filterProperty.FieldName : filterProperty.DisplayName) : string.Empty;
				throw new Exception(tr._("error-criteria-invalid-data-type-operand", filterPropertyName));
			}
		}

		protected bool IntVerifyOperandType(CriteriaOperator op1, CriteriaOperator op2, out ERPDataInfo filterProperty)
		{
			OperandValue operandValue = null;
			filterProperty = null;
			// Only a property compared with a constant, in either order, is checked; any other
			// pair, such as two properties, returns true.
			if (op1 is OperandProperty && op2 is OperandValue)
			{
				filterProperty = FindFilterProperty((OperandProperty)op1);
				operandValue = (OperandValue)op2;
			}
			if (op1 is OperandValue && op2 is OperandProperty)
			{
				filterProperty = FindFilterProperty((OperandProperty)op2);
				operandValue = (OperandValue)op1;
			}
			if (filterProperty != null)
			{
				// Conversion is tried from the constant's type to the field type first, then the
				// other way; a null constant counts as object, and success in either direction
				// accepts the pair.
				if (!DevExpress.Data.Filtering.Helpers.TypeConvertionValidator.CanConvertType(operandValue.Value != null ? operandValue.Value.GetType() : typeof(object), GetFilterType(filterProperty)))
				{
					return DevExpress.Data.Filtering.Helpers.TypeConvertionValidator.CanConvertType(GetFilterType(filterProperty), operandValue.Value != null ? operandValue.Value.GetType() : typeof(object));
				}
				return true;
			}
			return true;
		}

		protected bool IntVerifyOperandType(CriteriaOperator op, Type type)
		{
			return !(op is OperandValue) || (DevExpress.Data.Filtering.Helpers.TypeConvertionValidator.CanConvert((op as OperandValue).Value, type));
		}

		private ERPDataInfo FindFilterProperty(OperandProperty memberAccessExpression)
		{
			if (!object.Equals(memberAccessExpression, null))
			{
				if (editorDataInfo.Length == 0)
				{
					return null;
				}
				string propertyName = memberAccessExpression.PropertyName;
				int editorDataInfoIndex = editorDataInfo.Length - 1;
				ERPDataInfo deepestEditorDescriptionInfo = editorDataInfo[editorDataInfoIndex];
				// Each leading ^. moves one scope outward: with three scopes, ^.^.Name is looked
				// up as Name in scope 0, and a further ^. throws.
				while (propertyName.StartsWith("^."))
				{
					if (editorDataInfoIndex == 0)
					{
						throw new InvalidOperationException(tr._("error-invalid-property {0}.", memberAccessExpression.PropertyName));
					}
					editorDataInfoIndex--;
					deepestEditorDescriptionInfo = editorDataInfo[editorDataInfoIndex];
					propertyName = propertyName.Remove(0, 2);
				}
				var path = propertyName.Split(new char[] { '.' });
				return FindFilterPropertyHelper(deepestEditorDescriptionInfo, path, true);
			}
			else
			{
				return null;
			}
		}

		private ERPDataInfo FindFilterPropertyHelper(ERPDataInfo descriptionInfo, string[] path, bool findAsGlobal)
		{
			if (path == null || path.Length == 0)
            {
				return null;
            }
			ERPDataInfo result = null;
			if (descriptionInfo.IsRootContainer)
			{
				// A root container is not matched by name itself; each non-global list child is
				// searched in turn, and the first hit wins.
				foreach (ERPDataInfo globalChild in descriptionInfo.Children.Where((m) => m.IsList && !m.IsGlobal))
				{
					result = FindFilterPropertyHelper(globalChild, path, findAsGlobal);
                    if (result != null)
                    {
						return result;
                    }
				}
			}
			else
			{
				// Outside a root container, the first path segment is matched against non-global
				// children by the chosen name.
				result = descriptionInfo.Children.FirstOrDefault((a) => !a.IsGlobal && (useFieldNames ? a.FieldName : a.DisplayName) == path[0]);
			}

			// Check global properties list;
			if (result == null && findAsGlobal)
			{
				// Global infos are consulted only for the first segment, because the recursion
				// below passes findAsGlobal as false.
				result = descriptionInfo.GlobalInfos.FirstOrDefault((a) => (useFieldNames ? a.FieldName : a.DisplayName) == path[0]);
			}

			// Not found in this scope.
			if (result == null)
			{
				return null;
			}

			// Check for invalid multi-path lambda expression.
			if (result.IsList && path.Length > 1)
			{
				// A list cannot be navigated with a dotted path; its members have to be reached
				// through an aggregate.
				throw new InvalidOperationException(tr._("error-invalid-criteria exp '{0}.{1}'", string.Join(".", path.Skip(1)), path[0]));
			}

			// Normalized path?
			if (!result.ConcatenateInternalNames && useFieldNames)
			{
				// With field names and ConcatenateInternalNames unset, FindChild resolves the
				// whole dotted path at once, and its last match is taken.
				return result.FindChild(string.Join(".", path), (a) => a.FieldName).LastOrDefault();
			}

			// Return child if done initial scope search.
			if (path.Length > 1)
			{
				// Otherwise the remaining segments are resolved one level at a time under the
				// matched node.
				return FindFilterPropertyHelper(result, path.Skip(1).ToArray(), false);
			}
			return result;
		}
	}
	#endregion

	#region CriteriaValidatorProvider
	class CriteriaValidatorProvider : ICriteriaOperatorValidatorProvider
	{
		readonly ERPDataInfo info;
		readonly bool useFieldNames;

		public CriteriaValidatorProvider(ERPDataInfo info, bool useFieldNames)
		{
			this.info = info;
			this.useFieldNames = useFieldNames;
		}

		/// <summary>
		/// Each call creates a fresh validator, so no errors carry over between editor contexts.
		/// </summary>
		public DevExpress.Data.Filtering.Helpers.ErrorsEvaluatorCriteriaValidator GetCriteriaOperatorValidator(ExpressionEditorContext context)
		{
			return new CriteriaValidator(context, this.info, this.useFieldNames);
		}
	}
	#endregion
}
