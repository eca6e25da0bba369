using System;
using System.Collections.Generic;
using MelnoTec.Mapping.Abstractions;
using MelnoTec.Mapping.Concrete;
using Xunit;

namespace Program.Tests.Mapping
{
    public class MapperTests
    {
        public enum Color { Red, Green, Blue }
        /// <summary>
        /// The same names with other values, so Color is mapped to Farbe by name: Color.Blue (2)
        /// becomes Farbe.Blue (1).
        /// </summary>
        public enum Farbe { Blue = 1, Green = 2, Red = 3 }
        /// <summary>
        /// Short lacks Blue.
        /// </summary>
        public enum Short { Red, Green }

        [Flags]
        public enum Rights { None = 0, Read = 1, Write = 2 }
        [Flags]
        public enum Rechte { None = 0, Write = 4, Read = 8 }

        private sealed class ColorMapper : EnumTypeMapperBase<Color, Farbe>
        {
        }

        private sealed class CheckedShortMapper : EnumTypeMapperBase<Color, Short>
        {
            /// <summary>
            /// base(true) checks every name when the mapper is constructed; Short lacks Blue, so
            /// the constructor throws.
            /// </summary>
            public CheckedShortMapper() : base(true) { }
        }

        private sealed class RightsMapper : FlagsEnumeTypeMapperBase<Rights, Rechte>
        {
            public RightsMapper() : base(false) { }
        }

        private sealed class IntToText : TypeMapperBase<int, string>
        {
            protected override string Map(int source, IMapper mapper)
            {
                return "#" + source;
            }
        }

        private static Mapper Create()
        {
            // No mapper for lists or arrays is registered; they are mapped element by element
            // through the element mappers.
            return new Mapper(new ITypeMapper[] { new ColorMapper(), new RightsMapper(), new IntToText() });
        }

        [Fact]
        public void MapsValuesListsAndArrays()
        {
            Mapper mapper = Create();

            Assert.Equal(Farbe.Blue, mapper.Map<Color, Farbe>(Color.Blue));
            Assert.Equal(new List<string> { "#1", "#2" }, mapper.Map<List<int>, List<string>>(new List<int> { 1, 2 }));
            Assert.Equal(new[] { Farbe.Red, Farbe.Blue }, mapper.Map<Color[], Farbe[]>(new[] { Color.Red, Color.Blue }));
        }

        [Fact]
        public void MissingMappersAndNamesFailNullStaysDefault()
        {
            Mapper mapper = Create();

            // A null source gives null, not an empty array.
            Assert.Null(mapper.Map<int[], string[]>(null));
            // A missing mapper fails with a NullReferenceException, not with a dedicated
            // exception.
            Assert.Throws<NullReferenceException>(() => mapper.Map<double, int>(1.0));
            Assert.Throws<NullReferenceException>(() => mapper.Map<string[], int[]>(new[] { "1" }));
            Assert.Throws<Exception>(() => new CheckedShortMapper());
            // Without the check at construction, the missing name fails only when Blue itself is
            // mapped.
            Assert.Throws<Exception>(() => new Mapper(new ITypeMapper[] { new ShortMapper() }).Map<Color, Short>(Color.Blue));
        }

        private sealed class ShortMapper : EnumTypeMapperBase<Color, Short>
        {
        }

        public class Animal { public string Name; }
        public class Dog : Animal { }

        private sealed class AnimalToText : TypeMapperBase<Animal, string>
        {
            protected override string Map(Animal source, IMapper mapper)
            {
                return source.Name;
            }
        }

        [Fact]
        public void ADerivedSourceUsesTheConverterOfItsBaseType()
        {
            // No mapper for Dog exists, so the one for its base type Animal is used.
            Assert.Equal("Rex", new Mapper(new ITypeMapper[] { new AnimalToText() }).Map<Dog, string>(new Dog { Name = "Rex" }));
        }

        [Fact]
        public void FlagsAreMappedOneByOneByName()
        {
            // Read (1) | Write (2) becomes Read (8) | Write (4), which is 12.
            Assert.Equal(Rechte.Read | Rechte.Write, Create().Map<Rights, Rechte>(Rights.Read | Rights.Write));
        }
    }
}
