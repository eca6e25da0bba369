/*
 * Bundles applications, their configurations and their permission sets as three separate arrays in
 * one bindable object; nothing here links an entry in one array to an entry in another.
 */
using MelnoTec.Common.Dynamic;

namespace MelnoTec.ERP.Connection
{
	public class ConfigurationElements : BindableClass
	{
		public ConfApplication[] Applications { get { return GetProperty<ConfApplication[]>(); } set { SetProperty(value); } }
		public ConfApplicationConfiguration[] Configurations { get { return GetProperty<ConfApplicationConfiguration[]>(); } set { SetProperty(value); } }
		public ConfApplicationPermissions[] Permissions { get { return GetProperty<ConfApplicationPermissions[]>(); } set { SetProperty(value); } }
	}
}
