using System;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Indicates an entities state
    /// </summary>
    public enum EntityState
    {
        /// <summary>
        /// The current entity is unchanged
        /// </summary>
        Unchanged,
        /// <summary>
        /// The client has created a new entity. This entity has to be stored on the server
        /// </summary>
        Create,
        /// <summary>
        /// The client has changed one field value. This entity has to be stored on the server
        /// </summary>
        Edit,
        /// <summary>
        /// The client has deleted this entity. This entity has to removed from the server
        /// </summary>
        Delete,
        /// <summary>
        /// The entry is locked by another user.
        /// </summary>
        Locked,
        /// <summary>
        /// The entry is archived by the server
        /// </summary>
        Archive,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Existing = Unchanged, None = Unchanged, Unedited = Unchanged, Inserted = Create, New = Create, Changed = Edit,
        Dirty = Edit, Edited = Edit, Modified = Edit, Updated = Edit, Deleted = Delete, View = 8, Readonly = 9,
        Archived = 6,
    }
    /// <summary>
    /// Indicates a reference state
    /// </summary>
    public enum EntityRefenceState
    {
        /// <summary>
        /// Reference is unchanged
        /// </summary>
        Unchanged,
        /// <summary>
        /// Reference is set and needs to be forwarded to the server
        /// </summary>
        Set,
        /// <summary>
        /// Reference is unset and needs to be forwarded to the server.
        /// </summary>
        Unset,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Selected = Set, Deleted = Unset, Changed = 3,
    }
    /// <summary>
    /// Helper interface for entity interfaces
    /// </summary>
    public interface IERPEntity
    {
        /// <summary>
        /// Gets the ID of the given entity
        /// </summary>
        Int32 Id { get; }
    }
}
