/*
 * Pairs a credential with a short and an optional long description for display; all three are
 * plain settable properties with no validation.
 */
namespace TorroNix
{
    public class CredEditAction
    {
        MelnoTec.DMS.Connection.Types.Credential _cred;
        string _shortDesc;
        string _longDesc;

        public CredEditAction(MelnoTec.DMS.Connection.Types.Credential cred, string shortDesc, string longDesc)
        {
            Credential = cred;
            ShortDescription = shortDesc;
            LongDescription = longDesc;
        }

        /// <summary>
        /// Leaves LongDescription null, so readers must handle a missing long text.
        /// </summary>
        public CredEditAction(MelnoTec.DMS.Connection.Types.Credential cred, string shortDesc)
        {
            Credential = cred;
            ShortDescription = shortDesc;
            LongDescription = null;
        }

        public MelnoTec.DMS.Connection.Types.Credential Credential
        {
            get { return _cred; }
            set { _cred = value; }
        }

        public string ShortDescription
        {
            get { return _shortDesc; }
            set { _shortDesc = value; }
        }

        public string LongDescription
        {
            get { return _longDesc; }
            set { _longDesc = value; }
        }
    }
}
