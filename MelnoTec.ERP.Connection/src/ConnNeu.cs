/*
 * Lets OData queries be built for CLR types chosen at run time, on both the V3 data services
 * client and the V4 OData client, and offers a handle that runs a release delegate once. Each
 * context maps between server type names and local types through its TypeMapping dictionary, and
 * GetServiceQuery reaches the generic CreateQuery through reflection. EntryLock holds a delegate
 * and its arguments until Release or Dispose invokes them, or until Clear drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.ERP.Connection
{
    internal class DynamicODataService : System.Data.Services.Client.DataServiceContext
    {
        /// <summary>
        /// Keys are server type names and values are local types. Both resolvers read this
        /// dictionary on every lookup, so entries added after construction still count.
        /// </summary>
        public Dictionary<string, Type> TypeMapping { get; set; } = new Dictionary<string, Type>();

        public DynamicODataService(Uri serviceRoot) : base(serviceRoot, System.Data.Services.Common.DataServiceProtocolVersion.V3)
        {
           this.ResolveName = ResolveNameFromType;
           this.ResolveType = ResolveTypeFromName;
        }

        protected string ResolveNameFromType(Type clientType)
        {
           // This is a linear reverse lookup by value. Single throws InvalidOperationException if
           // one type is mapped under two names. An unmapped type yields null.
           if (this.TypeMapping.ContainsValue(clientType))
           {
              return this.TypeMapping.Single(kvp => kvp.Value == clientType).Key;
           }
           return null;
        }

        protected Type ResolveTypeFromName(string typeName)
        {
           // A null typeName makes ContainsKey throw ArgumentNullException. An unmapped name
           // yields null rather than throwing.
           if (this.TypeMapping.ContainsKey(typeName))
           {
              return this.TypeMapping[typeName];
           }
           return null;
        }

        public System.Data.Services.Client.DataServiceQuery GetServiceQuery(Type localType, string name)
        {
            // Only a Type object is at hand, so CreateQuery is found by name, closed over
            // localType and invoked. For example, a Customer type with "Customers" acts like
            // CreateQuery<Customer>("Customers"). Exceptions raised inside it arrive wrapped in
            // TargetInvocationException.
            var method = typeof(DynamicODataService).GetMethod(nameof(DynamicODataService.CreateQuery));
            var generic = method.MakeGenericMethod(localType);
            var result = generic.Invoke(this, new object[] { name });

            // The query comes back as its non-generic base type. The as cast gives null rather
            // than throwing.
            return result as System.Data.Services.Client.DataServiceQuery;
        }
    }

    internal class DynamicODataV4Service : Microsoft.OData.Client.DataServiceContext
    {
        public Dictionary<string, Type> TypeMapping { get; set; } = new Dictionary<string, Type>();

        public DynamicODataV4Service(Uri serviceRoot) : base(serviceRoot, Microsoft.OData.Client.ODataProtocolVersion.V4)
        {
           this.ResolveName = ResolveNameFromType;
           this.ResolveType = ResolveTypeFromName;
        }

        protected string ResolveNameFromType(Type clientType)
        {
           if (this.TypeMapping.ContainsValue(clientType))
           {
              // The same rule as in the V3 context applies here: a type mapped under two names
              // makes Single throw.
              return this.TypeMapping.Single(kvp => kvp.Value == clientType).Key;
           }
           return null;
        }

        protected Type ResolveTypeFromName(string typeName)
        {
           if (this.TypeMapping.ContainsKey(typeName))
           {
              return this.TypeMapping[typeName];
           }
           return null;
        }

        public Microsoft.OData.Client.DataServiceQuery GetServiceQuery(Type localType, string name)
        {
            // Passing the parameter types matches only the overload that takes a single string.
            var method = typeof(DynamicODataV4Service).GetMethod(nameof(DynamicODataV4Service.CreateQuery), new Type[]{typeof(string)});
            var generic = method.MakeGenericMethod(localType);
            var result = generic.Invoke(this, new object[] { name });

            return result as Microsoft.OData.Client.DataServiceQuery;
        }
    }

    /// <summary>
    /// Class the returns a lock for a resource that is released when disposed. (<see cref="IDisposable"/>)
    /// </summary>
    public class EntryLock : IDisposable
    {
        private Delegate m_releaseFunc;
        private object[] m_args;

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="releaseFunc">function that is called when the lock is released (<see cref="Dispose()"/>)</param>
        /// <param name="args">arguments for the specified function</param>
        public EntryLock(Delegate releaseFunc, params object[] args)
        {
            this.m_releaseFunc = releaseFunc;
            this.m_args = args;
        }

        /// <summary>
        /// Releases the lock and call the release function.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing runs, so the delegate is invoked only through Dispose()
            // or Release().
            if (disposing)
                this.Release();
        }

        /// <summary>
        /// Deletes the reference to the specified function and its parameters.
        /// Releasing the lock does nothing after this function is called!
        /// </summary>
        public void Clear()
        {
            m_releaseFunc = null;
            m_args = null;
        }

        /// <summary>
        /// Releases the resource.
        /// </summary>
        public void Release()
        {
            // The fields are nulled before the call, so a second Release or Dispose does nothing,
            // even one made from inside the delegate. The lock also counts as released if the
            // delegate throws. DynamicInvoke checks args against the delegate's signature at run
            // time and wraps its exceptions in TargetInvocationException.
            if (m_releaseFunc != null)
            {
                var func = m_releaseFunc;
                var args = m_args;
                m_releaseFunc = null;
                m_args = null;

                func.DynamicInvoke(args);
            }
        }
    }
}
//ConnNeu.cs
