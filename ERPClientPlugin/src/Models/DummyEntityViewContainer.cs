/*
 * An empty IViewEntityContainer shared through Instance, which reports index 0, ignores index
 * changes and returns null for every entity.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	class DummyEntityViewContainer : IViewEntityContainer
	{
		private static readonly DummyEntityViewContainer _instance = new DummyEntityViewContainer();
		public int CurrentIndex { get => 0; set { } }

		public int MaxIndex => 0;

		public T GetEntity<T>(int idx) where T : class
		{
			return null;
		}

		public static DummyEntityViewContainer Instance => _instance;
	}
}
