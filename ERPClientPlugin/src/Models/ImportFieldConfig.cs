/*
 * Holds one import field mapping: the target table field plus its source, given as a field name in
 * the source file and as an expression. Each setter assigns without comparing and then calls
 * OnPropertyChanged with the property name as a string literal, so renaming a property means
 * updating that literal too.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Forms;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class ImportFieldConfig : ObservableObject
    {
        private string m_tablefield;
        /// <summary>
        /// Zielfeld
        /// </summary>
        public string TableField
        {
            get { return m_tablefield; }
            set
            {
                m_tablefield = value;
                OnPropertyChanged("TableField");
            }
        }

        private string m_fieldname;
        /// <summary>
        /// Quelle: "Feldname" in der Quelldatei
        /// </summary>
        public string FieldName
        {
            get { return m_fieldname; }
            set
            {
                m_fieldname = value;
                OnPropertyChanged("FieldName");
            }
        }

        private string m_expression;
        /// <summary>
        /// Quelle: Ausdruck
        /// </summary>
        public string Expression
        {
            get { return m_expression; }
            set
            {
                m_expression = value;
                OnPropertyChanged("Expression");
            }
        }
    }
}
