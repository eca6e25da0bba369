namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class Constants
    {
        /// <summary>
        /// Inclusive range of import API versions, from 1 to 40.
        /// </summary>
        public const int MinImportApiVersion = 1;
        public const int MaxImportApiVersion = 40;
    }
}
