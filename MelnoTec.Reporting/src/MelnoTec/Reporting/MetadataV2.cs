/*
 * Converts a live report data source into a serializable, name-based description of its element
 * types, and rebuilds such a description into a dynamically emitted type filled with sample
 * values. GetMetadata reflects the element type of an IList<T> into MetadataType entries through
 * the recursive GetType. CreateDataSource goes the other way: CreateClassInfo turns the entries
 * into DynamicClassInfo definitions, a DynamicTypeFactory emits the main class, and CreateData
 * fills one instance that is returned inside a ReportDataSource list. Each recursive walk
 * registers a type in its dictionary before visiting its properties, so cyclic type graphs end
 * instead of recursing forever.
 */
using MelnoTec.Common.Dynamic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelnoTec.Reporting
{
    public class MetadataV2
    {
        /// <summary>
        /// Taken from the source's display-name provider when reflected, and used as the list name
        /// when rebuilt.
        /// </summary>
        public string SourceName;
        /// <summary>
        /// Must equal the Name of one entry in Types; otherwise CreateDataSource returns null.
        /// </summary>
        public string MainType;
        /// <summary>
        /// Flat set of type descriptions; properties refer to other entries by Name through
        /// TypeName, not by reference.
        /// </summary>
        public MetadataType[] Types;

        public MetadataV2()
        {
        }

        /// <summary>
        /// Builds a one-row ReportDataSource whose element type is emitted from this metadata. A
        /// null factory falls back to the shared factory named ReportSource.
        /// </summary>
        public object CreateDataSource(DynamicTypeFactory factory)
        {
            var mainType = Types.FirstOrDefault(t => t.Name == MainType);
            if (mainType == null)
                return null;

            // Shared across the recursion so each metadata type becomes exactly one
            // DynamicClassInfo, even when several properties refer to it.
            var types = new Dictionary<string, DynamicClassInfo>();
            var mainClassInfo = CreateClassInfo(types, mainType);

            if (factory == null)
                factory = DynamicTypeFactory.GetDynamicTypeFactory("ReportSource");

            var mainClass = factory.CreateDynamicType(mainClassInfo);

            // A fresh dictionary per call, so sample instances are shared only within this one
            // graph.
            var data = CreateData(new Dictionary<Type, object>(), mainClass);

            // The fixed fallback list name applies only when SourceName is null.
            IList list = Activator.CreateInstance(typeof(ReportDataSource<>).MakeGenericType(mainClass), SourceName ?? "Le Data") as IList;
            list.Add(data);
            return list;
        }

        /// <summary>
        /// Returns the cached definition for a type name, or creates and registers one, then adds a
        /// dynamic property for each metadata property whose type resolves. A property naming an
        /// unknown metadata type, or a built-in name that Type.GetType cannot find, is left out
        /// without error.
        /// </summary>
        DynamicClassInfo CreateClassInfo(Dictionary<string, DynamicClassInfo> types, MetadataType type)
        {
            if (types.ContainsKey(type.Name))
            {
                return types[type.Name];
            }

            var info = new DynamicClassInfo(type.Name, null);
            // Registered before the property loop so a property pointing back to this type, such
            // as Node.Children of Node, gets the same still-filling definition instead of
            // recursing again.
            types[type.Name] = info;
            foreach (var property in type.Properties)
            {
                if (property.Type == PropertyType.List)
                {
                    var subType = Types.FirstOrDefault(c => c.Name == property.TypeName);
                    if (subType != null)
                    {
                        var dynamicType = CreateClassInfo(types, subType);
                        var dynamicProperty = new DynamicPropertyInfo(property.Name, new GenericOfDynamicClassRef(typeof(List<>), new DynamicTypeRef[] { new DynamicClassRef(dynamicType) }));

                        if (!string.IsNullOrEmpty(property.DisplayName))
                        {
                            // Display names and image types travel as attributes, which is where
                            // ReportDataSource.GetFieldDisplayName and GetFieldIcon look for them.
                            dynamicProperty.Attributes.Add(new DynamicAttribute(typeof(DisplayNameAttribute).GetConstructor(new[] { typeof(string) }), property.DisplayName));
                        }

                        if (property.ImageType != FieldImageType.Default)
                        {
                            // Default means no icon, so no attribute is added for it.
                            dynamicProperty.Attributes.Add(new DynamicAttribute(typeof(FieldImageAttribute).GetConstructor(new[] { typeof(FieldImageType) }), property.ImageType));
                        }

                        info.Properties.Add(dynamicProperty);
                    }
                }
                else if (property.Type == PropertyType.SubType)
                {
                    var subType = Types.FirstOrDefault(c => c.Name == property.TypeName);
                    if (subType != null)
                    {
                        var dynamicType = CreateClassInfo(types, subType);
                        var dynamicProperty = new DynamicPropertyInfo(property.Name, new DynamicClassRef(dynamicType));

                        if (!string.IsNullOrEmpty(property.DisplayName))
                        {
                            dynamicProperty.Attributes.Add(new DynamicAttribute(typeof(DisplayNameAttribute).GetConstructor(new[] { typeof(string) }), property.DisplayName));
                        }

                        if (property.ImageType != FieldImageType.Default)
                        {
                            dynamicProperty.Attributes.Add(new DynamicAttribute(typeof(FieldImageAttribute).GetConstructor(new[] { typeof(FieldImageType) }), property.ImageType));
                        }

                        info.Properties.Add(dynamicProperty);
                    }
                }
                else
                {
                    // A name that is not assembly-qualified resolves only types from the calling
                    // assembly or the core library; passing false makes a miss return null, which
                    // drops the property.
                    var propertyType = Type.GetType(property.TypeName, false);
                    if (propertyType != null)
                    {
                        // The stored name is the underlying type, so System.Int32 with
                        // NullableBuildIn becomes int? here.
                        if (property.Type == PropertyType.NullableBuildIn)
                            propertyType = typeof(Nullable<>).MakeGenericType(propertyType);

                        var dynamicProperty = new DynamicPropertyInfo(property.Name, propertyType);

                        if (!string.IsNullOrEmpty(property.DisplayName))
                        {
                            dynamicProperty.Attributes.Add(new DynamicAttribute(typeof(DisplayNameAttribute).GetConstructor(new[] { typeof(string) }), property.DisplayName));
                        }

                        if (property.ImageType != FieldImageType.Default)
                        {
                            dynamicProperty.Attributes.Add(new DynamicAttribute(typeof(FieldImageAttribute).GetConstructor(new[] { typeof(FieldImageType) }), property.ImageType));
                        }

                        info.Properties.Add(dynamicProperty);
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Fills an instance with placeholder values so every field has something to show.
        /// Instances are cached per Type and registered before filling, so a cycle or a type used
        /// twice shares one object. Example: a class with a string Title marked
        /// DisplayName("Heading"), an int Count and a List&lt;Line&gt; gets Title "Heading", Count
        /// 1 and a list holding a single Line.
        /// </summary>
        static object CreateData(Dictionary<Type, object> data, Type type)
        {
            if (data.ContainsKey(type))
            {
                return data[type];
            }

            var result = Activator.CreateInstance(type);
            data[type] = result;
            foreach (var prop in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (prop.PropertyType == typeof(string))
                {
                    var s = prop.GetCustomAttributes(false).OfType<DisplayNameAttribute>()?.FirstOrDefault()?.DisplayName;
                    // Without a DisplayName attribute the property's own name is used as the text.
                    prop.SetValue(result, s ?? prop.Name);
                }
                else if (prop.PropertyType == typeof(Int32) || prop.PropertyType == typeof(Int32?))
                {
                    // Checked before the general Nullable branch so int? also gets 1 rather than
                    // 0.
                    prop.SetValue(result, 1);
                }
                else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // Other nullables get the underlying type's default, e.g. 0 for double? or
                    // DateTime.MinValue for DateTime?.
                    prop.SetValue(result, Activator.CreateInstance(prop.PropertyType.GetGenericArguments()[0]));
                }
                else if (!prop.PropertyType.IsValueType)
                {
                    // Only reference types reach here; non-nullable value types other than Int32,
                    // such as bool or decimal, keep their default. Arrays get an empty array of
                    // their element type.
                    if (prop.PropertyType.IsArray)
                    {
                        var a = Array.CreateInstance(prop.PropertyType.GetElementType(), 0);
                        prop.SetValue(result, a);
                    }
                    else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var list = Activator.CreateInstance(prop.PropertyType) as IList;
                        // The element is the cached instance, so a type reached both directly and
                        // through a list appears as one object.
                        var o = CreateData(data, prop.PropertyType.GetGenericArguments()[0]);
                        if (o != null) list.Add(o);
                        prop.SetValue(result, list);
                    }
                    else
                    {
                        var o = CreateData(data, prop.PropertyType);
                        if (o != null) prop.SetValue(result, o);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Describes the element type of an IList&lt;T&gt; data source; returns null for null input
        /// or for an object implementing no IList&lt;&gt;. The source name comes from
        /// IDisplayNameProvider when the object implements it.
        /// </summary>
        public static MetadataV2 GetMetadata(object ds)
        {
            if (ds == null)
                return null;

            var type = ds.GetType().GetInterfaces().FirstOrDefault(c => c.IsGenericType && c.GetGenericTypeDefinition() == typeof(IList<>));
            if (type == null)
                return null;

            var nameDict = new Dictionary<Type, string>();
            var types = new Dictionary<string, MetadataType>();

            var source = ds as DevExpress.Data.IDisplayNameProvider;

            var t = type.GetGenericArguments()[0];
            nameDict[t] = t.Name;
            var model = new MetadataV2
            {
                SourceName = source?.GetDataSourceDisplayName() ?? "Record Reader",
                MainType = GetType(nameDict, types, t).Name,
                Types = types.Values.ToArray(),
            };

            return model;
        }

        /// <summary>
        /// Returns the MetadataType for a CLR type, creating it on first sight. Each type gets a
        /// unique name: its short name, or, when another type already holds that name, its full
        /// name with dots replaced by underscores, e.g. Shop.Item becomes Shop_Item after
        /// Catalog.Item took Item.
        /// </summary>
        static MetadataType GetType(Dictionary<Type, string> nameDict, Dictionary<string, MetadataType> types, Type type)
        {
            string name;
            if (nameDict.ContainsKey(type))
            {
                name = nameDict[type];
            }
            else
            {
                name = type.Name;

                if (nameDict.ContainsValue(name))
                {
                    name = type.FullName.Replace('.', '_');
                }

                nameDict[type] = name;
            }
            if (types.ContainsKey(name))
                return types[name];

            var result = new MetadataType();
            result.Name = name;
            // Registered before the property walk so recursive references return this instance;
            // Properties is assigned only at the end, so a recursive caller sees it still null.
            types[name] = result;

            List<MetadataProperty> properties = new();

            var propertyInfos = type.GetProperties();
            foreach (var propertyInfo in propertyInfos)
            {
                var prop = new MetadataProperty();

                prop.DisplayName = propertyInfo.GetCustomAttributes(typeof(DisplayNameAttribute), false).OfType<DisplayNameAttribute>()?.FirstOrDefault()?.DisplayName;
                prop.ImageType = propertyInfo.GetCustomAttributes(typeof(FieldImageAttribute), false).OfType<FieldImageAttribute>().FirstOrDefault()?.Type ?? FieldImageType.Default;
                prop.Name = propertyInfo.Name;
                // Collection test: a generic type implementing IList<> of its first type argument,
                // such as List<T> or ObservableCollection<T>.
                if (propertyInfo.PropertyType.IsGenericType &&
                    propertyInfo.PropertyType.GetInterfaces().Any(c => c.IsGenericType && c.GetGenericTypeDefinition() == typeof(IList<>) && c.GetGenericArguments()[0] == propertyInfo.PropertyType.GetGenericArguments()[0]))
                {
                    var _t = propertyInfo.PropertyType.GetGenericArguments()[0];
                    prop.Type = PropertyType.List;
                    prop.TypeName = GetType(nameDict, types, _t).Name;
                }
                else if (propertyInfo.PropertyType == typeof(string) || (propertyInfo.PropertyType.IsValueType && !propertyInfo.PropertyType.IsGenericType))
                {
                    // Strings and non-generic value types, enums included, are stored by full
                    // name.
                    prop.TypeName = propertyInfo.PropertyType.FullName;
                    prop.Type = PropertyType.BuildIn;
                }
                else if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // Nullable<T> is stored as T with its own kind, and CreateClassInfo wraps it
                    // in Nullable<> again.
                    prop.TypeName = propertyInfo.PropertyType.GetGenericArguments()[0].FullName;
                    prop.Type = PropertyType.NullableBuildIn;
                }
                else
                {
                    // Any other type, non-list generic classes included, is described as a nested
                    // type.
                    prop.Type = PropertyType.SubType;
                    prop.TypeName = GetType(nameDict, types, propertyInfo.PropertyType).Name;
                }
                properties.Add(prop);
            }
            result.Properties = properties.ToArray();
            return result;
        }
    }
}
