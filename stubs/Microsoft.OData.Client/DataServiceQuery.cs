// Stand-in for Microsoft.OData.Client (not served by NuGet): DataServiceQuery, a LINQ queryable
// whose expression is turned into an OData V4 query string (see ODataUriWriter) and run on the
// service when it is enumerated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.OData.Client
{
    /// <summary>Untyped view of a query, for callers that know the element type only at run time.</summary>
    public abstract class DataServiceQuery : IQueryable
    {
        internal DataServiceQuery(DataServiceContext context, string entitySetName, Expression expression)
        {
            Context = context;
            EntitySetName = entitySetName;
            Expression = expression ?? Expression.Constant(this);
        }

        public DataServiceContext Context { get; }

        internal string EntitySetName { get; }

        public Expression Expression { get; }

        public abstract Type ElementType { get; }

        public IQueryProvider Provider => new DataServiceQueryProvider(Context, EntitySetName);

        /// <summary>The URI the query is sent to.</summary>
        public Uri RequestUri => new ODataUriWriter(Context, EntitySetName).Write(Expression).Uri;

        public IEnumerable Execute() => ExecuteInternal();

        internal abstract IEnumerable ExecuteInternal();

        IEnumerator IEnumerable.GetEnumerator() => ExecuteInternal().GetEnumerator();

        public override string ToString() => RequestUri.ToString();
    }

    /// <summary>Typed query on one entity set.</summary>
    public class DataServiceQuery<TElement> : DataServiceQuery, IOrderedQueryable<TElement>
    {
        internal DataServiceQuery(DataServiceContext context, string entitySetName) : base(context, entitySetName, null)
        {
        }

        internal DataServiceQuery(DataServiceContext context, string entitySetName, Expression expression) : base(context, entitySetName, expression)
        {
        }

        public override Type ElementType => typeof(TElement);

        public new IEnumerable<TElement> Execute() => (IEnumerable<TElement>)ExecuteInternal();

        internal override IEnumerable ExecuteInternal() => ((DataServiceQueryProvider)Provider).Execute<IEnumerable<TElement>>(Expression);

        public IEnumerator<TElement> GetEnumerator() => Execute().GetEnumerator();
    }

    /// <summary>Builds new queries from LINQ operators and runs them on the service.</summary>
    internal class DataServiceQueryProvider : IQueryProvider
    {
        private readonly DataServiceContext m_context;
        private readonly string m_entitySetName;

        internal DataServiceQueryProvider(DataServiceContext context, string entitySetName)
        {
            m_context = context;
            m_entitySetName = entitySetName;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = GetElementType(expression.Type);
            return (IQueryable)Activator.CreateInstance(typeof(DataServiceQuery<>).MakeGenericType(elementType),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { m_context, m_entitySetName, expression }, null);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new DataServiceQuery<TElement>(m_context, m_entitySetName, expression);
        }

        public object Execute(Expression expression)
        {
            var method = typeof(DataServiceQueryProvider).GetMethods().Single(m => m.Name == nameof(Execute) && m.IsGenericMethod);
            return method.MakeGenericMethod(expression.Type).Invoke(this, new object[] { expression });
        }

        public TResult Execute<TResult>(Expression expression)
        {
            var query = new ODataUriWriter(m_context, m_entitySetName).Write(expression);
            var body = m_context.GetString(query.Uri);

            if (query.IsCount)
            {
                var count = long.Parse(body.Trim(), System.Globalization.CultureInfo.InvariantCulture);
                return (TResult)Convert.ChangeType(count, typeof(TResult));
            }

            var items = new ODataJsonMaterializer(m_context).ReadEntries(body, query.ElementType);
            if (query.Projection != null)
                items = items.Cast<object>().Select(o => query.Projection.DynamicInvoke(o)).ToList();

            switch (query.ResultOperator)
            {
                case "Any":
                    return (TResult)(object)(items.Count > 0);
                case "First":
                // Single here returns the first entry even when the reply holds more than one,
                // whereas the real client, like LINQ's Single, throws when more than one element
                // comes back.
                case "Single":
                    if (items.Count == 0)
                        throw new InvalidOperationException("Sequence contains no elements");
                    return (TResult)items[0];
                case "FirstOrDefault":
                case "SingleOrDefault":
                    return items.Count == 0 ? default(TResult) : (TResult)items[0];
                default:
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(GetElementType(typeof(TResult))));
                    foreach (var i in items)
                        list.Add(i);
                    return (TResult)list;
            }
        }

        internal static Type GetElementType(Type seqType)
        {
            if (seqType.IsGenericType && seqType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return seqType.GetGenericArguments()[0];
            var ienum = seqType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return ienum?.GetGenericArguments()[0] ?? seqType;
        }
    }
}
