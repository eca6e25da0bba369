/*
 * Internal data contract bundling the whole serialized PAC state: configuration, tree entries,
 * file and folder details, meta fields, favorites, the file action log, the journal and saved
 * queries. Member order fixes the element order in the serialized data. It does not implement
 * IExtensibleDataObject.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    class PacState
    {
        [ DataMember ( Order = 1 ) ]
        public PacConfiguration	Configuration;

        [ DataMember ( Order = 2 ) ]
        public PacFSEntry[]		Entries;

        [ DataMember ( Order = 3 ) ]
        public PacFileInfo[]	Files;

        [ DataMember ( Order = 4 ) ]
        public PacFolderInfo[]	Folders;

        [ DataMember ( Order = 5 ) ]
        public PacMetaField[]	Fields;

        [ DataMember ( Order = 6 ) ]
        public PacFavorite[]	Favorites;

        [ DataMember ( Order = 7 ) ]
        public PacFileAction[]	FileLog;

        [ DataMember ( Order = 8 ) ]
        public PacJournalEntry[]	Journal;

        [ DataMember ( Order = 9 ) ]
        public PacSavedQuery[]	SavedQueries;
    }
}
