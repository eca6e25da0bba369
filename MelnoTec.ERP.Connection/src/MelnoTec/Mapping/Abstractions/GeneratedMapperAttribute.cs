/*
 * Records a source type, a destination type and member names to ignore, on at most one use per
 * class.
 */
using System;

namespace MelnoTec.Mapping.Abstractions
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class GeneratedMapperAttribute : Attribute
    {
        private readonly Type _source;
        private readonly Type _destination;
        /// <summary>
        /// Defaults to an empty array rather than null; the setter stores whatever it is given,
        /// null included.
        /// </summary>
        private string[] _ignoredMembers = Array.Empty<string>();

        public GeneratedMapperAttribute(Type source, Type destination)
        {
            _source = source;
            _destination = destination;
        }

        public Type Source => _source;

        public Type Destination => _destination;

        public string[] IgnoredMembers
        {
            get => _ignoredMembers;
            set => _ignoredMembers = value;
        }
    }
}
