using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MelnoTec.Common.Dynamic;
using Xunit;

namespace Program.Tests.Dynamic
{
    /// <summary>
    /// The factory builds runtime types from class descriptions and returns the same type for an
    /// equal description.
    /// </summary>
    public class DynamicTypeFactoryTests
    {
        public interface INamed
        {
            string Name { get; set; }
        }

        public class Entity
        {
            public int ID { get; set; }
        }

        [Fact]
        public void BuildsClassWithFieldsPropertiesAndAttributes()
        {
            // No base class, as MetadataV2 describes its classes.
            var info = new DynamicClassInfo("Record", null);
            // A DynamicAttribute pairs an attribute constructor with its arguments. Here
            // DescriptionAttribute(string) takes "a record".
            info.Attributes.Add(new DynamicAttribute(typeof(DescriptionAttribute).GetConstructor(new[] { typeof(string) }), "a record"));
            info.Fields.Add(new DynamicFieldInfo("Count", typeof(int)));
            // A private field is not found by GetField's default public lookup, so "secret" reads
            // as null.
            info.Fields.Add(new DynamicFieldInfo("secret", typeof(string)) { Private = true });
            var name = new DynamicPropertyInfo("Name", typeof(string));
            name.Attributes.Add(new DynamicAttribute(typeof(DisplayNameAttribute).GetConstructor(new[] { typeof(string) }), "Full name"));
            info.Properties.Add(name);

            // All tests share the factory named "Tests", and each uses its own class name.
            var type = DynamicTypeFactory.GetDynamicTypeFactory("Tests").CreateDynamicType(info);
            var obj = Activator.CreateInstance(type);
            type.GetProperty("Name").SetValue(obj, "Ada");
            type.GetField("Count").SetValue(obj, 3);

            // A null base class yields a type derived from object.
            Assert.Equal(typeof(object), type.BaseType);
            Assert.Equal("Ada", type.GetProperty("Name").GetValue(obj));
            Assert.Equal(3, type.GetField("Count").GetValue(obj));
            Assert.Null(type.GetField("secret"));
            Assert.Equal("Full name", type.GetProperty("Name").GetCustomAttributes(false).OfType<DisplayNameAttribute>().Single().DisplayName);
            Assert.Equal("a record", type.GetCustomAttributes(false).OfType<DescriptionAttribute>().Single().Description);
        }

        [Fact]
        public void BuildsClassesReferringToEachOtherAndToArraysAndGenericsOfThem()
        {
            // Order and Line refer to each other, and SpecialLine's base is Line's description
            // rather than a Type.
            var order = new DynamicClassInfo("Order", null);
            var line = new DynamicClassInfo("Line", null);
            var special = new DynamicClassInfo("SpecialLine", line);
            // List<> is closed over a dynamic class through a reference, since Line's type does
            // not exist yet.
            order.Properties.Add(new DynamicPropertyInfo("Lines", new GenericOfDynamicClassRef(typeof(List<>), new DynamicTypeRef[] { new DynamicClassRef(line) })));
            order.Properties.Add(new DynamicPropertyInfo("Specials", new ArrayOfDynamicClassRef(special)));
            line.Properties.Add(new DynamicPropertyInfo("Order", order));
            line.Properties.Add(new DynamicPropertyInfo("Amount", typeof(decimal)));

            var factory = DynamicTypeFactory.GetDynamicTypeFactory("Tests");
            // Only Order is created. Line and SpecialLine are built with it and read back from its
            // property types.
            var orderType = factory.CreateDynamicType(order);
            var lineType = orderType.GetProperty("Lines").PropertyType.GetGenericArguments()[0];
            var specialType = orderType.GetProperty("Specials").PropertyType.GetElementType();

            Assert.Equal(typeof(List<>).MakeGenericType(lineType), orderType.GetProperty("Lines").PropertyType);
            Assert.Equal(orderType, lineType.GetProperty("Order").PropertyType);
            Assert.Equal(lineType, specialType.BaseType);
            // Asking again for SpecialLine returns the type already built with Order.
            Assert.Same(specialType, factory.CreateDynamicType(special));

            // Amount is declared on Line and set through a SpecialLine instance, which proves the
            // inheritance.
            var item = Activator.CreateInstance(specialType);
            lineType.GetProperty("Amount").SetValue(item, 2.5m);
            Assert.Equal(2.5m, lineType.GetProperty("Amount").GetValue(item));
        }

