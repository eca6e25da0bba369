/*
 * Rewrites DevExpress criteria trees between internal field names and display names, with
 * fromEditor choosing the direction, and swaps string constants for constant custom functions. A
 * stack of ERPDataInfo scopes follows aggregate nesting, so paths beginning with "^." resolve
 * against outer scopes. Property names are changed in place on the visited operands. The file also
 * holds a WPF value converter between criteria and strings, and a visitor that expands custom
 * functions implementing ICustomFunctionExpandableToSimple.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.DataProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class CriteriaOperaterOperandConverter : ClientCriteriaVisitorBase
	{
		/// <summary>
		/// Scope stack: the constructor's info sits at the bottom, and each aggregate being
		/// processed sits above it.
		/// </summary>
		Stack<ERPDataInfo> elements;
		private bool fromEditor;
		private Func<ERPDataInfo, string> getInternalName;
		/// <summary>
		/// Maps each constant to its function name; functions passed to the constructor are added
		/// after the globally registered ones, so they win on a duplicate constant.
		/// </summary>
		private Dictionary<string, string> knownConstants;

		CustomFunctionCollection _customFunctions;
		public CriteriaOperaterOperandConverter(ERPDataInfo info, bool fromEditor, Func<ERPDataInfo, string> getInternalName = null, IEnumerable<DevExpress.Data.Filtering.ICustomFunctionOperator> customFunctions = null)
		{
			elements = new Stack<ERPDataInfo>();
			elements.Push(info);
			this.fromEditor = fromEditor;
			this.getInternalName = getInternalName ?? ((a) => a.FieldName);
			knownConstants = new Dictionary<string, string>();
			_customFunctions = new CustomFunctionCollection();

			foreach (var op in CriteriaOperator.GetCustomFunctions())
			{
				if (op is CustomFunctions.IConstantCustomFunction)
				{
					knownConstants[(op as CustomFunctions.IConstantCustomFunction).Constant] = op.Name;
				}
			}
			if (customFunctions != null)
			{
				foreach (var op in customFunctions)
				{
					_customFunctions.Add(op);
					if (op is CustomFunctions.IConstantCustomFunction)
					{
						knownConstants[(op as CustomFunctions.IConstantCustomFunction).Constant] = op.Name;
					}
				}
			}
		}

		/// <summary>
		/// Name written into the output path: internal names when coming from the editor, display
		/// names otherwise. getCompareFieldName is the opposite and matches incoming segments.
		/// </summary>
		private Func<ERPDataInfo, string> getDisplayFieldName()
		{
			if(fromEditor)
			{
				return getInternalName;
			}
			return a => a.DisplayName;
		}
		private Func<ERPDataInfo, string> getCompareFieldName()
		{
			if(fromEditor)
			{
				return a => a.DisplayName;
			}
			return getInternalName;
		}


		protected override CriteriaOperator Visit(AggregateOperand theOperand, bool processCollectionProperty)
		{
			ERPDataInfo aggregatedInfo = null;
			// Resolving the collection property also rewrites its name in place; if it cannot be
			// resolved, the aggregate falls back to the base visit without pushing a scope.
			if (processCollectionProperty && !ReferenceEquals(theOperand.CollectionProperty, null))
			{
				findElement(theOperand.CollectionProperty, out aggregatedInfo);
			}
			else
			{
				// With no collection, the current scope is pushed again, so each aggregate still
				// adds one stack level for "^." counting.
				aggregatedInfo = elements.Peek();
			}
			if (aggregatedInfo != null)
			{
				try
				{
					elements.Push(aggregatedInfo);
					theOperand.Condition = Process(theOperand.Condition);
					theOperand.AggregatedExpression = Process(theOperand.AggregatedExpression);
				}
				finally
				{
					// Popping in finally keeps the stack balanced even when processing the
					// condition throws.
					elements.Pop();
				}
				return theOperand;
			}
			return base.Visit(theOperand, processCollectionProperty);
		}

		private bool findElement(OperandProperty elem, out ERPDataInfo result)
		{
			// Reverse yields bottom to top, and the new stack pushes in that order, so its top
			// equals the real top; popping then walks outward without touching elements.
			Stack<ERPDataInfo> workStack = new Stack<ERPDataInfo>(elements.Reverse());

			string rest = elem.PropertyName;
			result = workStack.Pop();
			string upDepth = string.Empty;
			// Each leading "^." moves one scope outward. Example: with scopes [root, orders],
			// "^.Name" resolves against root. Having more prefixes than scopes fails.
			while (rest.StartsWith("^."))
			{
				if (workStack.Count == 0)
				{
					return false;
				}
				result = workStack.Pop();
				rest = rest.Remove(0, 2);
				upDepth += "^.";
			}

			if (result == null)
			{
				return false;
			}

			List<ERPDataInfo> results = new List<ERPDataInfo>();
			// look for the child and change propertyname
			if (!string.IsNullOrEmpty(rest))
			{
				bool first = true;
				// Only the first segment may match global infos. A segment can resolve to several
				// infos, and all of them are appended before the last becomes the parent of the
				// next segment.
				foreach (var subelem in rest.Split('.'))
				{
					var subresult = findChild(result, subelem, first);

					if (subresult == null || subresult.Length == 0)
					{
						result = null;
						break;
					}
					results.AddRange(subresult);
					result = results.Last();
					first = false;
				}
			}

			if (result != null)
			{
				if (!fromEditor)
				{
					// Example: segments resolved to [Customer, Name] become "Customer.Name" in
					// display names, with the original "^." prefix kept.
					elem.PropertyName = upDepth + string.Join(".", results.Select(getDisplayFieldName()));
				}
				else
				{
					// Toward internal names, infos without ConcatenateInternalNames are left out
					// of the joined path.
					elem.PropertyName = upDepth + string.Join(".", results.Where(a => a.ConcatenateInternalNames)
						.Select(getDisplayFieldName()));
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		protected override CriteriaOperator Visit(OperandProperty theOperand)
		{
			ERPDataInfo result;
			if (findElement(theOperand, out result))
			{
				return theOperand;
			}
			else
			{
				return base.Visit(theOperand);
			}
		}

		protected override CriteriaOperator Visit(OperandValue theOperand)
		{
			// Only away from the editor: a string equal to a known constant becomes a custom
			// function call carrying that function's name. Visit(FunctionOperator) reverses this
			// for the editor direction.
			if (!fromEditor)
			{
				if (theOperand.Value is string)
				{
					var val = theOperand.Value as string;
					if (knownConstants.ContainsKey(val))
					{
						return new FunctionOperator(FunctionOperatorType.Custom, new ConstantValue(knownConstants[val]));
					}
				}
			}
			return base.Visit(theOperand);
		}

		private ERPDataInfo[] findChild(ERPDataInfo parent, string search, bool first)
		{
			if (first)
			{
				var global = parent.GlobalInfos?.FirstOrDefault(x => getCompareFieldName()(x) == search);
				if (global != null)
				{
					return new[] { global };
				}
			}

			ERPDataInfo result = null;
			// Here children are matched one level at a time. Otherwise the parent's FindChild
			// searches the combined "parent.search" name and may return several infos.
			if (parent.ConcatenateInternalNames || fromEditor)
			{
				result = parent.Children?.FirstOrDefault(x => getCompareFieldName()(x) == search);
			}
			else
			{
				return parent.FindChild(getCompareFieldName()(parent) + "." + search, getCompareFieldName()).ToArray();
			}

			// A root container that has no direct match retries on its first non-global child,
			// with globals no longer searched.
			if (result == null && parent.IsRootContainer)
			{
				var child = parent.Children?.FirstOrDefault(c => !c.IsGlobal);
				if (child != null)
				{
					return findChild(child, search, false);
				}
			}


			if (result == null)
			{
				return null;
			}

			return new[] { result };
		}

		protected override CriteriaOperator Visit(FunctionOperator theOperator)
		{
			if (this.fromEditor && theOperator.OperatorType == FunctionOperatorType.Custom)
			{
				string name = null;
				// The function name must be a string in the first operand; if it is absent, empty
				// or not a string, an exception is thrown.
				if (theOperator.Operands.Count >= 1)
				{
					if (theOperator.Operands[0] is OperandValue)
					{
						name = (theOperator.Operands[0] as OperandValue).Value as string;
					}
				}
                if (string.IsNullOrEmpty(name))
                {
                    throw new InvalidOperationException("Custom function name expected.");
                }
				ICustomFunctionOperator fnc = null;
				if(_customFunctions != null)
					fnc = _customFunctions.GetCustomFunction(name);
				if (fnc == null)
					fnc = CriteriaOperator.GetCustomFunction(name);
				if (fnc is CustomFunctions.IConstantCustomFunction)
				{
					return new ConstantValue((fnc as CustomFunctions.IConstantCustomFunction).Constant);
				}
			}
			return base.Visit(theOperator);
		}
	}

	/// <summary>
	/// A single routine serves both directions, chosen by targetType. Null passes through, a string
	/// is parsed into a CriteriaOperator, and a CriteriaOperator is turned into its string. Any
	/// other pairing throws.
	/// </summary>
	public class CriteriaOperatorStringConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Convert(value, targetType);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Convert(value, targetType);
		}

		private object Convert(object value, Type targetType)
		{
			if (value == null)
			{
				return null;
			}
			if (targetType == typeof(CriteriaOperator))
			{
				if (value is string filter3)
				{
					return CriteriaOperator.Parse(filter3);
				}
			}
			if (targetType == typeof(string))
			{
				if (value is CriteriaOperator filter2)
				{
					return filter2.ToString();
				}
			}
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Expand the custom functions which implement
	/// interface: ICustomFunctionExpandableToSimple
	/// </summary>
	class CriteriaSimplifier : ClientCriteriaVisitorBase
	{
		private DevExpress.PivotGrid.DataCalculation.ICustomFunctionsProvider customFunctions;
		CriteriaSimplifier(DevExpress.PivotGrid.DataCalculation.ICustomFunctionsProvider customFunctions)
		{
			this.customFunctions = customFunctions;
		}

		/// <summary>
		/// The constructor is private, so this is the only way to run the simplifier.
		/// </summary>
		public static CriteriaOperator Simplify(CriteriaOperator input, DevExpress.PivotGrid.DataCalculation.ICustomFunctionsProvider customFunctions)
		{
			var peerWithoutChanges = new CriteriaSimplifier(customFunctions);
			return peerWithoutChanges.Process(input);
		}

		protected override CriteriaOperator Visit(FunctionOperator theOperator)
		{
			var name = theOperator.ExtractFunctionName();
			if (customFunctions.GetCustomFunction(name) is DevExpress.PivotGrid.ServerMode.Queryable.ICustomFunctionExpandableToSimple cfn)
			{
				// Operands are processed first, so expandable functions nested in arguments are
				// expanded too. The expanded result is returned without being visited again.
				return cfn.Expand(new CriteriaOperatorCollection(theOperator.Operands.Select(a => base.Process(a))), false);
			}
			return base.Visit(theOperator);
		}
	}
}
