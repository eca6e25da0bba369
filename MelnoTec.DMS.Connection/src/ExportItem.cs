using System;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Represents one export description for a file that is requested by the client via CAPE client.
    /// This is a helper class in the communication process between the ASP.NET Core client interface
    /// and this class library. Through this special class, the requested files may be described in
    /// a clear manner and you don't run in ambiguity when binary downloads are requested.
    /// </summary>
    class ExportItem
    {
        /// <summary>
        /// The action type decides IsDownload, Size, DownloadElement and Matches, so a new value
        /// must be handled in all four; it otherwise falls into their default branches.
        /// </summary>
        public enum ActionType
        {
            /// <summary>The file needs to be created but we don't get any binary data from the request.</summary>
            CreateFile,
            /// <summary>The file needs to be updated and creates a new version but we don't get any binary data from the request.</summary>
            CreateVersion,
            /// <summary>The file did exists but we get a request to mark it as completet and no more binary data is required.</summary>
            FinishFile,
            /// <summary>The file did exists we need to update it's content (all mode's but no full data).</summary>
            UpdateFile,
            /// <summary>The file did exists but we delete it (Export-Update).</summary>
            DeleteFile
        }

        /// <summary>
        /// destination of the exported file
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// declarates the type which export request we are processing
        /// </summary>
        public ActionType Type {
            get;
            set;
        }

        /// <summary>Meta information about the file that is requested.</summary>
        public FileDataInfo FileInfo { get; set; }

        /// <summary>
        /// Meta information about the file version that is requested. This value
        /// is only available in UpdateFile during an export if there is a new version
        /// that is not present at the client side.
        /// </summary>
        public VersionInfo VersionInfo { get; set;}

        /// <summary>
        /// declarates if the download is forced to the local file service
        /// </summary>
        public bool ForceDownload { get; set; }

        /// <summary>
        /// the size of the export object
        /// </summary>
        public long Size
        {
            get
            {
                // Items that need no binary data report zero. Otherwise the version size is used
                // when version info is present, and the file size when it is not.
                if (!IsDownload)
                {
                    return 0;
                }

                return (VersionInfo != null) ? VersionInfo.Size : FileInfo.Size;
            }
        }


        /// <summary>
        /// declarates if this type is a file download
        /// </summary>
        public bool IsDownload
        {   
            get
            {
                switch (Type)
                {
                    case ActionType.UpdateFile:
                        // The binary is fetched when the requested version is the one that holds
                        // binary data (Version equals BinaryVersion), or when the download is
                        // forced. If VersionInfo is null, both sides are null and compare equal,
                        // so this returns true.
                        return (((VersionInfo?.Version) == (VersionInfo?.BinaryVersion)) || ForceDownload);

                    case ActionType.CreateVersion:
                        return (((VersionInfo?.Version) == (VersionInfo?.BinaryVersion)) || ForceDownload);

                    case ActionType.DeleteFile:
                        return false;

                    case ActionType.CreateFile:
                        return false;

                    default:
                        // Reached for FinishFile. On the last version a download needs version
                        // info. Otherwise the file is downloaded only when it has no
                        // BinaryVersion.
                        if (FileInfo.OnLastVersion)
                        {
                            return (VersionInfo != null) && (((VersionInfo?.Version) == (VersionInfo?.BinaryVersion)) || ForceDownload);
                        }
                        else
                        {
                            return string.IsNullOrEmpty(FileInfo.BinaryVersion);
                        }
                }
            }
        }

        /// <summary>
        /// Description of the binary download that need to be executed to get all data of the export request.
        /// </summary>
        public DMSConnection.MultiDownloadElement DownloadElement
        {
            get
            {
                // CreateVersion dereferences VersionInfo, so it must be set for that type.
                // UpdateFile without version info falls through to the file-level element below.
                switch (Type)
                {
                    case ActionType.CreateVersion:
                        return new DMSConnection.MultiDownloadElement
                        {
                            FileId = VersionInfo.Id,
                            Version = VersionInfo.Version,
                            Hash = VersionInfo.Hash.FromHexString()
                        };
                    case ActionType.UpdateFile:
                        if (VersionInfo != null)
                        {
                            return new DMSConnection.MultiDownloadElement
                            {
                                FileId = VersionInfo.Id,
                                Version = VersionInfo.Version,
                                Hash = VersionInfo.Hash.FromHexString()
                            };
                        }
                        break;
                }

                // A null Version marks a file-level request. Matches relies on this to pair a
                // downloaded element with its item.
                return new DMSConnection.MultiDownloadElement
                {
                    FileId = FileInfo.Id,
                    Version = null,
                    Hash = FileInfo.Hash.FromHexString()
                };
            }
        }

        /// <summary>
        /// Checks the ExportItem against the requested information. Ensures that multi-downloads 
        /// return the requested files and not other.
        /// </summary>
        public bool Matches(DMSConnection.MultiDownloadElement element)
        {
            // The id check comes first, and items that are not downloads never match. The version
            // checks below mirror DownloadElement: an UpdateFile item without version info builds
            // an element with Version null and accepts only elements with Version null.
            if (FileInfo.Id != element.FileId)
            {
                return false;
            }

            if (!IsDownload)
            {
                return false;
            }

            switch (Type)
            {
                case ActionType.CreateVersion:
                    return (element.Version == VersionInfo.Version);

                case ActionType.UpdateFile:
                    if (VersionInfo != null)
                    {
                        return (element.Version == VersionInfo.Version);
                    }
                    break;
            }

            return (element.Version == null);
        }
    }
}
