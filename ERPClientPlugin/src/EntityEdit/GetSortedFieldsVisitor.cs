/*
 * Walks a dialog layout and collects fields in the order VisitField is called during Process. It
 * works in one of two modes, chosen by the constructor: property models or plain field names. Only
 * the chosen mode's input and output lists are created, so the other output stays null. Inputs not
 * placed in the layout are dropped. A field that the layout places twice is collected twice.
 */
using System.Collections.Generic;
using MelnoTec.SME.SharedTypes.Layout;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    internal class GetSortedFieldsVisitor : LayoutVisitorBase
    {
        #region Private Members

        private List<EntityPropertyModelBase> fields;
        private List<string> fieldNames;
        private readonly IEnumerable<EntityPropertyModelBase> propertyList;
        private readonly IEnumerable<string> names;
        #endregion

        #region Constructor

        /// <summary>
        /// Property-model mode: FieldNames stays null and Names is null, so the name lookup in
        /// VisitField is skipped.
        /// </summary>
        public GetSortedFieldsVisitor(IEnumerable<EntityPropertyModelBase> fieldList)
        {
            fields = new List<EntityPropertyModelBase>();
            propertyList = fieldList;
        }

        /// <summary>
        /// Name mode: Fields stays null and PropertyList is null, so the model lookup in VisitField
        /// is skipped.
        /// </summary>
        public GetSortedFieldsVisitor(IEnumerable<string> fieldNames)
        {
            this.fieldNames = new List<string>();
            names = fieldNames;
        }

        #endregion

        #region Private Properties

        private IEnumerable<EntityPropertyModelBase> PropertyList
        {
            get { return propertyList; }
        }

        private IEnumerable<string> Names
        {
            get { return names; }
        }

        #endregion

        #region Public Members

        public IEnumerable<EntityPropertyModelBase> Fields
        {
            get { return fields; }
        }

        public IEnumerable<string> FieldNames
        {
            get { return fieldNames; }
        }

        public override LayoutElement VisitField(LayoutField elem)
        {
            // Linear scan per layout field; if several models share the name, only the first one
            // is taken.
            EntityPropertyModelBase prop = PropertyList?.FirstOrDefault(x => x.FieldName == elem.FieldName);
            if (prop != null)
            {
                fields.Add(prop);
            }

            // string.Equals is ordinal and case-sensitive, so "Amount" in the layout does not
            // match "amount" in the input.
            string fieldName = Names?.FirstOrDefault(x => string.Equals(x, elem.FieldName));
            if (fieldName != null)
            {
                fieldNames.Add(fieldName);
            }

            // The base call continues the traversal after the field has been recorded.
            return base.VisitField(elem);
        }

        #endregion
    }
}
