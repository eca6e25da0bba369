// Stand-in for aqua-core (not served by NuGet): Aqua.TypeSystem, the serializable description of
// a type and the resolver that turns it back into a loaded type.
using System;
using System.Linq;

namespace Aqua.TypeSystem
{
    /// <summary>Name, namespace and generic arguments of a type, without the type itself.</summary>
    public class TypeInfo
    {
        public TypeInfo()
        {
        }

        public TypeInfo(Type type)
        {
            Name = type.Name;
            Namespace = type.Namespace;
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                GenericArguments = type.GetGenericArguments().Select(t => new TypeInfo(t)).ToArray();
        }

        public string Name { get; set; }

        public string Namespace { get; set; }

        public TypeInfo[] GenericArguments { get; set; }

        /// <summary>Namespace-qualified name as Type.FullName gives it for a non-generic type.</summary>
        public string FullName => string.IsNullOrEmpty(Namespace) ? Name : Namespace + "." + Name;

        public override string ToString() => FullName;
    }

    public interface ITypeResolver
    {
        Type ResolveType(TypeInfo typeInfo);
    }

    /// <summary>Maps a type to the type that stands for it when an object is described.</summary>
    public interface ITypeMapper
    {
        Type MapType(Type type);
    }

    /// <summary>Finds a described type among the loaded assemblies.</summary>
    public class TypeResolver : ITypeResolver
    {
        public TypeResolver()
        {
        }

        public virtual Type ResolveType(TypeInfo typeInfo)
        {
            if (typeInfo == null)
                return null;
            var name = typeInfo.FullName;
            if (typeInfo.GenericArguments?.Length > 0 && !name.Contains("`"))
                name += "`" + typeInfo.GenericArguments.Length;
            var type = Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new TypeLoadException($"Type '{name}' could not be found.");
            if (type.IsGenericTypeDefinition && typeInfo.GenericArguments?.Length > 0)
                type = type.MakeGenericType(typeInfo.GenericArguments.Select(ResolveType).ToArray());
            return type;
        }
    }
}
