/*
 * Plain data holder for one account row of the account export: the number, a short search name, a
 * long text and a language code, each a get/set over a private field with no validation.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevAccount
{
    public class DatevAccount
    {
        private int m_accountNo;
        private string m_name;
        private string m_longName;
        private string m_language;

        public DatevAccount()
        {
        }

        public int AccountNo
        {
            get { return m_accountNo; }
            set { m_accountNo = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string LongName
        {
            get { return m_longName; }
            set { m_longName = value; }
        }

        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }
    }
}
