using System;
using System.Collections.Generic;
using System.Linq;

using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Filtering;
using System.Linq.Expressions;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Caches tables in memory
	/// </summary>
	partial class TableDataCache : IDisposable
	{
		private ConnectionAddon m_addon;

		private sealed class CacheData
		{
			public DateTime Timestamp { get; set; }
			public IQueryable Data { get; set; }
			public Type SourceType { get; set; }
		}
		private Dictionary<int, CacheData> m_cache = new Dictionary<int, CacheData>();

		/// <summary>
		/// Create new cache
		/// </summary>
		/// <param name="addon">ERP connection</param>
		public TableDataCache(ConnectionAddon addon)
		{
			m_addon = addon;
			m_addon.ERPConnection.Notifications += ERPConnectionNotification;
		}

		/// <summary>
		/// Notification handler for ERP server notifications. Handles data invalidation notifications.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event args</param>
		private void ERPConnectionNotification(object sender, NotificationEventArgs e)
		{
			// Only DataInvalidation notifications that carry the view reference are handled;
			// a value that is not an integer is ignored.
			foreach (var notification in e.Notifications.Where(a => a.Values.ContainsKey(GridDataSource.KEY_VIEW_REF) && a.Type == NotificationType.DataInvalidation))
			{
				int deletedView;
				if (Int32.TryParse(notification.Values[GridDataSource.KEY_VIEW_REF], out deletedView))
				{
					// Removing a view that is not cached does nothing, so repeated notifications
					// for the same view are harmless.
					lock (m_cache)
						m_cache.Remove(deletedView);
				}
			}
		}

		/// <summary>
		/// Get enumeration of entities for the given cached table.
		/// </summary>
		/// <param name="cacheInfo">Cache information</param>
		/// <param name="viewInfo">View metadata</param>
		/// <param name="viewRef">View reference of cache</param>
		/// <returns>Queryable table data</returns>
		public IQueryable<ERPViewEntity> GetData(ERPDataCacheInfo cacheInfo, ERPViewInfo viewInfo, int viewRef)
		{
            if (cacheInfo == null)
            {
                // Without cache information the view is queried directly on the server and nothing
                // is cached.
                return m_addon.ERPConnection.GetViewQuerable(viewInfo, viewRef).Queryable;
            }

			CacheData cache = GetCacheData(cacheInfo);

            var factory = DynamicTypeFactory.GetDynamicTypeFactory("CustomView");
            DynamicClassInfo resultClassInfo = this.CreateResultTypeFromView(viewInfo.ViewColumns);
			Type resultType = factory.CreateDynamicType(resultClassInfo);

			ParameterExpression srcExpr = Expression.Parameter(cache.SourceType, "src");
			List<MemberAssignment> mbs = new List<MemberAssignment>();
			// ID is always copied, so both the source type and the generated type must expose a
			// property named ID.
			mbs.Add(Expression.Bind(resultType.GetProperty("ID"), Expression.Property(srcExpr, "ID")));

			foreach (ERPViewColumn column in viewInfo.ViewColumns)
			{
				if (cacheInfo.ViewMapping.ContainsKey(column.FieldName))
				{
					// Only view columns that have an entry in ViewMapping are bound; the rest keep
					// the default value of their type on the result object.
					mbs.Add(Expression.Bind(resultType.GetProperty(column.FieldName), Expression.Property(srcExpr, cacheInfo.ViewMapping[column.FieldName])));
				}
			}

			Expression call = null;

			NewExpression ctor = Expression.New(resultType.GetConstructor(Type.EmptyTypes));
			MemberBinding[] bindings = mbs.ToArray();
			LambdaExpression lambda = Expression.Lambda(Expression.MemberInit(ctor, bindings), srcExpr);
			call = Expression.Call(typeof(Queryable), "Select", new Type[] { cache.SourceType, resultType }, Expression.Constant(cache.Data), lambda);

			// A filter that fails to compile is logged and skipped, so the caller gets every row
			// of the view unfiltered instead of an exception.
			try
			{
				LambdaExpression filter = this.FilterToLambda(cacheInfo.ViewFilter, resultType);
				if(filter !=null)
					call = Expression.Call(typeof(Queryable), "Where", new Type[] { resultType }, call, filter);
			}
			catch (Exception ex)
			{
                MelnoTec.Common.Logging.WriteException(ex);
            }
            // The query is built on the cached data's own provider, so it still runs against the
            // in-memory copy. The cast yields null if the resulting sequence is not an
            // IQueryable<ERPViewEntity>.
            return cache.Data.Provider.CreateQuery(call) as IQueryable<ERPViewEntity>;

		}

		/// <summary>
		/// The cached rows of a cache table: read from the server on first use and again when the
		/// table changed since (LastDataChange), then kept as an in-memory copy until a
		/// notification drops it.
		/// </summary>
		private CacheData GetCacheData(ERPDataCacheInfo cacheInfo)
		{
			lock (m_cache)
			{
				if (m_cache.TryGetValue(cacheInfo.CacheRefId, out var cache) && cache.Timestamp >= cacheInfo.LastDataChange)
					return cache;

				IQueryable query = m_addon.ERPConnection.GetViewQuerable(GenerateInfo(cacheInfo), cacheInfo.CacheRefId).Queryable;
				var toList = typeof(TableDataCache).GetMethod(nameof(ToList), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(query.ElementType);
				cache = new CacheData
				{
					Timestamp = cacheInfo.LastDataChange,
					Data = (IQueryable)toList.Invoke(null, new object[] { query }),
					SourceType = query.ElementType,
				};
				m_cache[cacheInfo.CacheRefId] = cache;
				return cache;
			}
		}

		/// <summary>
		/// Convert filter string to lambda expression for filtering an IQueryable.
		/// </summary>
		/// <param name="filter">Filter string</param>
		/// <param name="entityType">Type of entity to be filtered</param>
		/// <returns>Resulting lambda expression or null if filter could not be compiled.</returns>
		private LambdaExpression FilterToLambda(string filter, Type entityType)
		{
			// An empty or whitespace filter means no filtering, and null is returned so the caller
			// adds no Where.
			if (String.IsNullOrWhiteSpace(filter))
				return null;

			var crit = CriteriaOperator.Parse(filter);
			try
			{
				// Parse can return null for a filter with no criteria; a null criteria yields no
				// lambda.
				if (!ReferenceEquals(crit, null))
				{
					CriteriaCompilerAuxSettings aux = new CriteriaCompilerAuxSettings();
					aux.AdditionalFunctions = m_addon.CustomFunctions;

					return CustomCriteriaCompilerCore.Compile(CriteriaCompilerDescriptor.Get(entityType, null), aux, crit);
				}
			}
			catch (Exception ex)
			{
                MelnoTec.Common.Logging.WriteException(ex);
            }
            return null;
		}

		/// <summary>
		/// Creates type information for the entity type of a view using the view's metadata information.
		/// </summary>
		/// <param name="viewcols">Columns of the view</param>
		/// <returns>Type information of the view's entity type</returns>
		private DynamicClassInfo CreateResultTypeFromView(ERPViewColumn[] viewcols)
		{
            DynamicClassInfo result = new DynamicClassInfo("CustomView", typeof(ERPViewEntity), new Type[] { });
			foreach (var viewCol in viewcols)
			{
				// Each storage type is mapped to a CLR type through the connection, so the
				// property type follows the view's declared storage type.
				DynamicPropertyInfo prop = new DynamicPropertyInfo(viewCol.FieldName, m_addon.ERPConnection.MapTo<ERPStorageType, Type>(viewCol.StorageType));
				result.Properties.Add(prop);
			}
			return result;
		}

		/// <summary>
		/// Creates view metadata object using cache information.
		/// </summary>
		/// <param name="cacheInfo">Caching information</param>
		/// <returns>View metadata</returns>
		private ERPViewInfo GenerateInfo(ERPDataCacheInfo cacheInfo)
		{
			return new ERPViewInfo() { ViewColumns = cacheInfo.Columns.Select(a => new ERPViewColumn() { DisplayName = a.FieldName, FieldName = a.FieldName, StorageType = a.StorageType }).ToArray() };
		}

		/// <summary>
		/// Converts an IQueryable to a list containing the same elements.
		/// </summary>
		/// <typeparam name="T">Type of argument</typeparam>
		/// <param name="query">Arugment of method as IQueryable</param>
		/// <returns>List of results</returns>
		static private IQueryable ToList<T>(IQueryable query)
		{
			// Running the query and wrapping the list detaches the data from its source, giving an
			// in-memory copy.
			return ((IQueryable<T>)query).ToList().AsQueryable();
		}

		#region IDisposable Support

		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Unsubscribing here stops the connection from keeping this cache alive and
					// from removing entries after dispose.
					m_addon.ERPConnection.Notifications -= ERPConnectionNotification;
				}
				disposedValue = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
		}

		#endregion
	}
}
