/*
 * Supplies expression-editor autocomplete items and column lookups from a tree of ERPDataInfo
 * nodes rooted at the info passed in. GetAutoCompleteItems reads the token at the caret through
 * the editor's context collector. After an operator, bracket or comma it offers the children of
 * the node the typed path reaches, and with no path it adds top-level properties, lists, functions
 * or operators. GetColumnInfo and GetDynamicColumn resolve paths through the FindModelItem
 * overloads, which walk a stack of ancestor nodes and search names, globals and list children to a
 * fixed depth. The useFieldNames flag decides whether field names or display names are matched and
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.DataAccess.ExpressionEditor;
using DevExpress.XtraReports.Native.ExpressionEditor;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    internal class AutoCompleteDataProvider : AutoCompleteItemsProvider, IColumnDynamicProvider
    {
        /// <summary>
        /// Uses reflection to get value of "Dynamic" property.
        /// </summary>
        private static PropertyInfo dynamicColumnMarkPropertyInfo = typeof(ColumnDynamicArguments).GetProperty("Dynamic", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Root of the data tree; may be null, in which case path lookups return null and only
        /// functions or operators are offered.
        /// </summary>
        private ERPDataInfo info;
        private ExpressionEditorContext editorContext;
        /// <summary>
        /// Read by GetItemName, so it governs both the names matched during path lookup and the
        /// text of every item produced.
        /// </summary>
        private bool useFieldNames;

        public AutoCompleteDataProvider(ExpressionEditorContext context, ERPDataInfo info, bool useFieldNames)
            : base(context)
        {
            this.info = info;
            this.editorContext = context;
            this.useFieldNames = useFieldNames;
        }


        /// <summary>
        /// Property items come first, sorted by Value, followed by identifier items in their own
        /// order; both can appear in one result.
        /// </summary>
        public override IEnumerable<AutoCompleteItem> GetAutoCompleteItems(string expression, int caretPosition)
        {
            CollectorContext context = AutoCompleteItemsProviderContextCollector.GetContext(expression, caretPosition, true);
            List<AutoCompleteItem> result = new List<AutoCompleteItem>();

            if (context.TokenType == TokenType.Operator ||
                context.TokenType == TokenType.BracketOpen ||
                context.TokenType == TokenType.BracketClose ||
                context.TokenType == TokenType.Comma)
            {
                // GetPropertyItems yields nothing for an empty path, so this only contributes when
                // a member path precedes the caret.
                result.AddRange(GetPropertyItems(context.Path, context.PreTypedString).OrderBy(x => x.Value));
            }
            if (context.Path.Length == 0)
            {
                result.AddRange(GetIdentifierItems(expression, caretPosition));
            }
            return result;
        }

        public ColumnInfo GetColumnInfo(ColumnDynamicArguments arguments)
        {
            // If the property is not found, the null-conditional gives null and GetValueOrDefault
            // turns it into false, so the ordinary path-based lookup is used.
            if (((bool?)dynamicColumnMarkPropertyInfo?.GetValue(arguments)).GetValueOrDefault())
            {
                // Dynamic names containing a space are never resolved and yield no column.
                if (arguments.ColumnName.Contains(" "))
                {
                    return null;
                }
                return GetDynamicColumn(arguments);
            }

            CollectorContext context = AutoCompleteItemsProviderContextCollector.GetContext(arguments.Expression, arguments.CaretPosition, false);

            // When the caret is on an opening bracket, the context is read again one position to
            // the right, from the token after the bracket.
            if (context.TokenType == TokenType.BracketOpen)
            {
                context = AutoCompleteItemsProviderContextCollector.GetContext(arguments.Expression, arguments.CaretPosition + 1, false);
            }


            if (context.Path == null || context.Path.Length == 0)
            {
                return null;
            }

            var dataInfo = FindModelItem(info, context.Path);

            // Null when any path segment fails to resolve.
            return dataInfo != null ? new ERPColumnInfo(dataInfo, useFieldNames) : null;
        }

        private string GetItemName(ERPDataInfo erpData)
        {
            // A null name becomes empty, which keeps the StartsWith calls in GetPropertyItems from
            // being made on null.
            var temp = useFieldNames ? erpData.FieldName : erpData.DisplayName;

            return temp ?? string.Empty;
        }

        private ERPDataInfo FindModelItem(ERPDataInfo startInfo, string[] path)
        {
            if (startInfo == null)
            {
                return null;
            }

            // The ancestor stack starts with the root alone.
            return FindModelItem(new[] { startInfo }, path);
        }

        /// <summary>
        /// startInfos works as a stack: its last element is the current node and earlier ones are
        /// its ancestors. Each resolved segment is pushed, and "^" pops one level. Example: path
        /// ["A","^","B"] from [root] resolves A giving [root,A], pops back to [root], then returns
        /// B found under root.
        /// </summary>
        private ERPDataInfo FindModelItem(ERPDataInfo[] startInfos, string[] path)
        {
            if (path == null || path.Length == 0)
            {
                // The stack never becomes empty here, because pops below always keep at least one
                // element.
                return startInfos.LastOrDefault();
            }

            var item = path[0];

            if (item == "^")
            {
                // The root is never popped, so extra "^" segments stay at the root.
                startInfos = (startInfos.Length > 1) ? startInfos.Take(startInfos.Length - 1).ToArray() : startInfos;
                return FindModelItem(startInfos, path.Skip(1).ToArray());
            }

            // Each pass removes the first two characters and pops one level, again keeping the
            // root.
            while (item.StartsWith("."))
            {
                startInfos = (startInfos.Length > 1) ? startInfos.Take(startInfos.Length - 1).ToArray() : startInfos;
                item = item.Remove(0, 2);
            }


            // A segment may itself contain dots; its parts are resolved from the current node,
            // with global infos allowed for the first part.
            var recentItem = FindModelItem(startInfos.Last(), item.Split('.'), true, 0);
            // A failing segment ends the lookup with null; the final segment returns its node
            // without pushing it.
            if (recentItem == null || path.Length == 1)
            {
                return recentItem;
            }

            return FindModelItem(startInfos.Concat(new[] { recentItem }).ToArray(), path.Skip(1).ToArray());
        }

        /// <summary>
        /// Looks for a non-global child matching the first part, then a global info if allowed,
        /// then the remaining parts below that match. Failing that, it descends into list children
        /// with the same path. Both descents raise currentLevel, which stops at 4, so a name inside
        /// three nested lists is found but one inside four is not.
        /// </summary>
        private ERPDataInfo FindModelItem(ERPDataInfo startInfo, string[] path, bool checkGlobalInfos, int currentLevel)
        {
            const int maxLevels = 4;

            if (currentLevel >= maxLevels)
            {
                return null;
            }

            if (path == null || path.Length == 0)
            {
                return null;
            }

            // The == comparison is ordinal and case-sensitive.
            var result = startInfo.Children.FirstOrDefault(x => !x.IsGlobal && GetItemName(x) == path.First());

            if (result == null && checkGlobalInfos)
            {
                result = startInfo.GlobalInfos.FirstOrDefault(x => GetItemName(x) == path.First());
            }

            if (result != null)
            {
                if (path.Length == 1)
                {
                    return result;
                }

                // Later parts never consult global infos; if they fail, the search falls through
                // to the list children instead of returning null.
                result = FindModelItem(result, path.Skip(1).ToArray(), false, currentLevel + 1);

                if (result != null)
                {
                    return result;
                }
            }

            // Lists are searched in child order and the first hit wins, so a duplicate name in a
            // later list is never reached.
            foreach (ERPDataInfo child in startInfo.Children.Where(n => n.IsList))
            {
                result = FindModelItem(child, path, checkGlobalInfos, currentLevel + 1);
                if (result != null)
                    return result;
            }

            return null;
        }


        private IEnumerable<AutoCompleteItem> GetIdentifierItems(string expression, int caretPosition)
        {
            var lexer = new CriteriaLexerTokenHelper(expression);
            // Nothing is offered inside quoted text.
            if (lexer.GetTokenType(caretPosition) == TokenType.Quote)
            {
                yield break;
            }
            var prevToken = FindNextTokenTypeForIntelliSense(lexer, caretPosition);

            // After an identifier, "*" or "-" token the editor's operators are offered; otherwise
            // operands and functions are offered.
            if (prevToken == TokenType.Identifier || prevToken == TokenType.Star || prevToken == TokenType.Minus)
            {
                foreach (OperatorInfo info in editorContext.Operators)
                {
                    yield return new AutoCompleteItem(info.Name, info.Description, AutoCompleteItemKind.Operator);
                }
            }
            else
            {
                if (this.info != null)
                {
                    List<AutoCompleteItem> propertyNameItems = new List<AutoCompleteItem>();

                    foreach (var dataInfo in this.info.Children.Where(x => !x.IsGlobal))
                    {
                        // A list directly under a root container is replaced by its own non-global
                        // fields that have a FieldName; the list itself is not offered.
                        if (dataInfo.IsList && this.info.IsRootContainer)
                        {
                            foreach (var nested in dataInfo.Children.Where(x => !x.IsGlobal && !string.IsNullOrEmpty(x.FieldName)))
                            {
                                propertyNameItems.Add(new AutoCompleteItem(GetItemName(nested), nested.Description, AutoCompleteItemKind.Property));
                            }

                            continue;
                        }
                        propertyNameItems.Add(new AutoCompleteItem(GetItemName(dataInfo), dataInfo.Description, AutoCompleteItemKind.Property));
                    }

                    // Properties come sorted by Value, then global complex children as List items
                    // in tree order, then functions.
                    foreach (var item in propertyNameItems.OrderBy(x => x.Value))
                    {
                        yield return item;
                    }

                    foreach (var dataInfo in this.info.Children.Where(x => x.IsGlobal && x.IsComplex))
                    {
                        yield return new AutoCompleteItem(GetItemName(dataInfo), dataInfo.Description, AutoCompleteItemKind.List);
                    }
                }

                foreach (var function in editorContext.Functions)
                {
                    // Capitalized names use invariant-culture upper-casing.
                    var functionName = editorContext.OptionsBehavior.CapitalizeFunctionNames
                        ? function.DisplayName.ToUpperInvariant()
                        : function.DisplayName;

                    yield return new AutoCompleteItem(functionName, function.Description, AutoCompleteItemKind.Function);
                }
            }
        }

        private IEnumerable<AutoCompleteItem> GetPropertyItems(string[] path, string startsWith)
        {
            if (path.Length == 0)
            {
                yield break;
            }

            // The node the path reaches supplies the candidates, filtered by the typed prefix; a
            // blank prefix keeps all of them.
            var dataInfo = path == null || path.Length == 0 ? this.info : FindModelItem(this.info, path);
            if (dataInfo != null)
            {
                foreach (var item in dataInfo.Children.Where(x => !x.IsGlobal))
                {
                    if (item.IsList && dataInfo.IsRootContainer)
                    {
                        foreach (var nested in item.Children.Where(x => !x.IsGlobal && !string.IsNullOrEmpty(x.FieldName)))
                        {
                            // StartsWith(string) here is case-sensitive and culture-sensitive.
                            if (string.IsNullOrWhiteSpace(startsWith) || GetItemName(nested).StartsWith(startsWith))
                            {
                                yield return new AutoCompleteItem(GetItemName(nested), nested.Description, AutoCompleteItemKind.Property);
                            }
                        }

                        continue;
                    }

                    // Unlike GetIdentifierItems, direct children without a FieldName are skipped
                    // here.
                    if (!string.IsNullOrEmpty(item.FieldName) &&
                        (string.IsNullOrWhiteSpace(startsWith) || GetItemName(item).StartsWith(startsWith)))
                    {
                        yield return new AutoCompleteItem(GetItemName(item), item.Description, AutoCompleteItemKind.Property);
                    }
                }
            }
        }

        private ColumnInfo GetDynamicColumn(ColumnDynamicArguments arguments)
        {
            var name = arguments.ColumnName;

            // Empty names and names starting with ".", or ending with a space or ")", produce
            // null.
            if (!string.IsNullOrEmpty(name) &&
                !name.StartsWith(".", StringComparison.Ordinal) &&
                !name.EndsWith(" ", StringComparison.Ordinal) &&
                !name.EndsWith(")", StringComparison.Ordinal))
            {
                CollectorContext context = AutoCompleteItemsProviderContextCollector.GetContext(arguments.Expression, arguments.CaretPosition, false);

                if (context.TokenType == TokenType.BracketOpen)
                {
                    context = AutoCompleteItemsProviderContextCollector.GetContext(arguments.Expression, arguments.CaretPosition + 1, false);
                }

                // The typed name overwrites the last segment of the context path, writing into
                // that array; with no context path it forms a one-segment path.
                var path = context.Path == null || context.Path.Length == 0
                    ? new[] { name }
                    : context.Path;

                path[path.Length - 1] = name;

                var dataInfo = FindModelItem(info, path);

                if (dataInfo != null)
                {
                    return new ERPColumnInfo(dataInfo, useFieldNames);
                }

                // Names that do not resolve still get a plain ColumnInfo, in the category of the
                // editor's first column, when any columns exist.
                if (editorContext.Columns?.Any() == true)
                {
                    return new ColumnInfo(editorContext.Columns.First().Category) { Name = name };
                }
            }

            return null;
        }
    }
}
