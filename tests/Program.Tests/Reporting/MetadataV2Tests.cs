using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MelnoTec.Common.Dynamic;
using MelnoTec.Reporting;
using Xunit;

namespace Program.Tests.Reporting
{
    public class MetadataV2Tests
    {
        static MetadataProperty Property(string name, PropertyType type, string typeName, string displayName = null, FieldImageType image = FieldImageType.Default)
            => new MetadataProperty { Name = name, Type = type, TypeName = typeName, DisplayName = displayName, ImageType = image };

        public class Payment
        {
            public DateTime Date { get; set; }
            public decimal Amount { get; set; }
        }

        [Fact]
        public void DatesAndDecimalsArePlainFields()
        {
            // An empty list is enough, because the metadata comes from the element type.
            var metadata = MetadataV2.GetMetadata(new List<Payment>());

            var properties = metadata.Types.Single(t => t.Name == metadata.MainType).Properties;
            // DateTime and decimal are not primitives but still count as BuildIn, not as sub
            // types.
            Assert.Equal(new[] { typeof(DateTime).FullName, typeof(decimal).FullName }, properties.Select(p => p.TypeName));
            Assert.All(properties, p => Assert.Equal(PropertyType.BuildIn, p.Type));
        }

        [Fact]
        public void BuildsTypedDataSourceThroughDynamicTypes()
        {
            // As the ERP plug-in describes a table: simple and nullable fields, a relation, a
            // collection, and a relation back to the main table.
            var metadata = new MetadataV2
            {
                SourceName = "ERP Auftrag Report",
                MainType = "Auftrag",
                Types = new[]
                {
                    new MetadataType { Name = "Auftrag", Properties = new[]
                    {
                        Property("Nummer", PropertyType.Simple, typeof(string).FullName, "Auftragsnummer"),
                        Property("Menge", PropertyType.NullableSimple, typeof(int).FullName),
                        Property("Kunde", PropertyType.Relation, "Kunde", image: FieldImageType.Folder),
                        Property("Positionen", PropertyType.Collection, "Position"),
                        Property("Fehlt", PropertyType.Relation, "NoSuchType"),
                    } },
                    new MetadataType { Name = "Kunde", Properties = new[] { Property("Name", PropertyType.Simple, typeof(string).FullName) } },
                    new MetadataType { Name = "Position", Properties = new[]
                    {
                        Property("Betrag", PropertyType.Simple, typeof(decimal).FullName),
                        Property("Auftrag", PropertyType.Relation, "Auftrag"),
                    } },
                },
            };
            // The built types collect in factory.Types, which is read below even when
            // CreateDataSource throws.
            var factory = DynamicTypeFactory.GetDynamicTypeFactory("Program.Tests.Reporting");

            object source = null;
            try
            {
                source = metadata.CreateDataSource(factory);
            }
            catch (TypeLoadException)
            {
                // Mono only: the list type the classes are handed in implements IFieldIconProvider,
                // whose icons are WPF images, and Mono has no WPF. The classes are built by then.
            }

            // Generated type names carry a suffix after "Auftrag_", so the type is found by
            // prefix.
            var order = factory.Types.Values.Single(t => t.Name.StartsWith("Auftrag_"));
            Assert.Equal(typeof(string), order.GetProperty("Nummer").PropertyType);
            Assert.Equal("Auftragsnummer", order.GetProperty("Nummer").GetCustomAttributes(false).OfType<DisplayNameAttribute>().Single().DisplayName);
            Assert.Equal(typeof(int?), order.GetProperty("Menge").PropertyType);
            // A relation to a type that is not described gets no property at all.
            Assert.Null(order.GetProperty("Fehlt"));
            var customer = order.GetProperty("Kunde");
            Assert.StartsWith("Kunde_", customer.PropertyType.Name);
            Assert.Equal(FieldImageType.Folder, customer.GetCustomAttributes(false).OfType<FieldImageAttribute>().Single().Type);
            var positions = order.GetProperty("Positionen").PropertyType;
            Assert.Equal(typeof(List<>), positions.GetGenericTypeDefinition());
            var position = positions.GetGenericArguments()[0];
            Assert.Equal(typeof(decimal), position.GetProperty("Betrag").PropertyType);
            // The back-relation uses the very same generated type, closing the cycle Auftrag,
            // Position, Auftrag.
            Assert.Same(order, position.GetProperty("Auftrag").PropertyType);

            // source stays null only when CreateDataSource threw above.
            if (source != null)
            {
                // One sample record: strings show their display name, numbers 1, lists one element.
                var list = Assert.IsAssignableFrom<IList>(source);
                var record = list.Cast<object>().Single();
                Assert.Equal("Auftragsnummer", order.GetProperty("Nummer").GetValue(record));
                // The int? value boxes to a plain int 1.
                Assert.Equal(1, order.GetProperty("Menge").GetValue(record));
                var first = ((IList)order.GetProperty("Positionen").GetValue(record))[0];
                // The position's back-relation points to the sample record itself.
                Assert.Same(record, position.GetProperty("Auftrag").GetValue(first));
            }
        }
    }
}
