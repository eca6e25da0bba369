// Stand-in for DevExpress (DevExpress.Data.Linq, ODataLinq/WcfLinq helpers): criteria and sort descriptors applied
// to an IQueryable. The criteria are evaluated per element (CriteriaEvaluator), so this works on in-memory
// queryables; a remote query provider receives a call it cannot translate.
using System;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;

namespace DevExpress.Data.Linq
{
    public class CriteriaToEFExpressionConverter
    {
        public CriteriaToEFExpressionConverter(Type providerType) { ProviderType = providerType; }

        public Type ProviderType { get; }
    }
}

namespace DevExpress.Data.Linq.Helpers
{
    public static class CriteriaToQueryableExtender
    {
        public static bool UseMS362794Workaround { get; set; }

        /// <summary>
        /// The converter argument is ignored here; the DevExpress extender uses it to translate the
        /// criteria for the query provider, while this builds the predicate from the criteria
        /// compiler instead.
        /// </summary>
        public static IQueryable AppendWhere(IQueryable query, DevExpress.Data.Linq.CriteriaToEFExpressionConverter converter, CriteriaOperator criteria)
        {
            if (ReferenceEquals(criteria, null))
                return query;
            var predicate = CriteriaCompilerDescriptor.Get(query.ElementType, null).ToPredicate(criteria, null);
            return query.Provider.CreateQuery(Expression.Call(typeof(Queryable), nameof(Queryable.Where), new[] { query.ElementType }, query.Expression, Expression.Quote(predicate)));
        }

        public static IQueryable MakeOrderBy(IQueryable query, DevExpress.Data.Linq.CriteriaToEFExpressionConverter converter, params ServerModeOrderDescriptor[] orders)
        {
            if (orders == null)
                return query;
            bool first = true;
            foreach (var order in orders)
            {
                var key = CriteriaCompilerDescriptor.Get(query.ElementType, null).ToLambda(order.SortExpression, null);
                var method = first ? (order.IsDesc ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy)) : (order.IsDesc ? nameof(Queryable.ThenByDescending) : nameof(Queryable.ThenBy));
                query = query.Provider.CreateQuery(Expression.Call(typeof(Queryable), method, new[] { query.ElementType, typeof(object) }, query.Expression, Expression.Quote(key)));
                first = false;
            }
            return query;
        }
    }
}

namespace DevExpress.Data.ODataLinq.Helpers
{
    /// <summary>An OData queryable with the criteria and sorting that have been appended to it.</summary>
    public class WrapperDataServiceQuery<T>
    {
        public WrapperDataServiceQuery(object context, IQueryable<T> source, CriteriaOperator filter, int skip, int take, int count, string tag)
        {
            WrappedSource = source;
        }

        public IQueryable<T> WrappedSource { get; private set; }

        public WrapperDataServiceQuery<T> AppendWhere(CriteriaOperator criteria)
            => new WrapperDataServiceQuery<T>(null, (IQueryable<T>)DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.AppendWhere(WrappedSource, null, criteria), null, 0, 0, 0, null);

        public WrapperDataServiceQuery<T> MakeOrderBy(ServerModeOrderDescriptor[] orders)
            => new WrapperDataServiceQuery<T>(null, (IQueryable<T>)DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.MakeOrderBy(WrappedSource, null, orders), null, 0, 0, 0, null);

        /// <summary>The wrapped query filtered by the criteria.</summary>
        public IQueryable<T> Where(CriteriaOperator criteria) => AppendWhere(criteria).WrappedSource;

        /// <summary>The wrapped query sorted by the descriptors.</summary>
        public IQueryable<T> OrderBy(ServerModeOrderDescriptor[] orders) => MakeOrderBy(orders).WrappedSource;
    }
}

namespace DevExpress.Data.WcfLinq.Helpers
{
    /// <summary>A WCF data service queryable with the criteria and sorting that have been appended to it.</summary>
    public class WrapperDataServiceQuery<T>
    {
        public WrapperDataServiceQuery(object context, IQueryable<T> source, string keyExpression, string tag, CriteriaOperator filter, int skip, int take, int count)
        {
            WrappedSource = source;
        }

        public IQueryable<T> WrappedSource { get; private set; }

        public WrapperDataServiceQuery<T> AppendWhere(CriteriaOperator criteria)
            => new WrapperDataServiceQuery<T>(null, (IQueryable<T>)DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.AppendWhere(WrappedSource, null, criteria), null, null, null, 0, 0, 0);

        public WrapperDataServiceQuery<T> MakeOrderBy(ServerModeOrderDescriptor[] orders)
            => new WrapperDataServiceQuery<T>(null, (IQueryable<T>)DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.MakeOrderBy(WrappedSource, null, orders), null, null, null, 0, 0, 0);
    }
}
