// Stand-in for Remote.Linq (not served by NuGet). Program uses its namespaces and calls none of
// its members, so each namespace holds only the one type it is known for.
using System.Linq;

namespace Remote.Linq.Expressions
{
    /// <summary>Base of the serializable expression tree that stands for a LINQ expression.</summary>
    public abstract class Expression
    {
        public abstract System.Linq.Expressions.ExpressionType NodeType { get; }
    }
}

namespace Remote.Linq.Async
{
    /// <summary>A queryable whose expression is run on a remote data provider, asynchronously.</summary>
    public interface IAsyncRemoteQueryable<out T> : IQueryable<T>
    {
    }
}

namespace Remote.Linq.Newtonsoft.Json
{
    using global::Newtonsoft.Json;

    public static class JsonSerializerSettingsExtensions
    {
        /// <summary>Lets serialized expression trees keep their node types.</summary>
        public static JsonSerializerSettings ConfigureRemoteLinq(this JsonSerializerSettings settings)
        {
            settings.TypeNameHandling = TypeNameHandling.Auto;
            return settings;
        }
    }
}
