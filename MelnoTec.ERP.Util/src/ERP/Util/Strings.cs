using System.Resources;

namespace MelnoTec.ERP.Util
{
    /// <summary>
    /// The texts of the import results (Strings.resx), as the import robot reports them.
    /// </summary>
    public static class Strings
    {
        private static readonly ResourceManager manager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);

        /// <summary>An import has finished.</summary>
        public static string ProcessFinish { get { return manager.GetString("ProcessFinish"); } }

        /// <summary>{0} the file, {1} the error message.</summary>
        public static string ExError { get { return manager.GetString("ExError"); } }

        /// <summary>{0} the error message.</summary>
        public static string ExErrorUnknown { get { return manager.GetString("ExErrorUnknown"); } }
    }
}
