/*
 * Builds a tree of field descriptions from table columns, import-file headers, fixed connection
 * values and a parsed configuration template. Each static CreateFrom method makes a list-typed
 * root and then calls helpers that attach nodes through AddChild. AddChild records each child's
 * display name in the parent's name set, and later siblings built with that parent get a numbered
 * name. Reference columns expand lazily: their GetChildren delegates run on first access to
 * Children and share one reference dictionary that grows as nodes are opened. Path properties such
 * as InsertFieldName walk the Parent chain, restarting below list nodes, to build dotted names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.ERP.Configuration;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util.DataImport;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// One node of the tree. A node knows its parent, but the constructors never add it to the
    /// parent's Children; the caller does that through AddChild.
    /// </summary>
    public class ERPDataInfo
    {
        /// <summary>
        /// Maps characters that would otherwise act as separators in display names to look-alike
        /// characters, so that appended suffixes and dotted paths stay unambiguous.
        /// </summary>
        private static Dictionary<char, char> replacements = null;

        /// <summary>
        /// Exact type used as the marker for list nodes; IsList compares FieldType to it by
        /// identity, so other list types do not count.
        /// </summary>
        public static readonly Type ListType;
        public static readonly Type ObjectType;

        private string category;

        /// <summary>
        /// Static and shared by all instances, keyed by the raw display name. Both changed and
        /// unchanged results are stored, and entries are never evicted.
        /// </summary>
        private static Dictionary<string, string> replacementCache = new Dictionary<string, string>();

        /// <summary>
        /// A fresh GUID string per instance, set by every constructor.
        /// </summary>
        private string id;

        static ERPDataInfo()
        {
            ListType = typeof(List<object>);
            ObjectType = typeof(object);

            replacements = null;

            replacements = new Dictionary<char, char>
            {
                { '(', '（' },
                { ')', '）' },
                { '[', '［' },
                { ']', '］' },
                { '.', '․' }
            };
        }

        public string Id
        {
            get { return this.id; }
            private set { this.id = value; }
        }

        /// <summary>
        /// Replaces mapped characters and caches the result. For example, "Price (net)" becomes
        /// "Price （net）". Null, empty and whitespace-only names are returned unchanged and are not
        /// cached.
        /// </summary>
        private string GetDisplayNameReplacement(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }
            if (replacementCache.TryGetValue(displayName, out var value))
            {
                return value;
            }
            // The array is created only at the first character that needs replacing, so names
            // without such characters allocate nothing and return the same string instance.
            char[] array = null;
            for (int i = 0; i < displayName.Length; i++)
            {
                if (replacements.ContainsKey(displayName[i]))
                {
                    if (array == null)
                    {
                        array = displayName.ToCharArray();
                    }
                    array[i] = replacements[displayName[i]];
                }
            }
            string text = ((array != null) ? new string(array) : displayName);
            replacementCache[displayName] = text;
            return text;
        }

        public ERPDataInfo(Type fieldType, string displayName, string fieldName)
            : this(null, fieldType, displayName, fieldName) { }

        /// <summary>
        /// Parent must be assigned before DisplayName, because DistinctDisplayName reads the
        /// parent's sibling names. Nodes built with a null parent keep their name as given.
        /// </summary>
        public ERPDataInfo(ERPDataInfo parent, Type fieldType, string displayName, string fieldName)
        {
            this.Id = Guid.NewGuid().ToString();
            this.Parent = parent;
            this.FieldType = fieldType;
            this.DisplayName = this.DistinctDisplayName(this.GetDisplayNameReplacement(displayName));
            this.FieldName = fieldName;
            this.ConcatenateInternalNames = true;
            this.Description = string.Empty;
            this.CanCreateExpression = true;
        }

        /// <summary>
        /// Only sets Id, so the flags are left at their defaults. In particular
        /// ConcatenateInternalNames and CanCreateExpression are false and Description is null.
        /// </summary>
        public ERPDataInfo()
        {
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Adds a numbered suffix until the name is free among the parent's recorded child names.
        /// The counter is pre-incremented, so the first clash yields "(2)". For example, with
        /// "Name" and "Name(2)" already taken, the result is "Name(3)". The suffix uses plain
        /// brackets, which the replacement step has already removed from any input name, so a
        /// suffixed name cannot match a replaced one.
        /// </summary>
        private string DistinctDisplayName(string displayName)
        {
            if (Parent == null)
            {
                return displayName;
            }
            HashSet<string> siblingNames = Parent.GetSiblingNames();
            int suffix = 1;
            string text = displayName;
            while (siblingNames.Contains(text))
            {
                text = displayName + "(" + ++suffix + ")";
            }
            return text;
        }

        public ERPDataInfo Parent { get; set; }

        public Type FieldType { get; set; }

        public string DisplayName { get; private set; }

        public string IconName { get; private set; }

        public string FieldName { get; set; }

        public string DisplayNameAppendix { get; set; }

        public bool IsGlobal { get; set; }

        public bool IsRootContainer { get; set; }

        public bool ConcatenateInternalNames { get; set; }

        public string Description { get; set; }

        public bool CanCreateExpression { get; set; }

        public bool ExpandedOnStartup { get; set; }

        /// <summary>
        /// Reading Children here triggers the lazy load, so this may run GetChildren.
        /// </summary>
        public bool IsComplex => this.Children.Count > 0;

        /// <summary>
        /// Nodes created with ListType but later given another FieldType (as the file and
        /// additional-field nodes are) are not lists.
        /// </summary>
        public bool IsList => this.FieldType == ERPDataInfo.ListType;

        /// <summary>
        /// Guards the one-time lazy load of _children.
        /// </summary>
        private object syncRoot = new object();

        /// <summary>
        /// Lazy list. On first access it runs GetChildren once, gives each returned node this node
        /// as parent if it has none, and adds it.
        /// </summary>
        public List<ERPDataInfo> Children
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (this._children == null)
                    {
                        // _children is assigned before GetChildren runs. AddChild reads Children
                        // again on the same thread; the lock is re-entrant and the list is no
                        // longer null, so that read returns at once instead of loading again.
                        this._children = new List<ERPDataInfo>();

                        if (this.GetChildren != null)
                        {
                            IEnumerable<ERPDataInfo> infos = this.GetChildren();
                            if (infos != null && infos.Any<ERPDataInfo>())
                            {
                                foreach (ERPDataInfo info in infos)
                                {
                                    if (info.Parent == null)
                                    {
                                        info.Parent = this;
                                    }
                                    this.AddChild(info);
                                }
                            }
                        }
                    }

                    return this._children;
                }
            }
        }

        private List<ERPDataInfo> _children;

        /// <summary>
        /// Set by the table builders to produce child nodes on demand. It is called only if it is
        /// set before the first read of Children.
        /// </summary>
        public Func<IEnumerable<ERPDataInfo>> GetChildren { get; set; }

        /// <summary>
        /// Display names of this node's children, read by DistinctDisplayName when a new child is
        /// constructed with this node as parent.
        /// </summary>
        private readonly HashSet<string> siblingNames = new HashSet<string>();

        private HashSet<string> GetSiblingNames()
        {
            return this.siblingNames;
        }

        /// <summary>
        /// Creates the child with this node as parent, so its display name is made unique among the
        /// existing children before it is added.
        /// </summary>
        public ERPDataInfo AddChild(Type fieldType, string displayName, string fieldName)
        {
            var info = new ERPDataInfo(this, fieldType, displayName, fieldName);

            this.AddChild(info);

            return info;
        }

        /// <summary>
        /// Does not rename the child. A node built without a parent keeps its name, and a duplicate
        /// name leaves the set unchanged.
        /// </summary>
        public void AddChild(ERPDataInfo child)
        {
            this.Children.Add(child);
            this.GetSiblingNames().Add(child.DisplayName);
        }

        /// <summary>
        /// The name is dropped from the set only when the child was actually in the list.
        /// </summary>
        public void RemoveChild(ERPDataInfo child)
        {
            if (this.Children.Remove(child))
            {
                this.GetSiblingNames().Remove(child.DisplayName);
            }
        }

        /// <summary>
        /// A node with no FieldName (the system-field group) has no children of its own. Its fields
        /// sit in the parent's list with Parent pointing to the group, so they are found there.
        /// Other nodes return their own children that are not global.
        /// </summary>
        public IEnumerable<ERPDataInfo> ChildItems
        {
            get
            {
                if (this.FieldName == null)
                {
                    return this.Parent.Children.Where(a => { return !a.IsGlobal && a.Parent == this; });
                }

                return this.Children.Where(this.IsDirectChild);
            }
        }

        /// <summary>
        /// Walks up to the node without a parent and returns that node's global children, so every
        /// node in a tree sees the same global entries.
        /// </summary>
        public IEnumerable<ERPDataInfo> GlobalInfos => this.Parent?.GlobalInfos ?? this.Children.Where(a => a.IsGlobal);

        /// <summary>
        /// Example: DisplayName "Orders" with appendix "Liste" gives "Orders (Liste)".
        /// </summary>
        public string InfoDisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.DisplayNameAppendix))
                    return this.DisplayName + " (" + this.DisplayNameAppendix + ")";

                return this.DisplayName;
            }
        }

        /// <summary>
        /// Falls back to the display form when there is no FieldName.
        /// </summary>
        public string InfoFieldName
        {
            get
            {
                if (this.FieldName == null)
                {
                    return this.InfoDisplayName;
                }

                if (!string.IsNullOrEmpty(this.DisplayNameAppendix))
                    return this.FieldName + " (" + this.DisplayNameAppendix + ")";

                return this.FieldName;
            }
        }

        /// <summary>
        /// Dotted path of display names. Directly below a list the path restarts at this node, or
        /// is null when FieldName is null. Nodes without a FieldName are skipped. For example, a
        /// child "Name" of an object node "Customer" that sits in a list gives "Customer.Name".
        /// </summary>
        public string InsertDisplayName
        {
            get
            {
                if (Parent?.IsList == true)
                {
                    if (this.FieldName != null)
                        return this.DisplayName;
                    return null;
                }
                var parentDispayName = Parent?.InsertDisplayName;
                if (this.FieldName == null)
                {
                    return parentDispayName;
                }
                if (!string.IsNullOrWhiteSpace(parentDispayName))
                    return parentDispayName + "." + this.DisplayName;
                return this.DisplayName;
            }
        }

        /// <summary>
        /// Dotted path of field names. The parent's path is computed first, but it is ignored when
        /// the parent is a list or does not concatenate. In that case FieldName alone is returned,
        /// even if it is null. The configuration root turns concatenation off, so its entries keep
        /// the complete field names they were given.
        /// </summary>
        public string InsertFieldName
        {
            get
            {
                var parentFieldName = Parent?.InsertFieldName;
                if (Parent?.IsList == true || Parent?.ConcatenateInternalNames == false)
                {
                    return FieldName;
                }
                if (this.FieldName == null)
                {
                    return parentFieldName;
                }
                if (!string.IsNullOrWhiteSpace(parentFieldName))
                    return parentFieldName + "." + this.FieldName;
                return this.FieldName;
            }
        }

        /// <summary>
        /// An explicit category wins. Otherwise the category is inherited through the parents,
        /// stopping at the root container, whose children fall back to the "Values" label.
        /// </summary>
        public string Category
        {
            get
            {
                if (string.IsNullOrEmpty(this.category))
                {
                    if (this.Parent != null && !this.Parent.IsRootContainer)
                        return this.Parent.Category;

                    return tr._("Values");
                }

                return this.category;
            }
            set { this.category = value; }
        }

        /// <summary>
        /// Order of sections under the root: table structure, file headers, the fixed connection
        /// values, then the application's configuration template. The file node is marked global
        /// when a table is given or table infos are requested.
        /// </summary>
        internal static ERPDataInfo CreateFromImportFile(IEnumerable<DataImportField> headers, bool includeTableInfos, MgmtTableWrapperBase table, bool withExpressions = false, IEnumerable<MgmtFieldWrapperBase> exculdedColumns = null)
        {
            var root = new ERPDataInfo(null, ListType, "Root", "Root");
            root.IsRootContainer = true;

            if (table != null && includeTableInfos)
                GetStructureFromCache(root, table, withExpressions, exculdedColumns);

            if (headers != null && headers.Any())
            {
                var includeGlobals = (table != null) || includeTableInfos;
                GetStructureFromImportFile(root, headers, includeGlobals);
            }

            if (table != null)
            {
                AddERPConfigurationTemplateInfos(root, table.ElementCache?.Addon?.ERPConnection);
                GetElementCacheConfigurationInfo(root, table.ElementCache, table.ApplicationId);
            }

            return root;
        }

        /// <summary>
        /// Unlike the import variant, the template-based configuration section can be left out
        /// through includeConfig.
        /// </summary>
        internal static ERPDataInfo CreateFromTable(MgmtTableWrapperBase table, bool withExpressions = false, IEnumerable<MgmtFieldWrapperBase> exculdedColumns = null, bool includeConfig = true)
        {

            var root = new ERPDataInfo(null, ListType, "Root", "Root");
            root.IsRootContainer = true;

            if (table != null)
            {
                GetStructureFromCache(root, table, withExpressions, exculdedColumns);
                AddERPConfigurationTemplateInfos(root, table.ElementCache?.Addon?.ERPConnection);
                if (includeConfig)
                {
                    GetElementCacheConfigurationInfo(root, table.ElementCache, table.ApplicationId);
                }
            }

            return root;
        }

        internal static ERPDataInfo CreateFromElementCache(MgmtCache cache, int appId)
        {

            var root = new ERPDataInfo(null, ListType, "Root", "Root");
            root.IsRootContainer = true;

            AddERPConfigurationTemplateInfos(root, cache?.Addon?.ERPConnection);
            GetElementCacheConfigurationInfo(root, cache, appId);

            return root;
        }

        /// <summary>
        /// The reference dictionary for config tables is built from all applications in the cache,
        /// not only from the table's own application.
        /// </summary>
        internal static ERPDataInfo CreateFromConfigTable(ConfCache cache, ConfTable table)
        {
            var root = new ERPDataInfo(null, ListType, "Root", "Root");
            root.IsRootContainer = true;

            GetStructureFromConfigTable(root, cache, table);

            AddERPConfigurationTemplateInfos(root, cache?.Addon?.ERPConnection);

            return root;
        }

        /// <summary>
        /// Depth-first search by a caller-chosen name. It yields each direct match, and for every
        /// child with matching descendants it yields that child followed by those descendants, so
        /// the result is a path-like sequence through the tree. Evaluation is deferred and re-reads
        /// Children, which may trigger lazy loads.
        /// </summary>
        internal IEnumerable<ERPDataInfo> FindChild(string internalName, Func<ERPDataInfo, string> getNameFunc)
        {
            foreach (var item in this.Children)
            {
                if (String.Compare(internalName, getNameFunc(item)) == 0)
                {
                    yield return item;
                }
                var childs = item.FindChild(internalName, getNameFunc).ToArray();
                if (childs.Length == 0)
                    continue;

                yield return item;
                foreach (var child in childs)
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The starting table is registered first, so references back to it resolve to the same
        /// wrapper. The dictionary is then captured by every lazy expansion below this table node.
        /// </summary>
        private static void GetStructureFromCache(ERPDataInfo root, MgmtTableWrapperBase table, bool withExpressions, IEnumerable<MgmtFieldWrapperBase> exculdedColumns)
        {
            ERPDataInfo tableInfo = root.AddChild(ListType, tr._("Table"), table.TableName);
            tableInfo.Category = tr._("Table");
            tableInfo.DisplayNameAppendix = table.DisplayName;
            tableInfo.ExpandedOnStartup = true;
            tableInfo.CanCreateExpression = false;

            MgmtTableReferences globalReferences = new MgmtTableReferences();
            globalReferences.Tables[table.UniqueId] = table;

            AddTableChildren(tableInfo, table.Fields, globalReferences, null, true, withExpressions, exculdedColumns);
        }

        /// <summary>
        /// ToDictionary throws if two tables in the cache map to the same key.
        /// </summary>
        private static void GetStructureFromConfigTable(ERPDataInfo root, ConfCache cache, ConfTable table)
        {
            ERPDataInfo tableInfo = root.AddChild(ListType, table.TableName, table.TableName);
            tableInfo.DisplayNameAppendix = tr._("Config Tabelle");
            tableInfo.ExpandedOnStartup = true;
            tableInfo.CanCreateExpression = false;

            ConfTableReferences globalReferences = new ConfTableReferences();
            globalReferences.Tables = cache.Applications.SelectMany(a => a.Tables).ToDictionary(a => GetGlobalReferenceKey(a.Id));

            AddTableChildren(tableInfo, table.TableColumns, globalReferences, null, 0, true, false);
        }

        /// <summary>
        /// FieldType is reset to object after creation, so the node stops being a list. Its header
        /// entries then get dotted paths that start with the file node's name instead of
        /// restarting.
        /// </summary>
        private static void GetStructureFromImportFile(ERPDataInfo root, IEnumerable<DataImportField> headers, bool includeGlobals)
        {
            ERPDataInfo fileInfo = root.AddChild(ListType, tr._("Datei"), "ImportFile");
            fileInfo.Category = tr._("Datei");
            fileInfo.IsGlobal = includeGlobals;
            fileInfo.FieldType = typeof(object);
            fileInfo.ExpandedOnStartup = true;
            fileInfo.CanCreateExpression = false;

            foreach (var header in headers)
            {
                // Headers are added through AddChild with a parent, so repeated header names get
                // numbered suffixes.
                fileInfo.AddChild(typeof(string), header.DisplayName, header.InternalName);
            }
        }

        /// <summary>
        /// Same shape as the file section, but attached to any given node and always global. Each
        /// value serves as both display and field name.
        /// </summary>
        public static void AddAdditionalFields(ERPDataInfo wrapper, IEnumerable<string> values, string displayName, string prefix, string category)
        {
            ERPDataInfo fileInfo = wrapper.AddChild(ListType, displayName, prefix);
            fileInfo.Category = category;
            fileInfo.IsGlobal = true;
            fileInfo.FieldType = typeof(object);
            fileInfo.ExpandedOnStartup = true;
            fileInfo.CanCreateExpression = false;

            foreach (var value in values)
            {
                fileInfo.AddChild(typeof(string), value, value);
            }
        }

        /// <summary>
        /// Nodes from the generator have no parent, except system fields, which already point to
        /// their group. Only parentless nodes are attached to info; all of them are added to its
        /// list.
        /// </summary>
        private static void AddTableChildren(ERPDataInfo info, IEnumerable<MgmtFieldWrapperBase> columns, MgmtTableReferences globalReferences, MgmtFieldWrapperBase relativeField, bool isFirstOrLast, bool withExpressions, IEnumerable<MgmtFieldWrapperBase> exculdedColumns)
        {
            foreach (var child in GetTableChildren(columns, globalReferences, relativeField, isFirstOrLast, withExpressions, exculdedColumns))
            {
                if (child.Parent == null)
                {
                    child.Parent = info;
                }
                info.AddChild(child);
            }
        }


        /// <summary>
        /// Iterator: the body runs only while the result is enumerated, including inside lazy
        /// GetChildren calls. Deleted columns, relativeField (the column that points back to the
        /// parent table) and excluded columns are dropped. Referenced tables not yet known are
        /// added to the shared dictionary, so later expansions can resolve them.
        /// </summary>
        private static IEnumerable<ERPDataInfo> GetTableChildren(IEnumerable<MgmtFieldWrapperBase> columns, MgmtTableReferences globalReferences, MgmtFieldWrapperBase relativeField, bool relativeSet, bool withExpressions, IEnumerable<MgmtFieldWrapperBase> exculdedColumns)
        {
            exculdedColumns = exculdedColumns ?? Array.Empty<MgmtFieldWrapperBase>();
            MgmtFieldWrapperBase[] relevantColumns = columns
                .Where(a => relativeField != null ? a.State != MgmtChangeState.DeleteA && !a.Equals(relativeField) : a.State != MgmtChangeState.DeleteA).ToArray();
            var references = relevantColumns.Where(a => a.ReferencedTable != null).Select(a => a.ReferencedTable).Where(a => !globalReferences.Tables.ContainsKey(a.UniqueId)).ToArray();

            if (references.Length > 0)
            {
                // Errors while registering references are logged, and enumeration goes on with
                // whatever was registered.
                try
                {
                    foreach (var reference in references)
                    {
                        globalReferences.Tables[reference.UniqueId] = reference;
                    }
                }
                catch (Exception e)
                {
                    MelnoTec.Common.Logging.WriteException(e);
                }
            }

            List<MgmtFieldWrapperBase> systemReferenceColumns = new List<MgmtFieldWrapperBase>();
            if (exculdedColumns.Any())
                relevantColumns = relevantColumns.Where(a => !exculdedColumns.Any(e => a.Equals(e))).ToArray();

            foreach (var item in relevantColumns)
            {
                // Columns without a display name are never listed.
                if (String.IsNullOrWhiteSpace(item.DisplayName))
                {
                    continue;
                }

                var itemType = item.Type;
                // Table-type columns become list nodes whose children load lazily from the
                // referenced table. The column in that table that points back is passed on as the
                // new relativeField, so the nested listing leaves it out.
                if (itemType == ERPDataType.Table)
                {
                    if (item.ReferencedTable == null)
                        continue;
                    if (!globalReferences.Tables.ContainsKey(item.ReferencedTable.UniqueId))
                        continue;
                    var refTable = globalReferences.Tables[item.ReferencedTable.UniqueId];
                    MgmtFieldWrapperBase referencedColumn = null;

                    // An interface reference is listed through its own column name with referencedColumn left
                    // null. The other branch uses the referenced column's ReferenceName and
                    // excludes that column inside the element.
                    if (item.ReferencedInterfaceId != null)
                    {
                        yield return new ERPDataInfo(ListType, item.DisplayName, item.ColumnName) { DisplayNameAppendix = tr._("Liste"), Description = item.DisplayName + ", " + tr._("Liste aller Objekte ({0})", refTable.DisplayName), IconName = TypeHelpers.GetIconName(itemType), GetChildren = () => { return GetTableChildren(refTable.Fields.Where(a => !a.Equals(relativeField)), globalReferences, referencedColumn, relativeSet, withExpressions, exculdedColumns); } };
                    }
                    else
                    {
                        // A non-interface reference whose target column does not exist in the
                        // referenced table is skipped entirely.
                        if (!refTable.Fields.Any(a => a.ColumnName == item.ReferencedColumnName))
                            continue;

                        referencedColumn = refTable.Fields.First(a => a.ColumnName == item.ReferencedColumnName);

                        yield return new ERPDataInfo(ListType, item.DisplayName, referencedColumn.ReferenceName) { DisplayNameAppendix = tr._("Liste"), Description = item.DisplayName + ", " + tr._("Liste aller Objekte ({0})", refTable.DisplayName), IconName = TypeHelpers.GetIconName(itemType), GetChildren = () => { return GetTableChildren(refTable.Fields.Where(a => !a.Equals(relativeField)), globalReferences, referencedColumn, relativeSet, withExpressions, exculdedColumns); } };
                    }
                    continue;
                }
                else if (itemType == ERPDataType.ReferencedApplication)
                {
                    if (item.ReferencedTable == null)
                        continue;
                    if (!globalReferences.Tables.ContainsKey(item.ReferencedTable.UniqueId))
                        continue;
                    var refTable = globalReferences.Tables[item.ReferencedTable.UniqueId];
                    yield return new ERPDataInfo(ObjectType, item.DisplayName, item.ColumnName) { Description = item.DisplayName + ", " + tr._("Objekt mit ID aus {0}", refTable.DisplayName), GetChildren = () => { return GetTableChildren(refTable.Fields.Where(a => !a.Equals(relativeField)), globalReferences, null, relativeSet, withExpressions, exculdedColumns); }, IconName = TypeHelpers.GetIconName(itemType) };
                    continue;
                }

                // Constant-type columns appear only when expressions are requested.
                if (itemType == ERPDataType.StaticReferencedType)
                {
                    if (!withExpressions)
                        continue;
                    yield return new ERPDataInfo(ERPItemHelper.ToExpressionType(item), item.DisplayName, item.ColumnName) { Description = item.DisplayName + ", " + tr._("{0} Konstante", ERPItemHelper.GetDisplayName(ERPItemHelper.GetExpressionDataType(item))), IconName = TypeHelpers.GetIconName(itemType) };
                    continue;
                }
                else if (item.IsSystemField)
                {
                    systemReferenceColumns.Add(item);
                    continue;
                }

                yield return new ERPDataInfo(TypeHelpers.ToType(itemType), item.DisplayName, item.ColumnName) { Description = item.DisplayName + ", " + tr._("{0}", TypeHelpers.GetDisplayName(itemType)), IconName = TypeHelpers.GetIconName(itemType) };
            }
            relevantColumns = null;

            // The system fields are yielded before their group node, each already pointing to the
            // group. AddTableChildren then attaches the group to the caller's node, and ChildItems
            // on the group finds the fields in that node's list.
            if (relativeSet)
                if (systemReferenceColumns != null && systemReferenceColumns.Any())
                {
                    // The null FieldName is what ChildItems and the path properties treat as a
                    // transparent grouping node.
                    var sys = new ERPDataInfo(ObjectType, tr._("Systemfelder"), null);
                    sys.Description = tr._("Vorhandene Systemfelder");
                    sys.IconName = "object_32x32";
                    foreach (var systemReferenceColumn in systemReferenceColumns)
                    {
                        yield return new ERPDataInfo(sys, TypeHelpers.ToType(systemReferenceColumn.Type), systemReferenceColumn.DisplayName, systemReferenceColumn.ColumnName) { IconName = TypeHelpers.GetIconName(systemReferenceColumn.Type) };
                    }
                    yield return sys;
                }
        }

        /// <summary>
        /// Same attaching rule as the other AddTableChildren overload, used for config tables.
        /// tableIndex is not read.
        /// </summary>
        private static void AddTableChildren(ERPDataInfo info, IEnumerable<ConfTableColumn> columns, ConfTableReferences globalReferences, ConfTableColumn relativeField, int tableIndex, bool isFirstOrLast, bool withExpressions)
        {
            foreach (var item in GetInternalTableChildren(columns, globalReferences, relativeField, isFirstOrLast, withExpressions))
            {
                if (item.Parent == null)
                {
                    item.Parent = info;
                }
                info.AddChild(item);
            }
        }

        /// <summary>
        /// Config-table counterpart of GetTableChildren. References resolve through
        /// GetGlobalReferenceKey, and a reference whose table key is missing from the dictionary is
        /// skipped.
        /// </summary>
        private static IEnumerable<ERPDataInfo> GetInternalTableChildren(IEnumerable<ConfTableColumn> columns, ConfTableReferences globalReferences, ConfTableColumn relativeField, bool isFirstOrLast, bool withExpressions)
        {
            List<ConfTableColumn> systemReferenceColumns = new List<ConfTableColumn>();

            foreach (var item in columns.Where(a => a.Id != relativeField?.Id))
            {
                if (item.Type == ERPDataType.Table)
                {
                    if (!item.ReferencedTable.HasValue || !globalReferences.Tables.ContainsKey(GetGlobalReferenceKey(item.ReferencedTable.Value)))
                        continue;
                    var refTable = globalReferences.Tables[GetGlobalReferenceKey(item.ReferencedTable.Value)];
                    ConfTableColumn referencedColumn = null;
                    ERPDataInfo loopInfo;
                    // The field name is the reference name when one is set, otherwise the column
                    // name.
                    if (string.IsNullOrEmpty(item.ReferenceName))
                    {
                        loopInfo = new ERPDataInfo(ListType, item.DisplayName, item.ColumnName);
                    }
                    else
                    {
                        loopInfo = new ERPDataInfo(ListType, item.DisplayName, item.ReferenceName);
                    }
                    loopInfo.DisplayNameAppendix = tr._("Liste");
                    loopInfo.Description = item.DisplayName + ", " + tr._("Liste aller Objekte ({0})", refTable.DisplayName);
                    loopInfo.IconName = TypeHelpers.GetIconName(item.Type);
                    loopInfo.GetChildren = () => { return GetInternalTableChildren(refTable.TableColumns.Where(a => a.Id != relativeField?.Id), globalReferences, referencedColumn, isFirstOrLast, withExpressions); };
                    yield return loopInfo;
                    continue;
                }
                else if (item.Type == ERPDataType.ReferencedApplication)
                {
                    // A missing or unknown referenced table skips the column.
                    if (!item.ReferencedTable.HasValue || !globalReferences.Tables.ContainsKey(GetGlobalReferenceKey(item.ReferencedTable.Value)))
                        continue;
                    var refTable = globalReferences.Tables[GetGlobalReferenceKey(item.ReferencedTable.Value)];
                    var loopInfo = new ERPDataInfo(ObjectType, item.DisplayName, item.ColumnName) { Description = item.DisplayName + ", " + tr._("Objekt mit ID aus {0}", refTable.DisplayName), IconName = TypeHelpers.GetIconName(item.Type) };
                    loopInfo.GetChildren = () => { return GetInternalTableChildren(refTable.TableColumns.Where(a => a.Id != relativeField?.Id), globalReferences, null, isFirstOrLast, withExpressions); };
                    yield return loopInfo;
                    continue;
                }
                else if (item.Type == ERPDataType.StaticReferencedType)
                {
                    // The node type comes from the column's storage type rather than its field
                    // type.
                    if (!withExpressions)
                        continue;
                    yield return new ERPDataInfo(GetStorageType(item.StorageType), item.DisplayName, item.ColumnName) { Description = item.DisplayName + ", " + tr._("{0} Konstante", TypeHelpers.GetDisplayName(item.StorageType)), IconName = TypeHelpers.GetIconName(item.Type) };
                    continue;
                }

                if (item.IsSystemColumn)
                {
                    systemReferenceColumns.Add(item);
                    continue;
                }

                yield return new ERPDataInfo(TypeHelpers.ToType(item.Type), item.DisplayName, item.ColumnName) { Description = item.DisplayName + ", " + tr._("{0}", TypeHelpers.GetDisplayName(item.Type)), IconName = TypeHelpers.GetIconName(item.Type) };
            }

            // As in the table variant, system fields precede their group so that the group can
            // find them in its parent's list.
            if (isFirstOrLast)
                if (systemReferenceColumns != null && systemReferenceColumns.Any())
                {
                    var sys = new ERPDataInfo(ObjectType, tr._("Systemfelder"), null);
                    sys.Description = tr._("Vorhandene Systemfelder");
                    sys.IconName = "object_32x32";
                    foreach (var systemReferenceColumn in systemReferenceColumns)
                    {
                        yield return new ERPDataInfo(sys, TypeHelpers.ToType(systemReferenceColumn.Type), systemReferenceColumn.DisplayName, systemReferenceColumn.ColumnName) { IconName = TypeHelpers.GetIconName(systemReferenceColumn.Type) };
                    }
                    yield return sys;
                }
        }

        /// <summary>
        /// Adds a global node with fixed connection values under the root. If it ends up with no
        /// children it is removed again, so an empty section never appears.
        /// </summary>
        private static void AddERPConfigurationTemplateInfos(ERPDataInfo root, ERPConnection connection)
        {
            ERPDataInfo configInfo = root.AddChild(ObjectType, tr._("ERP Konfiguration"), "ERPConfiguration");
            configInfo.Category = tr._("Systemfelder");
            configInfo.IsGlobal = true;
            configInfo.DisplayNameAppendix = string.Empty;
            configInfo.CanCreateExpression = false;
            configInfo.ExpandedOnStartup = true;
            configInfo.Description = tr._("ERP Konfiguration") + ", " + tr._("Systemfelder");

            AddERPConfigurationInformation(configInfo, connection);

            if (configInfo.Children.Count == 0)
                root.RemoveChild(configInfo);
        }

        /// <summary>
        /// Keeps negative and positive ids apart without a minus sign. For example, -5 gives "TN5"
        /// and 5 gives "T5".
        /// </summary>
        private static string GetGlobalReferenceKey(int id)
        {
            if (id < 0)
            {
                return "TN" + (-id).ToString();
            }
            return "T" + id.ToString();
        }

        /// <summary>
        /// Adds three fixed string entries. Display name and field name are the same text for each.
        /// </summary>
        private static void AddERPConfigurationInformation(ERPDataInfo parent, ERPConnection conn)
        {
            // Config
            AddERPConfInfo(parent, "ConfigCount", "ConfigCount", tr._("Aktuelle Anzahl geladener Konfigurationen"), "alle_geladenen Konfigurationen.svg");
            AddERPConfInfo(parent, "ConfigVersion", "ConfigVersion", tr._("Aktuelle Anzahl einer Konfigurationsanpassung"), "Konfigurationsversion.svg");
            AddERPConfInfo(parent, "ConfigConnection", "ConfigConnection", tr._("Aktuell für die Org. verwendete Verbindung"), "welche_Verbindung_wird_für_ORG_genutzt.svg");
        }

        /// <summary>
        /// Goes through AddChild with a parent, so a repeated display name would get a numbered
        /// suffix.
        /// </summary>
        private static void AddERPConfInfo(ERPDataInfo parent, string fieldName, string displayName, string description, string iconName)
        {
            ERPDataInfo info = parent.AddChild(typeof(string), displayName, fieldName);
            info.Description = description;
            info.IconName = iconName;
        }

        /// <summary>
        /// Global nodes are excluded, so entries such as the file or configuration sections are not
        /// listed as ordinary children.
        /// </summary>
        private bool IsDirectChild(ERPDataInfo info)
        {
            return !info.IsGlobal && info.Parent == this;
        }

        /// <summary>
        /// Numeric and date storage types map to nullable types, and Double maps to decimal.
        /// NotStored and any unlisted value fall back to string.
        /// </summary>
        private static Type GetStorageType(ERPStorageType storageType)
        {
            switch (storageType)
            {
                case ERPStorageType.Text:
                    return typeof(string);
                case ERPStorageType.Int:
                    return typeof(int?);
                case ERPStorageType.DateTime:
                    return typeof(DateTime?);
                case ERPStorageType.Double:
                    return typeof(decimal?);
                case ERPStorageType.Bool:
                    return typeof(bool?);
                case ERPStorageType.NotStored:
                default:
                    return typeof(string);
            }
        }


        /// <summary>
        /// Returns without changes when the root or cache is null, the application is not found, or
        /// it has no template text. A parse failure or an unsupported item type is logged rather
        /// than thrown. A node already added before the failure stays in the tree with whatever
        /// children it had received.
        /// </summary>
        private static void GetElementCacheConfigurationInfo(ERPDataInfo root, MgmtCache cache, int appId)
        {
            if (root == null || cache == null)
                return;

            var application = cache.GetMgmtApplications(new int[] { appId }).FirstOrDefault();

            if (application == null || string.IsNullOrEmpty(application.ConfigurationTemplate))
            {
                return;
            }

            try
            {
                var configTemplate = ERPConfigurationTemplate.Parse(application.ConfigurationTemplate);

                var configRoot = root.AddChild(ObjectType, tr._("ERP Konfiguration"), "ERPConfigurations");
                configRoot.Category = tr._("ERP Konfiguration");
                configRoot.IsGlobal = true;
                // With concatenation off, children use their own field names, which already start
                // with "ERPConfigurations.", instead of a path built from the parent.
                configRoot.ConcatenateInternalNames = false;
                configRoot.DisplayNameAppendix = string.Empty;
                configRoot.CanCreateExpression = false;
                configRoot.ExpandedOnStartup = true;
                AddConfigurationInformation(configTemplate, configRoot);
                if (configRoot.Children.Count == 0)
                    root.RemoveChild(configRoot);
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
            }

        }

        /// <summary>
        /// Recursive. Each template item becomes a child node whose field name is the item name
        /// prefixed with "ERPConfigurations.". Sub-items become expanded object nodes that do not
        /// concatenate names and cannot create expressions, and their nested template is processed
        /// the same way. If a sub-item's value is not a template, the cast yields null and the node
        /// stays empty.
        /// </summary>
        private static void AddConfigurationInformation(ERPConfigurationTemplate template, ERPDataInfo parent)
        {
            if (template == null)
                return;

            foreach (var item in template.Items)
            {
                var isSubItem = item.ItemType == ERPConfigurationItemType.SubItem;
                var child = parent.AddChild(GetType(item.ItemType), item.DisplayName, "ERPConfigurations." + item.Name);
                var description = tr._("{0} (ERP Konfiguration)", item.DisplayName);
                if (!string.IsNullOrEmpty(item.Description))
                {
                    description += ", " + item.Description;
                }
                child.Description = description;
                child.ConcatenateInternalNames = !isSubItem;
                child.IconName = GetIconName(item.ItemType);
                child.ExpandedOnStartup = isSubItem;
                if (isSubItem)
                {
                    child.CanCreateExpression = false;
                    AddConfigurationInformation(item.Value as ERPConfigurationTemplate, child);
                }
            }
        }

        /// <summary>
        /// Date, Time and DateTime all map to DateTime. Any other unlisted item type throws, which
        /// ends the whole template section in the caller's catch.
        /// </summary>
        private static Type GetType(ERPConfigurationItemType itemType)
        {
            switch (itemType)
            {
                case ERPConfigurationItemType.SubItem:
                    return ObjectType;
                case ERPConfigurationItemType.String:
                    return typeof(string);
                case ERPConfigurationItemType.Bool:
                    return typeof(bool);
                case ERPConfigurationItemType.Int:
                    return typeof(int);
                case ERPConfigurationItemType.Double:
                    return typeof(double);
                case ERPConfigurationItemType.Date:
                case ERPConfigurationItemType.Time:
                case ERPConfigurationItemType.DateTime:
                    return typeof(DateTime);
                case ERPConfigurationItemType.MailProfile:
                    return typeof(string);
                default:
                    throw new ArgumentException(tr._("Datentyp für ERPConfigurationItemType {0} nicht hinterlegt"));
            }
        }

        /// <summary>
        /// Unknown item types get an empty icon name instead of an error.
        /// </summary>
        private static string GetIconName(ERPConfigurationItemType itemType)
        {
            switch (itemType)
            {
                case ERPConfigurationItemType.SubItem:
                    return "object_32x32";
                case ERPConfigurationItemType.String:
                    return "configtext_32x32";
                case ERPConfigurationItemType.Bool:
                    return "configbool_32x32";
                case ERPConfigurationItemType.Int:
                    return "configint_32x32";
                case ERPConfigurationItemType.Double:
                    return "configdouble_32x32";
                case ERPConfigurationItemType.Date:
                    return "configdate_32x32";
                case ERPConfigurationItemType.Time:
                    return "configtime_32x32";
                case ERPConfigurationItemType.DateTime:
                    return "configdatetime_32x32";
                case ERPConfigurationItemType.MailProfile:
                    return "configmailprofile_32x32";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Wraps the dictionary in an object, so that all lazy child closures share and extend the
        /// same instance.
        /// </summary>
        private sealed class ConfTableReferences
        {
            public Dictionary<string, ConfTable> Tables = new Dictionary<string, ConfTable>();
        }

        private sealed class MgmtTableReferences
        {
            public Dictionary<string, MgmtTableWrapperBase> Tables = new Dictionary<string, MgmtTableWrapperBase>();
        }
    }
}
