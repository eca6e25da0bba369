/*
 * Holds the settings of an external-reference column: whether it is edited in its own record
 * transaction and whether referencing records are deleted along with it. The class attributes
 * describe the boolean entries of the config dialog, and the ConfigValue attributes tie each
 * property to its stored key.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    [SimpleConfigDialog(SettingsType.Boolean, "In eigener Datensatztransaktion bearbeiten", 699, PropertyNames = new[] { nameof(DirectEdit) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Verweisende Datensätze mit löschen", 700, PropertyNames = new[] { nameof(DeleteChilds) }, AvailableProperty = nameof(IsRegularColumn))]
    class ExtRefColConfigModel : ConfigModelBase
    {
        static readonly string[] _attributeTranslationMarking = new[] { tr._("Datensatztransaktion"), tr._("Fremdschlüssel") };

        public ExtRefColConfigModel()
        {
            this.DirectEdit = false;

        }

        // The delete option applies only when the column has no ReferencedInterfaceId; both the
        // dialog entry and the config value use this property to decide whether it is available.
        public bool IsRegularColumn => this.Column.ReferencedInterfaceId == null;

        [ConfigValue("delte_childs", ERPConfigType.Boolean, AvailableProperty = nameof(IsRegularColumn))]
        public bool DeleteChilds { get => this.GetValue<bool>(); set => this.SetValue(value); }

        [ConfigValue("__direct_edit", ERPConfigType.Boolean, false)]
        public bool DirectEdit { get => this.GetValue<bool>(); set => this.SetValue(value); }





    }
}
