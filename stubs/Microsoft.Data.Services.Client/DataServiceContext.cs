// Stand-in for Microsoft.Data.Services.Client (the OData V3 client, not served by NuGet): the
// context and query types Program calls. The queries are run by the Microsoft.OData.Client
// stand-in, whose JSON reader also reads the "value" array of a V3 JSON reply.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Services.Common;

namespace System.Data.Services.Common
{
    public enum DataServiceProtocolVersion
    {
        V1 = 0,
        V2 = 1,
        V3 = 2,
    }

    /// <summary>Names the key properties of an entity type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DataServiceKeyAttribute : Attribute
    {
        public DataServiceKeyAttribute(params string[] keyNames)
        {
            KeyNames = keyNames;
        }

        public IReadOnlyList<string> KeyNames { get; }
    }
}

namespace System.Data.Services.Client
{
    public enum MergeOption
    {
        AppendOnly = 0,
        OverwriteChanges = 1,
        PreserveChanges = 2,
        NoTracking = 3,
    }

    /// <summary>Arguments of DataServiceContext.SendingRequest2: the request before it is sent.</summary>
    public class SendingRequest2EventArgs : EventArgs
    {
        internal SendingRequest2EventArgs(Microsoft.OData.IODataRequestMessage requestMessage)
        {
            RequestMessage = requestMessage;
        }

        public Microsoft.OData.IODataRequestMessage RequestMessage { get; }
    }

    public class DataServiceContext
    {
        private readonly Microsoft.OData.Client.DataServiceContext m_inner;

        public DataServiceContext(Uri serviceRoot) : this(serviceRoot, DataServiceProtocolVersion.V3)
        {
        }

        public DataServiceContext(Uri serviceRoot, DataServiceProtocolVersion maxProtocolVersion)
        {
            MaxProtocolVersion = maxProtocolVersion;
            m_inner = new Microsoft.OData.Client.DataServiceContext(serviceRoot);
            m_inner.ResolveName = t => ResolveName?.Invoke(t);
            m_inner.ResolveType = n => ResolveType?.Invoke(n);
            m_inner.SendingRequest2 += (o, a) =>
            {
                // A V3 service reads the version from DataServiceVersion.
                a.RequestMessage.SetHeader("DataServiceVersion", "3.0");
                a.RequestMessage.SetHeader("MaxDataServiceVersion", "3.0");
                SendingRequest2?.Invoke(this, new SendingRequest2EventArgs(a.RequestMessage));
            };
        }

        public Uri BaseUri => m_inner.BaseUri;

        public DataServiceProtocolVersion MaxProtocolVersion { get; }

        public Func<Type, string> ResolveName { get; set; }

        public Func<string, Type> ResolveType { get; set; }

        public MergeOption MergeOption { get; set; }

        public event EventHandler<SendingRequest2EventArgs> SendingRequest2;

        public DataServiceQuery<T> CreateQuery<T>(string entitySetName)
        {
            return new DataServiceQuery<T>(m_inner.CreateQuery<T>(entitySetName));
        }
    }

    /// <summary>Untyped view of a query.</summary>
    public abstract class DataServiceQuery : IQueryable
    {
        public abstract Type ElementType { get; }

        public abstract Expression Expression { get; }

        public abstract IQueryProvider Provider { get; }

        public abstract Uri RequestUri { get; }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumeratorCore();

        internal abstract IEnumerator GetEnumeratorCore();

        public override string ToString() => RequestUri.ToString();
    }

    /// <summary>Typed query on one entity set; LINQ operators go on as queries of the same service.</summary>
    public class DataServiceQuery<TElement> : DataServiceQuery, IOrderedQueryable<TElement>
    {
        private readonly Microsoft.OData.Client.DataServiceQuery<TElement> m_inner;

        internal DataServiceQuery(Microsoft.OData.Client.DataServiceQuery<TElement> inner)
        {
            m_inner = inner;
        }

        public override Type ElementType => typeof(TElement);

        public override Expression Expression => ((IQueryable)m_inner).Expression;

        public override IQueryProvider Provider => ((IQueryable)m_inner).Provider;

        public override Uri RequestUri => m_inner.RequestUri;

        public IEnumerator<TElement> GetEnumerator() => m_inner.GetEnumerator();

        internal override IEnumerator GetEnumeratorCore() => GetEnumerator();
    }
}
