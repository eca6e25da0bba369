/*
 * Lets JSON serialization tell a value that was never assigned apart from one explicitly assigned,
 * including an explicit null. ConditionalValue records whether RawValue was ever written. The
 * contract resolver makes every member typed as ConditionalValue serialize only when it is set,
 * and routes it through ConditionalValueConverter. That converter writes the inner value as null,
 * through an optional per-type converter, or by default serialization, and reads it back into a
 * fresh holder. ConditionalWrapper fills null ConditionalValue properties with new holders on
 * construction and before deserialization. AssignFrom and AssignTo copy values between holders and
 * WPF dependency properties.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class ConditionalSerializeContractResolver : DefaultContractResolver
	{
		public static readonly ConditionalSerializeContractResolver Instance = new ConditionalSerializeContractResolver();

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			// Members whose declared type is ConditionalValue or a subclass get a per-instance
			// serialization check and the dedicated converter; all other members keep the default
			// contract.
			if (typeof(ConditionalValue).IsAssignableFrom(property.PropertyType))
			{
				property.ShouldSerialize = instance =>
				{
					ConditionalValue value = null;
					// The member is read directly by reflection; member kinds other than field or
					// property leave value null, so they are never serialized.
					switch (member.MemberType)
					{
						case MemberTypes.Field:
							value = ((FieldInfo)member).GetValue(instance) as ConditionalValue;
							break;
						case MemberTypes.Property:
							value = ((PropertyInfo)member).GetValue(instance) as ConditionalValue;
							break;
					}
					// A null holder or one never assigned drops the property from the output, so
					// an unset value differs from an explicit null.
					return (value != null) && value.IsSet;
				};

				property.Converter = ConditionalValueConverter.Instance;
			}
			return property;
		}
	}

	[JsonConverter(typeof(ConditionalValueConverter))]
	public abstract class ConditionalValue
	{
		private object _value;
		/// <summary>
		/// Becomes true on the first RawValue assignment, even when null is assigned, and nothing
		/// here resets it.
		/// </summary>
		private bool _isSet = false;

		public abstract Type ValueType { get; }

		protected ConditionalValue() { }

		public bool IsSet { get { return this._isSet; } }

		public object RawValue
		{
			get => _value;
			set
			{
				// Null passes for any ValueType; a boxed long assigned where ValueType is int
				// throws, because IsInstanceOfType does no numeric conversion.
				if (value != null && !ValueType.IsInstanceOfType(value))
				{
					throw new InvalidCastException("Value is not an instance of " + ValueType.Name + ". Received: " + value.GetType().Name + " instead");
				}

				_value = value;
				_isSet = true;
			}
		}

		public virtual JsonConverter CustomConverter
		{
			get => null;
		}

		public void AssignFrom(DependencyObject obj, DependencyProperty prop)
		{
			// ReadLocalValue yields UnsetValue when no local value exists, so inherited, styled or
			// default values leave the holder untouched.
			object localValue = obj.ReadLocalValue(prop);
			if (localValue != DependencyProperty.UnsetValue)
			{
				RawValue = localValue;
			}
		}

		public void AssignTo(DependencyObject obj, DependencyProperty prop)
		{
			// An unset holder leaves the dependency property unchanged.
			if (IsSet)
			{
				obj.SetValue(prop, RawValue);
			}
		}
	}

	public class ConditionalValueConverter : JsonConverter
	{
		public static readonly ConditionalValueConverter Instance = new ConditionalValueConverter();

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var val = value as ConditionalValue;
			if (val == null)
			{
				return;
			}

			if (!val.IsSet)
			{
				return;
			}

			var customConverer = val.CustomConverter;

			if (val.RawValue == null)
			{
				JValue.CreateNull().WriteTo(writer);
			}
			else if (customConverer != null)
			{
				customConverer.WriteJson(writer, val.RawValue, serializer);
			}
			else
			{
				// Going through the same serializer applies its settings and converters to the
				// inner value.
				var orj = JToken.FromObject(val.RawValue, serializer);
				orj.WriteTo(writer);
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// objectType must be a concrete subclass with a parameterless constructor;
			// existingValue is ignored, so a new holder replaces any existing one.
			var baseValue = (ConditionalValue)Activator.CreateInstance(objectType);

			// A JSON null yields a fresh holder whose IsSet stays false.
			if (reader.TokenType == JsonToken.Null)
				return baseValue;

			var customConverer = baseValue.CustomConverter;
			if (customConverer != null)
			{
				// The custom converter receives the holder's current RawValue, which is still null
				// on a fresh holder.
				baseValue.RawValue = customConverer.ReadJson(reader, baseValue.ValueType, baseValue.RawValue, serializer);
			}
			else
			{
				var orj = JToken.Load(reader);
				// ToObject here uses default serializer settings; the RawValue setter then checks
				// the result against ValueType.
				baseValue.RawValue = orj.ToObject(baseValue.ValueType);
			}

			return baseValue;
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(ConditionalValue).IsAssignableFrom(objectType);
		}
	}

	public class ConditionalValue<T> : ConditionalValue
	{
		public T Value
		{
			get
			{
				if (!this.IsSet) return default(T);
				return (T)this.RawValue;
			}
			set
			{
				this.RawValue = value;
			}
		}

		public override Type ValueType { get => typeof(T); }

		public void AssignFrom(DependencyObject obj, DependencyProperty prop, Func<object, T> convert, T def = default)
		{
			object localValue = obj.ReadLocalValue(prop);
			if (localValue != DependencyProperty.UnsetValue)
			{
				// A null local value stores def without calling convert; otherwise convert maps
				// the raw dependency value to T.
				RawValue = localValue == null ? def : convert(localValue);
			}
		}

		public void AssignTo(DependencyObject obj, DependencyProperty prop, Func<T, object> convert)
		{
			if (IsSet)
			{
				// A value set to null is written as null directly, so convert never receives null.
				if (RawValue == null)
				{
					obj.SetValue(prop, null);
					return;
				}
				obj.SetValue(prop, convert(Value));
			}
		}
	}

	public class ConditionalValue<T, U> : ConditionalValue<T> where U : JsonConverter
	{
		public override JsonConverter CustomConverter
		{
			// Each access builds a new U, so U needs a public parameterless constructor.
			get => Activator.CreateInstance<U>();
		}
	}

	public class ConditionalWrapper
	{
		/// <summary>
		/// Plugs in the resolver that omits unset members and routes ConditionalValue members
		/// through the converter.
		/// </summary>
		public static readonly JsonSerializerSettings SerialisationSettings = new JsonSerializerSettings
		{
			ContractResolver = ConditionalSerializeContractResolver.Instance
		};

		public ConditionalWrapper()
		{
			InitialiseConditionalValues();
		}

		[OnDeserializing]
		internal void OnDeserializingMethod(StreamingContext context)
		{
			InitialiseConditionalValues();
		}

		private void InitialiseConditionalValues()
		{
			// Only public instance properties of a ConditionalValue type whose current value is
			// null receive a new instance of their declared type; non-null values are kept.
			foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (typeof(ConditionalValue).IsAssignableFrom(p.PropertyType) && p.GetValue(this) == null)
				{
					p.SetValue(this, Activator.CreateInstance(p.PropertyType));
				}
			}
		}
	}
}
