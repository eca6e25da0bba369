/*
 * Builds an OData v4 EDM model from a CLR type by reflection: the type becomes an entity type with
 * one entity set in a container, and its properties become structural properties. GetV4ODataModel
 * creates a ModelBuildContext, whose AddProperties and GetComplexTypeReference call each other
 * recursively while sharing the model and a cache of complex types built so far. Only properties
 * carrying a JSON name attribute, as found by GetPropertyMapping, are modelled. CLR types map to
 * primitive kinds through a fixed table, lists and arrays become collections, and any other type
 * becomes a complex type. Keys are resolved by name once all properties exist.
 */
using Microsoft.OData.Edm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace MelnoTec.DMS
{
    internal static class ODataModelBuilder
    {
        /// <summary>
        /// Lookups use the exact property type, so both plain and Nullable&lt;T&gt; forms are
        /// listed. Types with no direct v4 kind are widened: ushort to Int32, uint and ulong to
        /// Int64, char, char[] and XElement to String, and DateTime to DateTimeOffset. Any type not
        /// in this table is modelled as a complex type.
        /// </summary>
        private static readonly Dictionary<Type, EdmPrimitiveTypeKind> _builtInV4TypesMapping =
        new[] {
                new { Type = typeof(string), Kind = EdmPrimitiveTypeKind.String },
                new { Type = typeof(bool), Kind = EdmPrimitiveTypeKind.Boolean },
                new { Type = typeof(bool?), Kind = EdmPrimitiveTypeKind.Boolean },
                new { Type = typeof(byte), Kind = EdmPrimitiveTypeKind.Byte },
                new { Type = typeof(byte?), Kind = EdmPrimitiveTypeKind.Byte },
                new { Type = typeof(decimal), Kind = EdmPrimitiveTypeKind.Decimal },
                new { Type = typeof(decimal?), Kind = EdmPrimitiveTypeKind.Decimal },
                new { Type = typeof(double), Kind = EdmPrimitiveTypeKind.Double },
                new { Type = typeof(double?), Kind = EdmPrimitiveTypeKind.Double },
                new { Type = typeof(Guid), Kind = EdmPrimitiveTypeKind.Guid },
                new { Type = typeof(Guid?), Kind = EdmPrimitiveTypeKind.Guid },
                new { Type = typeof(short), Kind = EdmPrimitiveTypeKind.Int16 },
                new { Type = typeof(short?), Kind = EdmPrimitiveTypeKind.Int16 },
                new { Type = typeof(int), Kind = EdmPrimitiveTypeKind.Int32 },
                new { Type = typeof(int?), Kind = EdmPrimitiveTypeKind.Int32 },
                new { Type = typeof(long), Kind = EdmPrimitiveTypeKind.Int64 },
                new { Type = typeof(long?), Kind = EdmPrimitiveTypeKind.Int64 },
                new { Type = typeof(sbyte), Kind = EdmPrimitiveTypeKind.SByte },
                new { Type = typeof(sbyte?), Kind = EdmPrimitiveTypeKind.SByte },
                new { Type = typeof(float), Kind = EdmPrimitiveTypeKind.Single },
                new { Type = typeof(float?), Kind = EdmPrimitiveTypeKind.Single },
                new { Type = typeof(byte[]), Kind = EdmPrimitiveTypeKind.Binary },
                new { Type = typeof(Stream), Kind = EdmPrimitiveTypeKind.Stream },
                new { Type = typeof(DateTimeOffset), Kind = EdmPrimitiveTypeKind.DateTimeOffset },
                new { Type = typeof(DateTimeOffset?), Kind = EdmPrimitiveTypeKind.DateTimeOffset },
                new { Type = typeof(XElement), Kind = EdmPrimitiveTypeKind.String },
                new { Type = typeof(ushort), Kind = EdmPrimitiveTypeKind.Int32 },
                new { Type = typeof(ushort?), Kind = EdmPrimitiveTypeKind.Int32 },
                new { Type = typeof(uint), Kind = EdmPrimitiveTypeKind.Int64 },
                new { Type = typeof(uint?), Kind = EdmPrimitiveTypeKind.Int64 },
                new { Type = typeof(ulong), Kind = EdmPrimitiveTypeKind.Int64 },
                new { Type = typeof(ulong?), Kind = EdmPrimitiveTypeKind.Int64 },
                new { Type = typeof(char[]), Kind = EdmPrimitiveTypeKind.String },
                new { Type = typeof(char), Kind = EdmPrimitiveTypeKind.String },
                new { Type = typeof(char?), Kind = EdmPrimitiveTypeKind.String },
                new { Type = typeof(DateTime), Kind = EdmPrimitiveTypeKind.DateTimeOffset },
                new { Type = typeof(DateTime?), Kind = EdmPrimitiveTypeKind.DateTimeOffset }
              }.ToDictionary(kvp => kvp.Type, kvp => kvp.Kind);

        /// <summary>
        /// Returns the serialized name from a Newtonsoft JsonProperty or a System.Text.Json
        /// JsonPropertyName attribute, or null when neither is present. Attributes are matched by
        /// full type name and read by reflection, so neither library has to be referenced.
        /// Newtonsoft is checked first and wins when both are on a property, and inherited
        /// attributes are not considered.
        /// </summary>
        internal static string GetPropertyMapping(PropertyInfo prop)
        {
            // if there is JsonPropertyAttribute atrribute for this property: Newtonsoft.Json.JsonPropertyAttribute
            Attribute jsonAttr = prop.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().FullName == "Newtonsoft.Json.JsonPropertyAttribute") as Attribute;

            //check if JsonPropertyAttribute exists for this property
            if (jsonAttr != null)
            {
                // if JsonPropertyAttribute exists, return the mapped name
                return (jsonAttr.GetType().GetProperty("PropertyName").GetValue(jsonAttr))?.ToString();
            }

            //Newtonsoft.Json.JsonPropertyAttribute not available-> proceed for System.Text.Json 'JsonPropertyNameAttribute'
            jsonAttr = prop.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().FullName == "System.Text.Json.Serialization.JsonPropertyNameAttribute") as Attribute;

            //check if JsonPropertyNameAttribute exists for this property
            if (jsonAttr != null)
            {
                // if JsonPropertyNameAttribute exists, return the mapped name
                return (jsonAttr.GetType().GetProperty("Name").GetValue(jsonAttr))?.ToString();
            }

            // if no mapping found return null
            return null;
        }


        /// <summary>
        /// Order matters: the entity type and its properties must exist before AddKeys runs,
        /// because key names are looked up on the finished type. keyNames are CLR property names,
        /// since properties are added under property.Name and not under their JSON mapping.
        /// </summary>
        internal static IEdmModel GetV4ODataModel(Type type, string setName, params string[] keyNames)
            {
            ODataModelBuilder.ModelBuildContext context = new ModelBuildContext();
            context.model = new EdmModel();
            EdmEntityContainer container = new EdmEntityContainer("ns", "container");
            context.model.AddElement(container);
            context.setType = new EdmEntityType(type.Namespace, type.Name);
            context.model.AddElement(context.setType);
            context.typeDict = new Dictionary<Type, IEdmTypeReference>();
            context.AddProperties(context.setType, type);
            context.setType.AddKeys(keyNames.Select(new Func<string, IEdmStructuralProperty>(context.FindKeyProperty)));
            container.AddEntitySet(setName, context.setType);
            return context.model;
        }

        /// <summary>
        /// Holds the state of one model build: the model being filled, the root entity type used
        /// for key lookup, and typeDict, which caches one reference per CLR complex type so that
        /// each type is added to the model once.
        /// </summary>
        private sealed class ModelBuildContext
        {
            public Dictionary<Type, IEdmTypeReference> typeDict;
            public EdmModel model;
            public EdmEntityType setType;
            /// <summary>
            /// Adds each public property of clrType that has a JSON name mapping to sType, under
            /// its CLR name. A Newtonsoft attribute without a name also yields null, so that
            /// property is skipped. For example, int Count becomes non-nullable Int32, while int?
            /// Count and string Name become nullable, and List&lt;Address&gt; becomes a collection
            /// of the complex type Address.
            /// </summary>
            internal void AddProperties(EdmStructuredType sType, Type clrType)
            {
                foreach (PropertyInfo property in clrType.GetProperties())
                {
                    if (!(GetPropertyMapping(property) is null))
                    {
                        Type type = property.PropertyType;
                        // An array type without its own mapping entry is treated as a List of its
                        // element type, so it is modelled as a collection; byte[] and char[] keep
                        // their Binary and String entries.
                        if (type.IsArray && !_builtInV4TypesMapping.ContainsKey(type))
                        {
                            type = typeof(List<>).MakeGenericType(type.GetElementType());
                        }

                        // Only List<T> itself is unwrapped; other generic collections fall through
                        // to the complex-type branch.
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            type = type.GetGenericArguments()[0];
                            IEdmTypeReference resourceTypeReference;
                            if (_builtInV4TypesMapping.ContainsKey(type))
                            {
                                // Nullability is true only for string and Nullable<T> elements, so
                                // List<int> holds non-nullable Int32 and List<string> holds
                                // nullable String.
                                resourceTypeReference = EdmCoreModel.Instance.GetPrimitive(_builtInV4TypesMapping[type], (type == typeof(string)) || (Nullable.GetUnderlyingType(type) != null));
                            }
                            else
                            {
                                resourceTypeReference = GetComplexTypeReference(type);
                            }

                            sType.AddStructuralProperty(property.Name, new EdmCollectionTypeReference(new EdmCollectionType(resourceTypeReference)));
                        }
                        else if (_builtInV4TypesMapping.ContainsKey(type))
                        {
                            sType.AddStructuralProperty(property.Name, _builtInV4TypesMapping[type], (type == typeof(string)) || (Nullable.GetUnderlyingType(type) != null));
                        }
                        else
                        {
                            sType.AddStructuralProperty(property.Name, GetComplexTypeReference(type));
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the cached reference when the type was seen before. Otherwise the new
            /// complex type is stored in typeDict before its properties are added. A
            /// self-referencing type, such as a Node with a List&lt;Node&gt; Children, therefore
            /// hits the cache on the recursive call instead of recursing without end. Complex type
            /// references are always nullable.
            /// </summary>
            internal IEdmTypeReference GetComplexTypeReference(Type cType)
            {
                if (typeDict.ContainsKey(cType))
                {
                    return typeDict[cType];
                }

                EdmComplexType complexType = new EdmComplexType(cType.Namespace, cType.Name);
                model.AddElement(complexType);
                typeDict[cType] = new EdmComplexTypeReference(complexType, true);
                AddProperties(complexType, cType);
                return typeDict[cType];
            }

            /// <summary>
            /// Looks up a key by name on the root entity type and yields null when no property has
            /// that name or the property is not structural.
            /// </summary>
            internal IEdmStructuralProperty FindKeyProperty(string k)
            {
                return setType.FindProperty(k) as IEdmStructuralProperty;
            }
        }
    }
}
