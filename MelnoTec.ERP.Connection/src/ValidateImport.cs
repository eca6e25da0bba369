/*
 * Holds the outcome of checking an import package as bindable objects whose properties keep their
 * values in BindableClass under each property's own name. ValidateImportResult describes the
 * package as a whole: its application id, its name, and whether a root directory must be supplied,
 * with a suggested one. It also lists one ValidateImportVersionResult per version, each with its
 * own import flag, data flag, texts and error.
 */
using System;

namespace MelnoTec.ERP.Connection
{
    public class ValidateImportVersionResult : BindableClass
    {
        public int Version { get { return GetProperty<int>("Version"); } set { SetProperty(value, "Version"); } }
        public bool CanImport { get { return GetProperty<bool>("CanImport"); } set { SetProperty(value, "CanImport"); } }
        public bool ContainsData { get { return GetProperty<bool>("ContainsData"); } set { SetProperty(value, "ContainsData"); } }
        public string Description { get { return GetProperty<string>("Description"); } set { SetProperty(value, "Description"); } }
        public string Changelog { get { return GetProperty<string>("Changelog"); } set { SetProperty(value, "Changelog"); } }
        public string Copyright { get { return GetProperty<string>("Copyright"); } set { SetProperty(value, "Copyright"); } }
        /// <summary>
        /// Error exists on both levels, so an error can be reported for the whole package and
        /// separately for a single version. CanImport is a separate bool, and nothing here ties it
        /// to Error.
        /// </summary>
        public ImportError Error { get { return GetProperty<ImportError>("Error"); } set { SetProperty(value, "Error"); } }
    }
    public class ValidateImportResult : BindableClass
    {
        public ImportError Error { get { return GetProperty<ImportError>("Error"); } set { SetProperty(value, "Error"); } }
        public string ApplicationId { get { return GetProperty<string>("ApplicationId"); } set { SetProperty(value, "ApplicationId"); } }
        public string PackageName { get { return GetProperty<string>("PackageName"); } set { SetProperty(value, "PackageName"); } }
        /// <summary>
        /// NeedsRootDir and RootDirSuggestion are independent properties; nothing here requires a
        /// suggestion when the flag is set.
        /// </summary>
        public bool NeedsRootDir { get { return GetProperty<bool>("NeedsRootDir"); } set { SetProperty(value, "NeedsRootDir"); } }
        public string RootDirSuggestion { get { return GetProperty<string>("RootDirSuggestion"); } set { SetProperty(value, "RootDirSuggestion"); } }
        public ValidateImportVersionResult[] Versions { get { return GetProperty<ValidateImportVersionResult[]>("Versions"); } set { SetProperty(value, "Versions"); } }
    }
}
