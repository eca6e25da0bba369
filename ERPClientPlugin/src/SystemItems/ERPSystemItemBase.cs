/*
 * Base for ERP items that keeps the raw id, the connection add-on and a slash-joined path of
 * names.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
	internal class ERPSystemItemBase : SystemItemBase
	{
		private string				itemId;
		private ConnectionAddon		addon;
		private string				path;

		/// <summary>
		/// E.g. id "7" with prefix "ApplicationId" gives the base id "ApplicationId.Id(7)"; a null
		/// or empty parentPath makes the path just the name, otherwise "Sales" and "Orders" give
		/// "Sales/Orders".
		/// </summary>
		public ERPSystemItemBase(string id, string idPrefix, string name, string parentPath = null) : base(idPrefix + ".Id(" + id + ")", name)
		{
			ItemId = id;

			if (string.IsNullOrEmpty(parentPath))
			{
				Path = name;
			}
			else
			{
				Path = parentPath + "/" + name;
			}
		}

		public string ItemId
		{
			get
			{
				return itemId;
			}

			private set
			{
				itemId = value;
			}
		}

		public ConnectionAddon Addon
		{
			get
			{
				return addon;
			}

			protected set
			{
				addon = value;
			}
		}

		public string Path
		{
			get
			{
				return path;
			}

			private set
			{
				path = value;
			}
		}
	}
}
