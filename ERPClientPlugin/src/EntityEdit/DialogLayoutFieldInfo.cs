/*
 * Describes one field for dialog layout purposes, with value equality so that two descriptions of
 * the same field count as one. The constructor copies the name, data type and config from an
 * IEntityPropertyFieldInfo. It also records the tag-mode picker parameter for external reference
 * models that use tag mode. GetHashCode reads only the name and type, while Equals also compares
 * the parameter set and the config entries. Objects that are equal therefore always share a hash
 * code, and differing params or configs only produce hash collisions.
 */
using System.Collections.Generic;
using MelnoTec.ERP.Connection;
using MelnoTec.Common;
using System.Collections;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    internal class DialogLayoutFieldInfo
    {
        private readonly string fieldName;
        private readonly ERPDataType dataType;
        private readonly IDictionary<string, object> config;
        /// <summary>
        /// Starts empty and is handed out unchanged through Params, so anything a caller adds here
        /// changes the result of Equals but not of GetHashCode.
        /// </summary>
        private readonly HashSet<string> parameters = new HashSet<string>();

        public DialogLayoutFieldInfo(IEntityPropertyFieldInfo info)
        {
            fieldName = info.FieldName;
            dataType = info.DataType;
            config = info.FieldConfig;

            // Only an external reference model in tag mode gets the parameter, so a tag-mode field
            // and an otherwise identical plain field compare unequal.
            if (info is EntityExtReferencePropertyModel extRefModel && extRefModel.UseTagMode)
            {
                parameters.Add(E5.PARAM_NAME_PICKER_TAGMODE);
            }
        }

        public string FieldName
        {
            get { return fieldName; }
        }

        public ERPDataType DataType
        {
            get { return dataType; }
        }

        public IDictionary<string, object> Config
        {
            get { return config; }
        }

        public HashSet<string> Params
        {
            get { return parameters; }
        }

        /// <summary>
        /// A field named Name with data type String hashes the string "Name:String"; params and
        /// config are left out, which is consistent with Equals because it requires both name and
        /// type to match.
        /// </summary>
        public override int GetHashCode()
        {
            return $"{FieldName}:{DataType}".GetHashCode();
        }

        /// <summary>
        /// Checks run from cheapest to costliest: type, name, data type, parameter set, config size
        /// and then each config entry.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DialogLayoutFieldInfo;
            if (other == null)
            {
                return false;
            }

            // Compare field base info
            if (FieldName != other.FieldName)
            {
                return false;
            }

            if (DataType != other.DataType)
            {
                return false;
            }

            // Compare params
            if (!Params.SetEquals(other.Params))
            {
                return false;
            }

            // Compare configs
            if (Config.Count != other.Config.Count)
            {
                return false;
            }

            // Once the counts match, finding every key of this config in the other one means both
            // configs hold the same key set.
            foreach (var entry in Config)
            {
                if (!other.Config.TryGetValue(entry.Key, out var otherVal))
                {
                    return false;
                }

                // A null on only one side means unequal; when both values are null, neither branch
                // below returns false and the loop moves on.
                if ((entry.Value == null) != (otherVal == null))
                {
                    return false;
                }

                // If native config value is a collection, compare elementwise
                if (entry.Value is IStructuralEquatable val &&
                    otherVal is IStructuralEquatable otherEq)
                {
                    // Arrays and other structural collections compare element by element, so two
                    // separate string arrays {"a","b"} count as equal here.
                    if (!val.Equals(otherEq, StructuralComparisons.StructuralEqualityComparer))
                    {
                        return false;
                    }
                }
                // ... else use regular comparison
                else if (entry.Value?.Equals(otherVal) == false)
                {
                    return false;
                }
            }

            // Every check passed: same name, type, parameters and config keys with equal values.
            return true;
        }
    }
}
