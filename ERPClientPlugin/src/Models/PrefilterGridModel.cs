/*
 * Grid model that exposes its parent prefilter's data source and lets the parent trigger a refresh
 * of the DataSource binding.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models 
{
	class PrefilterGridModel : ERPGridModelBase
	{
		private PrefilterModel m_parent;

		public PrefilterGridModel(PrefilterModel parent)
			: base(parent.Addon, parent.Dispatcher)
		{
			m_parent = parent;
		}

		public object DataSource => m_parent?.DataSource;

		public void ParentDatasourceChanged() {
			RaisePropertiesChanged(nameof(DataSource));
		}
	}
}
