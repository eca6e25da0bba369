/*
 * Describes one field of an external action by field name, display name and data type.
 */
using System;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class ExtActionFieldInfo : IExtActionFieldInfo
    {
        public string FieldName { get; set; }
        public string DisplayName { get; set; }
        public ExtActionDataType Type { get; set; }
    }
}
