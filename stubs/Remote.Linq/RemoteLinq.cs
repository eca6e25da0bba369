// Stand-in for Remote.Linq (not served by NuGet). Program names its namespaces in using lines and
// calls none of its members, so each namespace holds one empty type, the one it is known for.

namespace Remote.Linq.Expressions
{
    /// <summary>Base of the serializable expression tree that stands for a LINQ expression.</summary>
    public abstract class Expression
    {
    }
}

namespace Remote.Linq.Async
{
    /// <summary>A queryable whose expression is run on a remote data provider, asynchronously.</summary>
    public interface IAsyncRemoteQueryable<out T> : System.Linq.IQueryable<T>
    {
    }
}

namespace Remote.Linq.Newtonsoft.Json
{
    /// <summary>Settings for serializing expression trees with Newtonsoft.Json.</summary>
    public static class JsonSerializerSettingsExtensions
    {
    }
}
