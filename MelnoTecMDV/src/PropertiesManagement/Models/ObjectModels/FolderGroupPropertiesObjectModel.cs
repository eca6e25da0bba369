/*
 * Presents several folder models as one properties target that shows a fixed placeholder label and
 * saves them together. The connection is taken from the first folder. SaveChanges first saves each
 * folder that may save or change credentials. Then, depending on the three push flags set
 * beforehand, it starts background jobs that apply the version, OCR or metadata settings of those
 * same folders to their subfolders.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using Common = MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    class FolderGroupPropertiesObjectModel : PropertiesObjectModelBase
    {
        private readonly ReadOnlyCollection<IFolderPropertyObjectModel> mFolders;
        private bool mPushMetadataToChilds;
        private bool mPushVersionConfigToChilds;
        private bool mPushOCRConfigToChilds;

        public FolderGroupPropertiesObjectModel(IFolderPropertyObjectModel[] folders)
            : base(string.Empty, null)
        {
            mFolders = new ReadOnlyCollection<IFolderPropertyObjectModel>(folders);
            // With an empty array FirstOrDefault yields null, so Connection stays null.
            Connection = Folders.FirstOrDefault()?.Connection; //folders are in same connection anyway
        }

        #region PropertiesObjectModelBase override
        public override string Name
        {
            get { return Common.tr._("[mehrere]"); }
        }

        public override string Type => Common.tr._("[mehrere]");

        public ReadOnlyCollection<IFolderPropertyObjectModel> Folders => mFolders;

        public int Size => Folders?.Count ?? 0;

        public bool PushMetadataToChilds
        {
            get => mPushMetadataToChilds;
            set => mPushMetadataToChilds = value;
        }

        public bool PushVersionConfigToChilds
        {
            get => mPushVersionConfigToChilds;
            set => mPushVersionConfigToChilds = value;
        }

        public bool PushOCRConfigToChilds
        {
            get => mPushOCRConfigToChilds;
            set => mPushOCRConfigToChilds = value;
        }

        /// <summary>
        /// True when at least one folder's FolderInfo reports NumFolders above zero. A folder
        /// without FolderInfo counts as zero, so it never makes this true on its own.
        /// </summary>
        public bool HasChildFolder => Folders?.Any(a => (a.FolderInfo?.NumFolders ?? 0) > 0) == true;

        public override void Reload()
        {
            if (Folders?.Any() == true)
            {
                foreach (var folder in Folders)
                {
                    folder.Reload();
                }
            } 
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            if (Folders?.Any() != true)
            {
                return;
            }
            // A folder qualifies either through CanSaveChanges or, if it also implements
            // ICredentialPropertiesObjectModel, through CanChangeCredentials. The query is lazy,
            // so each later Select evaluates the filter again, after the saves have run.
            var savableFolders = Folders.Where(a => a.CanSaveChanges || (a is ICredentialPropertiesObjectModel sec && sec.CanChangeCredentials));
            foreach (var folder in savableFolders)
            {
                folder.SaveChanges(pgWin);
            }

            // Both push options go into one flag value so that one job handles them. For example,
            // Version and OCR both set yields Version | OCR and a single ChangeFolderConfig call,
            // while None skips the call entirely.
            BgJobs.ChangeFolderConfigFlag changeFolderConfigFlag = BgJobs.ChangeFolderConfigFlag.None;
            if (PushVersionConfigToChilds)
            {
                changeFolderConfigFlag |= BgJobs.ChangeFolderConfigFlag.Version;
            }
            if (PushOCRConfigToChilds)
            {
                changeFolderConfigFlag |= BgJobs.ChangeFolderConfigFlag.OCR;
            }
            // A false result from the job becomes OperationCanceledException, which also prevents
            // the metadata push below from running.
            if (changeFolderConfigFlag != BgJobs.ChangeFolderConfigFlag.None && !BgJobs.ChangeFolderConfig(pgWin, savableFolders.Select(a => a.FolderInfo).ToArray(), changeFolderConfigFlag, Connection))
            {
                throw new OperationCanceledException();
            }
            if (PushMetadataToChilds && !BgJobs.ChangeFolderMetadata(pgWin, savableFolders.Select(a => a.FolderInfo).ToArray(), Connection))
            {
                throw new OperationCanceledException();
            }
        }

        #endregion
    }
}
