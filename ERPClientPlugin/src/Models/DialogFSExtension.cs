using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// File access extension for directory control columns for currently edited/created entities
    /// </summary>
    internal class DialogFSExtension : EntityFSExtensionBase
    {
        private EntityPropertyModelBase propertyModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propModel">the EntityDirectoryPropertyModelBase</param>
        public DialogFSExtension(EntityPropertyModelBase propModel) : base(propModel.Parent.Addon, propModel.Parent.RefPath, propModel.FieldName)
        {
            this.propertyModel = propModel;
        }

        /// <summary>
        /// Returns null when the parent holds zero or several values, which disables the file
        /// extensions and hides the preview. With exactly one value it applies pending changes and
        /// takes the first resulting entity.
        /// </summary>
        protected override ERPEntity GetEntity()
        {
            // if the model does not represent a single entity we have to return null, then no extensions can be used and preview will be hidden
            return propertyModel.Parent.Values.Length == 1 ? propertyModel.Parent.ApplyChanges().FirstOrDefault() : null;
        }
    }
}
