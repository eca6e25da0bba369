/*
 * Holds the arrays of one V1 repository state, mixing V1 types for entries, files, folders and
 * journal with current types for the rest.
 */
using MelnoTec.DMS.PAC;
using System;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
    [Serializable]
    sealed class PacStateV1
    {
        public PacConfiguration Configuration;
        public PacFSEntryV1[] Entries;
        public PacFileInfoV1[] Files;
        public PacFolderInfoV1[] Folders;
        public PacMetaField[] Fields;
        public PacFavorite[] Favorites;
        public PacFileAction[] FileLog;
        public PacJournalEntryV1[] Journal;
    }
}
