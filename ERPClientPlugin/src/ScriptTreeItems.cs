using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;

using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Describes a script-accessible property.
	/// </summary>
	public class ScriptAttributeData : TreeItemData
	{
		/// <summary>
		/// Initializes a new instance of this type with its default parameters.
		/// </summary>
		public ScriptAttributeData() { }

		/// <summary>Gets or sets whether the property can only be read.</summary>
		public bool IsReadOnly { get; set; }

		/// <inheritdoc/>
		public override string IconName
		{
			get
			{
				if (!this.IsReadOnly)
				{
					// Both branches return the same empty name, so IsReadOnly has no effect on the
					// icon.
					return "";
				}

				return "";
			}
			// The setter ignores assignments, so the icon name is always derived from the getter.
			set
			{
			}
		}
	}

	/// <summary>
	/// Describes a script class shown in the tree.
	/// </summary>
	public class ScriptClassData : TreeItemData
	{
		/// <summary>
		/// Initializes a new instance of this type with its default parameters.
		/// </summary>
		public ScriptClassData() { }

		/// <summary>Gets or sets the type exposed to scripts.</summary>
		public Type ScriptType { get; set; }

		/// <summary>Gets or sets whether the class is static.</summary>
		public bool IsStatic { get; set; }
	}

	/// <summary>
	/// Tree item listing the script members of a script class.
	/// </summary>
	internal class ScriptClassTreeItem : ScriptContainerTreeItem
	{
		private ERPTreeItem m_parent;
		private ScriptClassData m_scriptClass;

		public ScriptClassTreeItem(ERPTreeItem parent, ScriptClassData sc)
			: base(sc.ScriptType, parent?.ElementCache)
		{
			this.m_parent = parent;
			this.m_scriptClass = sc;
			this.SetIcon();
		}

		/// <inheritdoc/>
		public override string DisplayName => string.IsNullOrWhiteSpace(this.m_scriptClass?.DisplayName) ? UndefinedName : this.m_scriptClass.DisplayName;

		/// <inheritdoc/>
		public override string InternalName => this.m_scriptClass?.InternalName ?? string.Empty;

		/// <inheritdoc/>
		public override int Parent => this.m_parent?.ID ?? 0;

		/// <inheritdoc/>
		public override int ID => 0;

		/// <inheritdoc/>
		public override Type GetScriptType(MgmtDialogField field)
		{
			return null;
		}

		/// <inheritdoc/>
		protected override void SetIcon()
		{
			this.IconName = this.m_scriptClass?.IconName;
		}
	}

	/// <summary>
	/// Base tree item listing the script members of a type.
	/// </summary>
	internal abstract class ScriptContainerTreeItem : ERPTreeItem
	{
		public ScriptContainerTreeItem(MgmtDialogField field, MgmtCache ec)
			: base(ec)
		{
			this.Field = field;
			// The overridable GetScriptType is called from the constructor, so an override runs
			// before the derived constructor body and cannot rely on its fields.
			this.ScriptMembers = this.GetScriptMembers(this.GetScriptType(field));
		}

		public ScriptContainerTreeItem(Type type, MgmtCache ec)
			: base(ec)
		{
			this.Field = null;
			this.ScriptMembers = this.GetScriptMembers(type);
		}

		/// <summary>Gets the dialog field this item belongs to.</summary>
		public virtual MgmtDialogField Field { get; }

		/// <summary>Gets the script members of this item.</summary>
		public virtual TreeItemData[] ScriptMembers { get; }

		/// <summary>
		/// Gets the script wrapper type matching the data type of the specified field.
		/// </summary>
		public virtual Type GetScriptType(MgmtDialogField field)
		{
			// Field types without a matching wrapper, and fields without field data, give null,
			// which produces an empty member list.
			if (field?.Field is not null)
			{
				switch (field.Field.Type)
				{
				case ERPDataType.Reference:
					return typeof(JSRefEntityWrapper);

				case ERPDataType.ExtReference:
					return typeof(JSExtRefEntityWrapper);

				case ERPDataType.Document:
				case ERPDataType.Documents:
					return typeof(JSDocumentValueWrapper);

				case ERPDataType.Directory:
					return typeof(JSDirectoryValueWrapper);

				default:
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Collects all public, non-obsolete script properties and methods of the specified type.
		/// </summary>
		protected TreeItemData[] GetScriptMembers(Type type)
		{
			if (type is null)
			{
				return [];
			}

			// FlattenHierarchy only affects static members, so with Instance it changes nothing;
			// inherited public instance members are already included.
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
			List<TreeItemData> properties = [];
			List<TreeItemData> methods = [];

			foreach (PropertyInfo property in type.GetProperties(flags))
			{
				ScriptMemberAttribute script_member = property.GetCustomAttributes(true).OfType<ScriptMemberAttribute>().FirstOrDefault();
				// Only members marked with ScriptMemberAttribute are listed, and any member also
				// marked Obsolete is skipped.
				if (script_member is null || property.GetCustomAttributes(true).OfType<ObsoleteAttribute>().FirstOrDefault() is not null)
				{
					continue;
				}

				string name = string.IsNullOrWhiteSpace(script_member.Name) ? property.Name : script_member.Name;
				ScriptAttributeData data = new() { InternalName = name, DisplayName = name, IsReadOnly = !property.CanWrite };
				// Contains relies on TreeItemData equality, so duplicates are only removed if that
				// type defines value equality.
				if (!properties.Contains(data))
				{
					properties.Add(data);
				}
			}

			// IsSpecialName excludes property accessors and operator methods, so properties are
			// not listed a second time as methods.
			foreach (MethodInfo method in type.GetMethods(flags).Where(a => !a.IsSpecialName))
			{
				ScriptMemberAttribute script_member = method.GetCustomAttributes(true).OfType<ScriptMemberAttribute>().FirstOrDefault();
				if (script_member is null || method.GetCustomAttributes(true).OfType<ObsoleteAttribute>().FirstOrDefault() is not null)
				{
					continue;
				}

				string name = string.IsNullOrWhiteSpace(script_member.Name) ? method.Name : script_member.Name;
				string parameters = string.Join("", method.GetParameters()?.Select(a => a.Name) ?? Array.Empty<string>());
				ScriptMethodData data = new() { InternalName = name + "", DisplayName = name + "" + parameters + "" };
				if (!methods.Contains(data))
				{
					methods.Add(data);
				}
			}

			// Properties come first, then methods, each group sorted by display name without
			// regard to case; for example "beta" sorts before "Gamma".
			return properties.OrderBy(a => a.DisplayName, StringComparer.OrdinalIgnoreCase)
				.Concat(methods.OrderBy(a => a.DisplayName, StringComparer.OrdinalIgnoreCase))
				.ToArray();
		}
	}
}
