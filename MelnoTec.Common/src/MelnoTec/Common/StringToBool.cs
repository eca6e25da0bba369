namespace MelnoTec.Common
{
    public static class StringToBool
    {
        public static bool ParseBool(string value)
        {
            return UtilityFunctions.ToBool(value);
        }
    }
}
