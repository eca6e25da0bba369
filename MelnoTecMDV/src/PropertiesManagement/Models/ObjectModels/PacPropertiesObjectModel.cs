/*
 * Properties model for a PAC file connection, exposing its folder settings and file configuration.
 * Init, run by both constructors and by Reload, reads the PAC connection and file from the
 * SystemConnection, fetches the folder with id "0" and starts a fresh PacConfiguration, so Reload
 * discards configuration edits. SaveChanges writes the configuration, and the folder info when the
 * file is writable. For a new file it then sets the password, saves to FileName and removes the
 * registered PAC connections whose file name matches.
 */
using System;
using System.Linq;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using MelnoTec.SME.GUI.Progress;
using Common = MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    internal class PacPropertiesObjectModel : PropertiesObjectModelBase, IFolderPropertyObjectModel
    {
        /// <summary>
        /// A copy of FolderInfo.Fields taken by LoadAdditionalData.
        /// </summary>
        private FolderField[] mAdditionalData;
        private string mFileName;
        private string mPassword;
        private bool mIsNew;

        private PACConnection mPACConn;
        private PACFile mPACFile;
        private FolderInfo mFolderInfo;
        private PacConfiguration mConfiguration;

        public PacPropertiesObjectModel(PACItem item, bool isNew = false)
            : base(item)
        {
            Init(isNew);
        }

        /// <summary>
        /// Uses the connection's own Id as the item id.
        /// </summary>
        public PacPropertiesObjectModel(SystemConnection conn, bool isNew = false)
            : base(conn.Id, conn)
        {
            Init(isNew);
        }

        private void Init(bool isNew)
        {
            IsNew = isNew;
            // ContentConnection must be a PACConnection; otherwise the cast throws
            // InvalidCastException.
            PACConn = (PACConnection)Connection.ContentConnection;
            PACFile = PACConn.PacFile;
            FolderInfo = Connection.GetFolder("0");
            Configuration = new PacConfiguration();

        }

        internal override void LoadAdditionalData()
        {
            // Takes the fields from the folder fetched by Init.
            mAdditionalData = FolderInfo.Fields;
        }

        public override void Reload()
        {
            Init(IsNew);
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            try
            {
                // The configuration is written on every save, before the writability check that
                // guards the folder update.
                PACFile.ModifyConfiguration(Configuration);
                if (CanSaveChanges)
                {
                    Connection.ModifyFolder(FolderInfo);
                }

                // For a new file, matching connections are looked up lazily: the query is
                // evaluated only by ToArray, after SaveTo. Copying it into an array keeps the
                // removals from changing the sequence being iterated.
                if (IsNew)
                {
                    // A null or empty password leaves the file's password unchanged.
                    if (!string.IsNullOrEmpty(Password))
                    {
                        PACFile.ChangePassword(string.Empty, Password);
                    }
                    var connections = ConnectionManager.GetPACS().Where(a => FileName.Equals((a.ContentConnection as PACConnection).Filename));
                    PACFile.SaveTo(pgWin.Progress, FileName);
                    foreach (var con in connections.ToArray())
                    {
                        ConnectionManager.RemoveConnection(con);
                    }
                }
                else
                {
                    // For an existing file, the item is notified that its structure changed.
                    SystemItem.OnStructureChanged();
                }
            }
            catch (System.IO.IOException ex)
            {
                // An IOException from any step is wrapped in a general Exception with a fixed
                // message, keeping the original as the inner exception.
                throw new Exception(Common.tr._("Die Datei kann nicht geöffnet werden."), ex);
            }
        }
        #region PropertiesObjectModel Override

        public override string Name => Connection.Name;

        public override string Type
        {
            get { return Common.tr.C_("DMSManager145", "PAC-Datei"); }
        }

        #endregion

        #region Specific PropertyObjectModel
        public string FileName
        {
            get => mFileName;
            set => mFileName = value;
        }

        public string Password
        {
            get => mPassword;
            set => mPassword = value;
        }

        public bool IsNew
        {
            get => mIsNew;
            private set => mIsNew = value;
        }

        public PACConnection PACConn
        {
            get => mPACConn;
            private set => mPACConn = value;
        }

        public PACFile PACFile
        {
            get => mPACFile;
            private set => mPACFile = value;

        }

        public FolderInfo FolderInfo
        {
            get => mFolderInfo;
            private set => mFolderInfo = value;
        }
        #endregion

        #region IFolderPropertyObjectModel interface

        /// <summary>
        /// The PAC folder has no parent here.
        /// </summary>
        public FolderInfo ParentFolderInfo => null;


        public PacConfiguration Configuration
        {
            get => mConfiguration;
            private set => mConfiguration = value;
        }

        public string FolderName
        {
            get => FolderInfo?.Name;
            set
            {
                // The folder name cannot be changed through this model; the setter always throws
                // NotSupportedException.
                throw new NotSupportedException();
            }
        }

        public bool CreateVersionCreate
        {
            get => FolderInfo?.CreateVersionCreate ?? false;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.CreateVersionCreate = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public bool CreateVersionCheckin
        {
            get => FolderInfo?.CreateVersionCheckin ?? false;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.CreateVersionCheckin = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
        public bool AutomaticOCR
        {
            get => FolderInfo?.AutomaticOCR ?? false;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.AutomaticOCR = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// True only when PACFile exists and is not read-only; a null PACFile gives false.
        /// </summary>
        public bool CanSaveChanges => PACFile?.ReadOnly == false;

        public string FolderType => Common.tr._("Base-Ablage");

        public PropertiesObjectModelBase PropertiesObjectModel => this;
        #endregion

    }
}
