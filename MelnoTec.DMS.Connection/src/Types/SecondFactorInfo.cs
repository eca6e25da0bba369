/*
 * Holds the data for setting up a second factor: a key, a URL and the user's names.
 */
namespace MelnoTec.DMS.Connection.Types
{
    public class SecondFactorInfo
    {
        public string Key;
        public string Url;
        public string UserName;
        public string UserDisplayName;
    }
}
