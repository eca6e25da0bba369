/*
 * Fills a read-only summary of name, path and type for the selected objects, replacing each folder
 * group with the folders it contains. A value is shown only when all objects share it, and a
 * placeholder is shown otherwise.
 */
using System;
using System.Linq;
using TorroNix.PropertiesManagement.Models.Editors;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.PropertiesManagement.Views;
using MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    class GenericPropertiesTabModel : PropertiesTabModelBase
    {
        /// <summary>
        /// Also throws when the array is empty, not only when it is null.
        /// </summary>
        internal GenericPropertiesTabModel(PropertiesObjectModelBase[] objMods)
        {
            if (objMods == null || !objMods.Any())
            {
                throw new ArgumentNullException();
            }

            Name = tr._("Allgemein");
            IsReadOnly = true;

            //All folder items (and the folder itself) should have the same properties
            var folders = objMods.OfType<FolderGroupPropertiesObjectModel>();
            var grouppedPropObj = folders.SelectMany(a => a.Folders.Select(b => b as PropertiesObjectModelBase));
            // Union uses default equality, so a folder that is selected directly and also appears
            // inside a group is counted once.
            var propObjects = objMods.Where(a => !folders.Contains(a)).Union(grouppedPropObj).ToArray();
            if (propObjects.Length > 1)
            {
                ElementName = tr._("Mehrere Objekte ({0})", propObjects.Length);
            }
            else
            {
                ElementName = propObjects.First().Name;
            }

            if (Helper.AllEqual(propObjects, a => a.Path))
            {
                // A shared path that is null or empty is shown as "../".
                ElementPath = !String.IsNullOrEmpty(propObjects.First().Path) ? propObjects.First().Path : "../";
            }
            else
            {
                ElementPath = tr._("<Mehrere>");
            }

            // Returns early, so the placeholder is assigned only when the types differ.
            if (Helper.AllEqual(propObjects, a => a.Type))
            {
                ElementType = propObjects.First().Type;
                return;
            }

            ElementType = tr._("<Mehrere>");
        }

        public string ElementName
        {
            get { return GetValue<string>(nameof(ElementName)); }
            set { SetValue(value, nameof(ElementName)); }
        }

        public string ElementPath
        {
            get { return GetValue<string>(nameof(ElementPath)); }
            set { SetValue(value, nameof(ElementPath)); }
        }

        public string ElementType
        {
            get { return GetValue<string>(nameof(ElementType)); }
            set { SetValue(value, nameof(ElementType)); }
        }
    }
}
