/*
 * Wraps a link entry that points to a folder and exposes the referenced folder's settings through
 * the folder-properties interface. The version and OCR options and the path are read through
 * ReferencedFolderModel's FolderInfo, so they are only available while that model is set; the
 * link's own name comes from FSInfo. Reload copies the entry name into a pending field that
 * FolderName edits. If the caller holds an owner lock, SaveChanges renames the entry when that
 * pending name differs and writes the referenced FolderInfo back.
 */
using System;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using Common = MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    class FolderLinkPropertiesObjectModel : PropertiesObjectModelBase, IFolderPropertyObjectModel
    {
        /// <summary>
        /// Pending name: null until Reload or the FolderName setter fills it.
        /// </summary>
        private string mFolderName;

        public FolderLinkPropertiesObjectModel(FolderLinkItem item)
            : base(item)
        {
        }
        
        public FolderLinkPropertiesObjectModel(string id, SystemConnection connection = null) 
            : base(id, connection)
        {
        }
        
        public override void Reload()
        {
            mFolderName = FSInfo?.Name;
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            if (CanSave)
            {
                // The rename happens only for a non-null pending name that differs from
                // FSInfo.Name. For example, pending "B" against current "A" first updates FSInfo
                // locally and then sends the rename for FSInfo.Id.
                if (mFolderName != null && FSInfo != null && mFolderName != FSInfo.Name)
                {
                    FSInfo.Name = mFolderName;
                    Connection.RenameEntry(FSInfo.Id, FSInfo.Name);
                }
                // The referenced folder's info is written through the link's own connection, and
                // only when the referenced model is loaded.
                if (FolderInfo != null)
                {
                    Connection.ModifyFolder(FolderInfo);
                }
            }
        }

        /// <summary>
        /// Saving requires a lock whose flags include the OWNER bit; an entry without a lock gives
        /// false.
        /// </summary>
        internal override bool CanSave => FSInfo?.Lock != null && (FSInfo.Lock.Flags & LockFlags.OWNER) == LockFlags.OWNER;

        #region PropertiesObjectModel Override

        public override string Name => FSInfo?.Name ?? Id;

        public override string Type
        {
            get { return Common.tr._("Weiterleitung"); }
        }

        /// <summary>
        /// Uses the referenced folder's path when that model is known, otherwise the base path.
        /// </summary>
        public override string Path => ReferencedFolderModel?.Path ?? base.Path;
        #endregion

        #region Specific PropertyObjectModel

        /// <summary>
        /// Das vollständige Folder-Objekt, auf das dieser Link referenziert
        /// Wenn das Objekt nicht in Models, dann Null
        /// </summary>
        public FolderPropertiesObjectModel ReferencedFolderModel
        {
            get { return GetValue<FolderPropertiesObjectModel>(); }
            set { SetValue(value); }
        }
        public FileSystemEntry FSInfo
        {
            get { return GetValue<FileSystemEntry>(); }
            set { SetValue(value); }
        }
        #endregion

        #region IFolderPropertyObjectModel interface

        public string FolderName
        {
            // Before Reload or any assignment, this falls back to the entry's current name.
            get => mFolderName ?? FSInfo?.Name;
            set => mFolderName = value;
        }

        /// <summary>
        /// Writes go to the referenced folder's FolderInfo. Without a referenced model there is
        /// nowhere to store them, so each option setter throws InvalidOperationException while its
        /// getter reports false.
        /// </summary>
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

        public FolderInfo FolderInfo => ReferencedFolderModel?.FolderInfo;

        /// <summary>
        /// Goes two levels up, from the referenced model to its parent model's FolderInfo; the
        /// result is null if either link is missing.
        /// </summary>
        public FolderInfo ParentFolderInfo => ReferencedFolderModel?.ParentFolderModel?.FolderInfo;

        public string FolderType => Common.tr._("Weiterleitung auf") + " " + Common.tr._("Ordner");

        public bool CanSaveChanges => CanSave;

        public PropertiesObjectModelBase PropertiesObjectModel => this;

        #endregion
    }
}