        [Fact]
        public void SameDescriptionGivesSameType()
        {
            Func<DynamicClassInfo> describe = () =>
            {
                var info = new DynamicClassInfo("Same", null);
                info.Properties.Add(new DynamicPropertyInfo("A", typeof(int)));
                info.Properties.Add(new DynamicPropertyInfo("B", typeof(string)));
                return info;
            };
            var factory = DynamicTypeFactory.GetDynamicTypeFactory("Tests");

            var first = factory.CreateDynamicType(describe());
            var second = factory.CreateDynamicType(describe());
            var other = describe();
            // Only the Virtual flag differs, and that is enough for a different type.
            other.Properties[1].Virtual = true;

            Assert.Same(first, second);
            // The type's name comes from the description, so it equals ResultingClassName rather
            // than just "Same".
            Assert.Equal(describe().ResultingClassName, first.Name);
            Assert.NotSame(first, factory.CreateDynamicType(other));
        }

        [Fact]
        public void AttributeValuesTellDescriptionsApart()
        {
            Func<string, DynamicClassInfo> describe = title =>
            {
                var info = new DynamicClassInfo("Titled", null);
                var name = new DynamicPropertyInfo("Name", typeof(string));
                name.Attributes.Add(new DynamicAttribute(typeof(DisplayNameAttribute).GetConstructor(new[] { typeof(string) }), title));
                info.Properties.Add(name);
                return info;
            };
            var factory = DynamicTypeFactory.GetDynamicTypeFactory("Tests");

            // The two descriptions differ only in an attribute value. Had they shared a type, both
            // would show "Customer".
            var customer = factory.CreateDynamicType(describe("Customer"));
            var supplier = factory.CreateDynamicType(describe("Supplier"));

            Assert.Equal("Customer", customer.GetProperty("Name").GetCustomAttributes(false).OfType<DisplayNameAttribute>().Single().DisplayName);
            Assert.Equal("Supplier", supplier.GetProperty("Name").GetCustomAttributes(false).OfType<DisplayNameAttribute>().Single().DisplayName);
        }

        [Fact]
        public void KnownBaseClassAndInterfaceAreImplemented()
        {
            // The form TableDataCache uses: base class and interfaces as types.
            var info = new DynamicClassInfo("View", typeof(Entity), new[] { typeof(INamed) });
            // Virtual lets the property implement INamed.Name, because the runtime requires
            // interface implementations to be virtual.
            info.Properties.Add(new DynamicPropertyInfo("Name", typeof(string)) { Virtual = true });

            var type = DynamicTypeFactory.GetDynamicTypeFactory("Tests").CreateDynamicType(info);
            var obj = Activator.CreateInstance(type);
            ((Entity)obj).ID = 7;
            ((INamed)obj).Name = "x";

            Assert.Equal(7, type.GetProperty("ID").GetValue(obj));
            Assert.Equal("x", type.GetProperty("Name").GetValue(obj));
        }

        [Fact]
        public void InterfacesTellDescriptionsApart()
        {
            Func<Type[], DynamicClassInfo> describe = interfaces =>
            {
                var info = new DynamicClassInfo("Named", typeof(Entity), interfaces);
                info.Properties.Add(new DynamicPropertyInfo("Name", typeof(string)) { Virtual = true });
                return info;
            };
            var factory = DynamicTypeFactory.GetDynamicTypeFactory("Tests");

            // The descriptions differ only in their interfaces. If interfaces did not count, the
            // second call would return the first type, which lacks INamed.
            var plain = factory.CreateDynamicType(describe(new Type[0]));
            var named = factory.CreateDynamicType(describe(new[] { typeof(INamed) }));

            Assert.False(typeof(INamed).IsAssignableFrom(plain));
            Assert.True(typeof(INamed).IsAssignableFrom(named));
        }
    }
}
