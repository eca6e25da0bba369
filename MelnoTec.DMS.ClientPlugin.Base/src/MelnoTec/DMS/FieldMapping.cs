using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

namespace MelnoTec.DMS
{
    /// <summary>
    /// Maps one target field of an Office or Outlook action to one of the offered mail or document
    /// fields, or to fixed text (the pseudo-field "$text"), as stored in the action's field data.
    /// </summary>
    public class FieldMapping : BindableClass
    {
        public const string TextField = "$text";

        // A stored value names a field as ${Field}, %Field% or @Field@; anything else is fixed text.
        private static readonly Regex s_placeholder = new Regex(@"^(?:\$\{(?<f>.+)\}|%(?<f>.+)%|@(?<f>.+)@)$");

        public FieldMapping(IExtActionFieldInfo fieldInfo, IDictionary<string, string> fieldData, IEnumerable<OfficeField> fields)
        {
            FieldInfo = fieldInfo;
            if (fieldData != null && fieldData.TryGetValue(fieldInfo.FieldName, out var value) && !string.IsNullOrEmpty(value))
            {
                var m = s_placeholder.Match(value);
                if (m.Success && fields != null && fields.Any(f => f.FieldName == m.Groups["f"].Value))
                    Field = m.Groups["f"].Value;
                else
                {
                    Field = TextField;
                    Text = value;
                }
            }
        }

        public IExtActionFieldInfo FieldInfo { get; }

        /// <summary>The chosen field's name, <see cref="TextField"/> for fixed text, empty for none.</summary>
        public string Field
        {
            get { return GetProperty(() => Field); }
            set { if (SetProperty(() => Field, value)) RaisePropertyChanged(() => IsText); }
        }

        public string Text
        {
            get { return GetProperty(() => Text); }
            set { SetProperty(() => Text, value); }
        }

        public bool IsText => Field == TextField;
    }
}
