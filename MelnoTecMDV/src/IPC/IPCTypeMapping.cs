using System;
using System.Linq;
using MelnoTec.Mapping.Abstractions;
using MelnoTec.Mapping.Concrete;

namespace TorroNix.IPC
{
    /// <summary>Maps between the IPC messages and the plug-in API's types with the mappers in TorroNix.IPC.Mappers.</summary>
    internal static class IPCTypeMapping
    {
        private static readonly Lazy<IMapper> s_mapper = new Lazy<IMapper>(() => new Mapper(typeof(IPCTypeMapping).Assembly.GetTypes()
            .Where(t => t.Namespace == "TorroNix.IPC.Mappers" && !t.IsAbstract && typeof(ITypeMapper).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (ITypeMapper)Activator.CreateInstance(t)).ToArray()));

        public static TTarget MapTo<TSource, TTarget>(TSource source) => s_mapper.Value.Map<TSource, TTarget>(source);
    }
}
