using System;

namespace MelnoTec.Mapping.Abstractions
{
    /// <summary>
    /// Represents a type mapper which is responsible for mapping objects in a thread-safe manner.
    /// </summary>
    public interface ITypeMapper
    {
        Type SourceType { get; }

        Type DestinationType { get; }

        /// <summary>
        /// Receives the calling mapper so nested values can be mapped through it.
        /// </summary>
        object Map(object source, IMapper mapper);
    }
}
