/*
 * Builds DevExpress data sources and filtered queries from a QueryableResult, picking the branch
 * by its Type: OData, OData Web API, WCF, or anything else treated as an entity-style queryable.
 * GetDataSource creates the instant-feedback source that a grid binds to. Dispose and Refresh act
 * on such a source after it is created. GetDataServiceWrapper and GetFilteredDataService build
 * DevExpress's internal WrapperDataServiceQuery<T> through reflection for the WCF and OData types.
 * For other types, GetFilteredDataService applies the criteria with the LINQ criteria converter
 * instead.
 */
using System;
using System.Linq;
using DevExpress.Data;
using DevExpress.Xpf.Core.DataSources;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Core.ServerMode;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Static helper methods for querying the datasource.
    /// </summary>
    static class DataSourceHelpers
    {
        /// <summary>
        /// Retrieves the InstantFeedbackDataSource for the data source.
        /// </summary>
        /// <param name="query">The <see cref="QueryableResult"/> to retrieve the DataSource from.</param>
        /// <returns>An instance of <see cref="ListSourceDataSourceBase"/>.</returns>
        public static ListSourceDataSourceBase GetDataSource(this QueryableResult query)
        {
            // Every branch uses "Id" as the key expression and sets AreSourceRowsThreadSafe, so
            // all four source kinds identify rows the same way.
            if (query.Type == QueryableType.Odata)
            {
                return new ODataInstantFeedbackDataSource()
                {
                    KeyExpression = "Id",
                    DataServiceContext = query.DataService,
                    Query = query.Queryable,
                    AreSourceRowsThreadSafe = true
                };
            }
            else if (query.Type == QueryableType.ODataWebApi)
            {
                // The OData Web API kind gets the extended source type but the same settings as
                // plain OData.
                return new ODataInstantFeedbackDataSourceEx()
                {
                    KeyExpression = "Id",
                    DataServiceContext = query.DataService,
                    Query = query.Queryable,
                    AreSourceRowsThreadSafe = true
                };
            }
            else if (query.Type == QueryableType.WCF)
            {
                // Only the WCF source turns on UseExtendedDataQuery.
                return new WcfInstantFeedbackDataSource()
                {
                    KeyExpression = "Id",
                    DataServiceContext = query.DataService,
                    Query = query.Queryable,
                    UseExtendedDataQuery = true,
                    AreSourceRowsThreadSafe = true
                };
            }
            // Any Type not matched above lands here; this source reads the queryable directly and
            // gets no DataServiceContext.
            return new EntityInstantFeedbackDataSource
            {
                KeyExpression = "Id",
                QueryableSource = query.Queryable,
                AreSourceRowsThreadSafe = true,
            };
        }
        /// <summary>
        /// Calls Dispose on the datasource if it is disposable.
        /// </summary>
        public static void Dispose(this ListSourceDataSourceBase ds)
        {
            (ds as IDisposable)?.Dispose();
        }
        /// <summary>
        /// Refreshes the data.
        /// </summary>
        public static void Refresh(this ListSourceDataSourceBase ds)
        {
            // Only WCF sources react to this call; any other source kind is left as it is.
            if (ds is WcfInstantFeedbackDataSource wds)
            {
                wds.Refresh();
            }
        }
        /// <summary>
        /// Retrieves an instance of WrapperDataServiceQuery using reflection because its internal.
        /// Uses DevExpress.Data.WcfLinq.Helpers internally.
        /// </summary>
        /// <param name="query">The QueryableResult to get the query from.</param>
        /// <returns>An instance of DevExpress.Data.WcfLinq.Helpers.WrapperDataServiceQuery</returns>
        public static object GetDataServiceWrapper(this QueryableResult query)
        {
            // Use reflection because its internal
            if(query.Type == QueryableType.WCF)
            {
                // The open generic wrapper is closed over the queryable's runtime element type, so
                // its IQueryable<T> parameter matches the queryable being passed.
                var gt = typeof(DevExpress.Data.WcfLinq.Helpers.WrapperDataServiceQuery<>).MakeGenericType(query.Queryable.ElementType);
                // The constructor is picked by its exact eight-parameter signature and called with
                // a null first argument, the queryable, two empty strings, no criteria and three
                // zeros. If no public constructor has that signature, GetConstructor returns null
                // and the Invoke call throws.
                return gt.GetConstructor(new Type[] { typeof(object), typeof(IQueryable<>).MakeGenericType(query.Queryable.ElementType), typeof(string), typeof(string), typeof(DevExpress.Data.Filtering.CriteriaOperator), typeof(int), typeof(int), typeof(int) }).Invoke(new object[] { null, query.Queryable, string.Empty, string.Empty, null, 0, 0, 0 });
            }
            else if (query.Type == QueryableType.Odata)
            {
                var gt = typeof(DevExpress.Data.ODataLinq.Helpers.WrapperDataServiceQuery<>).MakeGenericType(query.Queryable.ElementType);
                // The OData wrapper's constructor takes its parameters in a different order than
                // the WCF one: criteria right after the queryable, then three ints, then a string.
                return gt.GetConstructor(new Type[] { typeof(object), typeof(IQueryable<>).MakeGenericType(query.Queryable.ElementType),typeof(DevExpress.Data.Filtering.CriteriaOperator), typeof(int), typeof(int), typeof(int), typeof(string) }).Invoke(new object[] { null, query.Queryable, null, 0, 0, 0, string.Empty });
            }
            // OData Web API and entity-type results get null here, so callers must handle a null
            // wrapper.
            return null;
        }
        /// <summary>
        /// Retrieves an IQueryable after applying the specified filtering and ordering to it.
        /// Immediate return if both filter and orderBy are null.
        /// </summary>
        public static IQueryable<ERPViewEntity> GetFilteredDataService(this QueryableResult query, DevExpress.Data.Filtering.CriteriaOperator filter, ServerModeOrderDescriptor[] orderBy = null)
        {
            // When both are null the original queryable comes back untouched; if only one is
            // given, only that one is applied below.
            if (filter == null && orderBy == null) // immediate return
                return query.Queryable;
            if (query.Type == QueryableType.WCF)
            {
                // Use reflection because its internal
                var gt = typeof(DevExpress.Data.WcfLinq.Helpers.WrapperDataServiceQuery<>).MakeGenericType(query.Queryable.ElementType);
                // The wrapper is held as dynamic so that AppendWhere and MakeOrderBy bind at
                // runtime on the internal type. Each call returns a new wrapper, which is why the
                // result is reassigned.
                dynamic wrapper = gt.GetConstructor(new Type[] { typeof(object), typeof(IQueryable<>).MakeGenericType(query.Queryable.ElementType), typeof(string), typeof(string), typeof(DevExpress.Data.Filtering.CriteriaOperator), typeof(int), typeof(int), typeof(int) }).Invoke(new object[] { null, query.Queryable, string.Empty, string.Empty, null, 0, 0, 0 });
                // The filter is appended before the ordering, so the sort applies to the filtered
                // rows.
                if(filter != null)
                    wrapper = wrapper.AppendWhere(filter);
                if (orderBy != null)
                    wrapper = wrapper.MakeOrderBy(orderBy);
                // WrappedSource is converted to IQueryable<ERPViewEntity> at runtime; an
                // incompatible element type fails at this return.
                return wrapper.WrappedSource;
            }
            else if (query.Type == QueryableType.Odata)
            {
                var gt = typeof(DevExpress.Data.ODataLinq.Helpers.WrapperDataServiceQuery<>).MakeGenericType(query.Queryable.ElementType);
                dynamic wrapper = gt.GetConstructor(new Type[] { typeof(object), typeof(IQueryable<>).MakeGenericType(query.Queryable.ElementType), typeof(DevExpress.Data.Filtering.CriteriaOperator), typeof(int), typeof(int), typeof(int), typeof(string) }).Invoke(new object[] { null, query.Queryable, null, 0, 0, 0, string.Empty });
                if (filter != null)
                    wrapper = wrapper.AppendWhere(filter);
                if (orderBy != null)
                    wrapper = wrapper.MakeOrderBy(orderBy);
                return wrapper.WrappedSource;
            }
            // OData Web API and entity-type results take this path, building a converter for the
            // queryable's provider type.
            IQueryable filteredQuery = query.Queryable;
            var criteriaConverter = new DevExpress.Data.Linq.CriteriaToEFExpressionConverter(query.Queryable.Provider.GetType());
            if (filter != null)
                filteredQuery = DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.AppendWhere(filteredQuery, criteriaConverter, filter);
            if (orderBy != null)
                filteredQuery = DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.MakeOrderBy(filteredQuery, criteriaConverter, orderBy);
            // If appending criteria kept the query typed as IQueryable<ERPViewEntity>, it is
            // returned as is.
            if (filteredQuery is IQueryable<ERPViewEntity> retVal)
                return retVal;

            // Otherwise DevExpress's DXLinqQueryable`1 is looked up in the assembly that defines
            // the filtered query's type; if that assembly lacks it, the method returns null.
            var qType = filteredQuery.GetType().Assembly.GetType("DevExpress.Data.Linq.DXLinqQueryable`1");

            if (qType == null)
                return null;

            // The type is closed over the filtered query's element type, so the rebuilt query
            // keeps the same element type.
            qType = qType.MakeGenericType(filteredQuery.ElementType);

            var okCons = filteredQuery.GetType().Assembly.GetType("DevExpress.Data.Linq.DXExpressionQueryOkSource");
            // Non-public constructors are included in the search, and the query's provider and
            // expression are passed in. The `as` cast yields null when the rebuilt query is not an
            // IQueryable<ERPViewEntity>.
            return qType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { okCons, typeof(System.Linq.Expressions.Expression) }, null).Invoke(new object[] { filteredQuery.Provider, filteredQuery.Expression }) as IQueryable<ERPViewEntity>;
        }
    }
}
