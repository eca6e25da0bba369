/*
 * Walks a dialog layout, passing tab headers, button texts and label texts through the model's
 * Translate and writing the results back. It also copies each layout field's OnChange action onto
 * the matching property model. DialogLayoutManagement.InitFieldActionsAndTranslate runs it and
 * assigns the processed content back to the dialog. As a result, both the layout elements and the
 * shared property models are changed as a side effect.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.SME.SharedTypes.Layout;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    internal class InitFieldActionsAndTranslateVisitor : LayoutVisitorBase
    {
        #region Private Members

        private readonly EntityEditModel model;
        private readonly IEnumerable<IEntityPropertyFieldInfo> propertyList;

        #endregion

        #region Constructor

        public InitFieldActionsAndTranslateVisitor(EntityEditModel model, IEnumerable<IEntityPropertyFieldInfo> fieldList)
        {
            this.model = model;
            this.propertyList = fieldList;
        }

        #endregion

        #region Private Members

        private EntityEditModel Model
        {
            get { return model; }
        }

        private IEnumerable<IEntityPropertyFieldInfo> PropertyList
        {
            get { return propertyList; }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// The base visit runs first, and the header of the tab it returns is translated, which may
        /// be a different instance than elem.
        /// </summary>
        public override LayoutTab VisitTab(int index, LayoutTab elem)
        {
            LayoutTab tab = base.VisitTab(index, elem);

            // Translate tab header
            tab.Header = Model.Translate(tab.Header);

            return tab;
        }

        public override LayoutElement VisitButton(LayoutButton elem)
        {
            // Translate button text
            elem.Text = Model.Translate(elem.Text);

            return base.VisitButton(elem);
        }

        public override LayoutElement VisitLabel(LayoutLabel elem)
        {
            // Translate label text
            elem.Text = Model.Translate(elem.Text);

            return base.VisitLabel(elem);
        }

        /// <summary>
        /// Only EntityDialogPropertyModelBase entries take part, and the first one with the same
        /// name wins. A layout field without an OnChange still overwrites the model's action with
        /// that empty value.
        /// </summary>
        public override LayoutElement VisitField(LayoutField elem)
        {
            // Add onChange property from layout to each field
            var modelProperty = PropertyList?.OfType<EntityDialogPropertyModelBase>().FirstOrDefault(x => x.FieldName == elem.FieldName);
            if (modelProperty != null)
            {
                modelProperty.OnChangeAction = elem.OnChange;
            }

            return base.VisitField(elem);
        }

        #endregion
    }
}
