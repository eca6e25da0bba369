/*
 * Converts objects and enum values between the ServerV2 types and the connection-level types of
 * the same names, mostly in both directions. Each object mapper returns null for a null source and
 * otherwise builds a new target. It copies plain fields directly and hands each nested value
 * (change states, members, credential objects, rules, child items) back to the IMapper it was
 * given, so nested conversions go through whichever mapper is registered for that type pair,
 * including these. Null collections stay null, and non-null ones become new arrays. EntityState is
 * converted by explicit switches because the ServerV2 enum has extra values; the rest use
 * EnumTypeMapperBase.
 */
using Aqua.Dynamic;
using MelnoTec.ERP.Connection;
using MelnoTec.Mapping.Abstractions;
using ERPConnection = MelnoTec.ERP.Connection;
using System;
using ERPConnectionServerV2 = MelnoTec.ERP.Connection.ServerV2;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// Goes only from ServerV2 to the connection type; no mapper in this file converts
	/// ConfViewGroup the other way.
	/// </summary>
	[GeneratedMapper(typeof(ERPConnectionServerV2.ConfViewGroup), typeof(ConfViewGroup))]
	internal class ConfViewGroupMapper1 : TypeMapperBase<ERPConnectionServerV2.ConfViewGroup, ConfViewGroup>
	{
		/// <summary>
		/// Childs is converted by calling back into the mapper for each element, so a nested group
		/// tree is walked recursively to any depth. Each level's Childs is a new array, or null
		/// where the source's Childs is null.
		/// </summary>
		protected override ConfViewGroup Map(ERPConnectionServerV2.ConfViewGroup source, IMapper mapper)
		{
			// A null source gives a null target instead of throwing, which also lets null elements
			// inside Childs pass through as null entries.
			if (source == null) return null;

			return new ConfViewGroup
			{
				Id = source.Id,
				Name = source.Name,
				IconName = source.IconName,
				ViewId = source.ViewId,
				Childs = source.Childs?.Select(a => mapper.Map<ERPConnectionServerV2.ConfViewGroup, ConfViewGroup>(a)).ToArray()
			};
		}
	}

	/// <summary>
	/// Converts from the connection type to ServerV2; ConfVirtualGroupMapper1 below is the reverse
	/// and copies the same seven properties.
	/// </summary>
	[GeneratedMapper(typeof(ConfVirtualGroup), typeof(ERPConnectionServerV2.ConfVirtualGroup))]
	internal class ConfVirtualGroupMapper : TypeMapperBase<ConfVirtualGroup, ERPConnectionServerV2.ConfVirtualGroup>
	{
		/// <summary>
		/// State and each element of Members are converted through the mapper and not assigned
		/// directly because the two sides use different enum and member types.
		/// ConfChangeStateMapper and ConfVirtualGroupMemberMapper in this file cover those pairs.
		/// </summary>
		protected override ERPConnectionServerV2.ConfVirtualGroup Map(ConfVirtualGroup source, IMapper mapper)
		{
			if (source == null) return null;

			// Members keeps its element order and its nulls: each element maps one-to-one into a
			// new array of the same length, and a null Members stays null.
			return new ERPConnectionServerV2.ConfVirtualGroup
			{
				Id = source.Id,
				State = mapper.Map<ConfChangeState, ERPConnectionServerV2.ConfChangeState>(source.State),
				Name = source.Name,
				DisplayName = source.DisplayName,
				Description = source.Description,
				Members = source.Members?.Select(a => mapper.Map<ConfVirtualGroupMember, ERPConnectionServerV2.ConfVirtualGroupMember>(a)).ToArray(),
				ExtendedConfiguration = source.ExtendedConfiguration
			};
		}
	}


    /// <summary>
    /// Mirror of ConfVirtualGroupMapper. Its State goes through ServerV2ConfChangeStateMapper and
    /// its members through ConfVirtualGroupMemberMapper1, so a change to one direction's property
    /// list should be matched in the other.
    /// </summary>
    [GeneratedMapper(typeof(ERPConnectionServerV2.ConfVirtualGroup), typeof(ConfVirtualGroup))]
    internal class ConfVirtualGroupMapper1 : TypeMapperBase<ERPConnectionServerV2.ConfVirtualGroup, ConfVirtualGroup>
    {
        /// <summary>
        /// Id, Name, DisplayName, Description and ExtendedConfiguration are assigned as they are,
        /// so those properties must have compatible types on both sides.
        /// </summary>
        protected override ConfVirtualGroup Map(ERPConnectionServerV2.ConfVirtualGroup source, IMapper mapper)
        {
            if (source == null) return null;

            return new ConfVirtualGroup
            {
                Id = source.Id,
                State = mapper.Map<ERPConnectionServerV2.ConfChangeState, ConfChangeState>(source.State),
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Members = source.Members?.Select(a => mapper.Map<ERPConnectionServerV2.ConfVirtualGroupMember, ConfVirtualGroupMember>(a)).ToArray(),
                ExtendedConfiguration = source.ExtendedConfiguration
            };
        }
    }

    /// <summary>
    /// Converts one virtual group member to its ServerV2 form; ConfVirtualGroupMapper calls it
    /// through the mapper for each element of Members.
    /// </summary>
    [GeneratedMapper(typeof(ConfVirtualGroupMember), typeof(ERPConnectionServerV2.ConfVirtualGroupMember))]
	internal class ConfVirtualGroupMemberMapper : TypeMapperBase<ConfVirtualGroupMember, ERPConnectionServerV2.ConfVirtualGroupMember>
	{
		/// <summary>
		/// Object is an ERPCredObject that is converted by the mapper. No mapper for that pair is
		/// declared here, so one must be registered elsewhere, or this call has nothing to resolve
		/// to.
		/// </summary>
		protected override ERPConnectionServerV2.ConfVirtualGroupMember Map(ConfVirtualGroupMember source, IMapper mapper)
		{
			if (source == null) return null;

			return new ERPConnectionServerV2.ConfVirtualGroupMember
			{
				Id = source.Id,
				State = mapper.Map<ConfChangeState, ERPConnectionServerV2.ConfChangeState>(source.State),
				Object = mapper.Map<ERPCredObject, ERPConnectionServerV2.ERPCredObject>(source.Object),
				ExtendedConfiguration = source.ExtendedConfiguration
			};
		}
	}
    /// <summary>
    /// Reverse of ConfVirtualGroupMemberMapper, used by ConfVirtualGroupMapper1 for each member;
    /// State and Object again go through the mapper.
    /// </summary>
    [GeneratedMapper(typeof(ERPConnectionServerV2.ConfVirtualGroupMember), typeof(ConfVirtualGroupMember))]
    internal class ConfVirtualGroupMemberMapper1 : TypeMapperBase<ERPConnectionServerV2.ConfVirtualGroupMember, ConfVirtualGroupMember>
    {
        protected override ConfVirtualGroupMember Map(ERPConnectionServerV2.ConfVirtualGroupMember source, IMapper mapper)
        {
            if (source == null) return null;

            return new ConfVirtualGroupMember
            {
                Id = source.Id,
                State = mapper.Map<ERPConnectionServerV2.ConfChangeState, ConfChangeState>(source.State),
                Object = mapper.Map<ERPConnectionServerV2.ERPCredObject, ERPCredObject>(source.Object),
                ExtendedConfiguration = source.ExtendedConfiguration
            };
        }
    }

    /// <summary>
    /// Converts a credential description tree to ServerV2. SubItems recurses into this same mapper,
    /// and CredRules maps each ERPCredRule through the mapper.
    /// </summary>
    [GeneratedMapper(typeof(CredDescriptionObject), typeof(ERPConnectionServerV2.CredDescriptionObject))]
	internal class CredDescriptionObjectMapper : TypeMapperBase<CredDescriptionObject, ERPConnectionServerV2.CredDescriptionObject>
	{
		/// <summary>
		/// WithInheritance, InheritRules and Timestamp are copied directly, while SubItems and
		/// CredRules become new arrays, or null where the source list is null.
		/// </summary>
		protected override ERPConnectionServerV2.CredDescriptionObject Map(CredDescriptionObject source, IMapper mapper)
		{
			if (source == null) return null;

			// With a root that has two SubItems, each holding one child, this mapper runs five
			// times in total through the mapper's recursive calls, once for each node.
			return new ERPConnectionServerV2.CredDescriptionObject
			{
				Id = source.Id,
				DisplayName = source.DisplayName,
				SubItems = source.SubItems?.Select(a => mapper.Map<CredDescriptionObject, ERPConnectionServerV2.CredDescriptionObject>(a)).ToArray(),
				WithInheritance = source.WithInheritance,
				InheritRules = source.InheritRules,
				CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, ERPConnectionServerV2.ERPCredRule>(a)).ToArray(),
				Timestamp = source.Timestamp
			};
		}
	}
    /// <summary>
    /// Reverse of CredDescriptionObjectMapper with the same recursion over SubItems and the same
    /// rule mapping; a property added to one direction needs adding to the other.
    /// </summary>
    [GeneratedMapper(typeof(ERPConnectionServerV2.CredDescriptionObject), typeof(CredDescriptionObject))]
    internal class CredDescriptionObjectMapper1 : TypeMapperBase<ERPConnectionServerV2.CredDescriptionObject, CredDescriptionObject>
    {
        protected override CredDescriptionObject Map(ERPConnectionServerV2.CredDescriptionObject source, IMapper mapper)
        {
            if (source == null) return null;

            return new CredDescriptionObject
            {
                Id = source.Id,
                DisplayName = source.DisplayName,
                SubItems = source.SubItems?.Select(a => mapper.Map<ERPConnectionServerV2.CredDescriptionObject, CredDescriptionObject>(a)).ToArray(),
                WithInheritance = source.WithInheritance,
                InheritRules = source.InheritRules,
                CredRules = source.CredRules?.Select(a => mapper.Map<ERPConnectionServerV2.ERPCredRule, ERPCredRule>(a)).ToArray(),
                Timestamp = source.Timestamp
            };
        }
    }

    /// <summary>
    /// One-way conversion of a ServerV2 debug message into event arguments for the connection side;
    /// Level goes through DebugMessageLevelMapper.
    /// </summary>
    [GeneratedMapper(typeof(ERPConnectionServerV2.DebugMessage), typeof(DebugMessageEventArgs))]
	internal class DebugMessageMapper : TypeMapperBase<ERPConnectionServerV2.DebugMessage, DebugMessageEventArgs>
	{
		/// <summary>
		/// Timestamp, Source, Ident and Message are copied directly; only Level needs a type
		/// conversion.
		/// </summary>
		protected override DebugMessageEventArgs Map(ERPConnectionServerV2.DebugMessage source, IMapper mapper)
		{
			if (source == null) return null;

			return new DebugMessageEventArgs
			{
				Timestamp = source.Timestamp,
				Level = mapper.Map<ERPConnectionServerV2.DebugMessageLevel, DebugMessageLevel>(source.Level),
				Source = source.Source,
				Ident = source.Ident,
				Message = source.Message
			};
		}
	}

    /// <summary>
    /// Hand-written switch, since the ServerV2 enum has values (Archived, Expired) that have no
    /// counterpart in the connection enum.
    /// </summary>
    internal class EntityStateMapper : TypeMapperBase<ERPConnectionServerV2.EntityState, EntityState>
    {
        /// <summary>
        /// Unlike the object mappers, there is no null check: EntityState is passed as an enum
        /// value, and any value outside the listed cases ends in the default branch.
        /// </summary>
        protected override EntityState Map(ERPConnectionServerV2.EntityState st, IMapper mapper)
        {
            switch (st)
            {
                // Archived and Expired both collapse to Unchanged, so the mapping is lossy. For
                // example, ServerV2 Archived becomes Unchanged here, and EntityStateMapper1 turns
                // that back into ServerV2 Unchanged, not Archived.
                case ERPConnectionServerV2.EntityState.Unchanged:
                case ERPConnectionServerV2.EntityState.Archived:
                case ERPConnectionServerV2.EntityState.Expired:
                    return EntityState.Unchanged;
                case ERPConnectionServerV2.EntityState.Create:
                    return EntityState.Create;
                case ERPConnectionServerV2.EntityState.Edit:
                    return EntityState.Edit;
                case ERPConnectionServerV2.EntityState.Delete:
                    return EntityState.Delete;
                case ERPConnectionServerV2.EntityState.Locked:
                    return EntityState.Locked;
                case ERPConnectionServerV2.EntityState.Archive:
                    return EntityState.Archive;
                // Reached by any ServerV2 value not listed, such as a number cast to the enum, and
                // fails with a plain Exception, not a default state.
                default:
                    throw new Exception("Unknown entity state.");
            }
        }
    }

    /// <summary>
    /// Reverse switch. Every connection EntityState listed here maps to the ServerV2 value of the
    /// same name, and no input produces Archived or Expired.
    /// </summary>
    internal class EntityStateMapper1 : TypeMapperBase<EntityState, ERPConnectionServerV2.EntityState>
    {
        protected override ERPConnectionServerV2.EntityState Map(EntityState source, IMapper mapper)
        {
            switch (source)
            {
                case EntityState.Unchanged:
                    return ERPConnectionServerV2.EntityState.Unchanged;
                case EntityState.Create:
                    return ERPConnectionServerV2.EntityState.Create;
                case EntityState.Edit:
                    return ERPConnectionServerV2.EntityState.Edit;
                case EntityState.Delete:
                    return ERPConnectionServerV2.EntityState.Delete;
                case EntityState.Locked:
                    return ERPConnectionServerV2.EntityState.Locked;
                case EntityState.Archive:
                    return ERPConnectionServerV2.EntityState.Archive;
                // Any connection value without a case above, such as an out-of-range cast or a
                // member added later to the enum, throws here.
                default:
                    throw new Exception("unknown entity state.");
            }
        }
    }

    /// <summary>
    /// The enum mappers below take no code of their own; the value conversion comes from
    /// EnumTypeMapperBase, and each constructor only chooses the flag passed to the base.
    /// NotificationType, RequestResultType, InitializeResultType and DebugMessageLevel go only from
    /// ServerV2 to the connection side.
    /// </summary>
    internal class NotificationTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.NotificationType, NotificationType>
    {
        public NotificationTypeMapper() : base(true) { }
    }

    internal class RequestResultTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.RequestResultType, RequestResultType>
    {
        public RequestResultTypeMapper() : base(true) { }
    }

    internal class InitializeResultTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.InitializeResultType, InitializeResultType>
    {
        public InitializeResultTypeMapper() : base(true) { }
    }

    internal class DebugMessageLevelMapper : EnumTypeMapperBase<ERPConnectionServerV2.DebugMessageLevel, DebugMessageLevel>
    {
        public DebugMessageLevelMapper() : base(true) { }
    }

    /// <summary>
    /// MenuConfigType, ERPConfigType, MgmtInterfaceFieldMappingType, MgmtInterfaceType,
    /// MgmtScheduledActionUnitType and MgmtViewColumnType pass true in both directions.
    /// </summary>
    internal class MenuConfigTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MenuConfigType, MenuConfigType>
    {
        public MenuConfigTypeMapper() : base(true) { }
    }
    internal class MenuConfigTypeMapper1 : EnumTypeMapperBase<MenuConfigType, ERPConnectionServerV2.MenuConfigType>
    {
        public MenuConfigTypeMapper1() : base(true) { }
    }

    internal class ServerV2ConfChangeStateMapper : EnumTypeMapperBase<ERPConnectionServerV2.ConfChangeState, ConfChangeState>
    {
        public ServerV2ConfChangeStateMapper() : base(true) { }
    }

    /// <summary>
    /// This direction passes false while ServerV2ConfChangeStateMapper passes true, so the two
    /// directions of ConfChangeState are set up differently in the base class. The same split holds
    /// for most connection-to-ServerV2 mappers below.
    /// </summary>
    internal class ConfChangeStateMapper : EnumTypeMapperBase<ConfChangeState, ERPConnectionServerV2.ConfChangeState>
    {
        public ConfChangeStateMapper() : base(false) { }
    }

    internal class ServerV2CredObjectTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.CredObjectType, CredObjectType>
    {
        public ServerV2CredObjectTypeMapper() : base(true) { }
    }

    internal class CredObjectTypeMapper : EnumTypeMapperBase<CredObjectType, ERPConnectionServerV2.CredObjectType>
    {
        public CredObjectTypeMapper() : base(false) { }
    }

    internal class ServerV2ERPConfigTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.ERPConfigType, ERPConfigType>
    {
        public ServerV2ERPConfigTypeMapper() : base(true) { }
    }

    internal class ERPConfigTypeMapper : EnumTypeMapperBase<ERPConfigType, ERPConnectionServerV2.ERPConfigType>
    {
        public ERPConfigTypeMapper() : base(true) { }
    }

    internal class ServerV2ERPDataTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.ERPDataType, ERPDataType>
    {
        public ServerV2ERPDataTypeMapper() : base(true) { }
    }

    internal class ERPDataTypeMapper : EnumTypeMapperBase<ERPDataType, ERPConnectionServerV2.ERPDataType>
    {
        public ERPDataTypeMapper() : base(false) { }
    }

    internal class ServerV2ERPStorageTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.ERPStorageType, ERPStorageType>
    {
        public ServerV2ERPStorageTypeMapper() : base(true) { }
    }

    internal class ERPStorageTypeMapper : EnumTypeMapperBase<ERPStorageType, ERPConnectionServerV2.ERPStorageType>
    {
        public ERPStorageTypeMapper() : base(false) { }
    }

    internal class ServerV2ERPActionTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.ERPActionType, ERPActionType>
    {
        public ServerV2ERPActionTypeMapper() : base(true) { }
    }

    internal class ERPActionTypeMapper : EnumTypeMapperBase<ERPActionType, ERPConnectionServerV2.ERPActionType>
    {
        public ERPActionTypeMapper() : base(false) { }
    }

    internal class ServerV2ERPViewSummaryTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.ERPViewSummaryType, ERPViewSummaryType>
    {
        public ServerV2ERPViewSummaryTypeMapper() : base(true) { }
    }

    internal class ERPViewSummaryTypeMapper : EnumTypeMapperBase<ERPViewSummaryType, ERPConnectionServerV2.ERPViewSummaryType>
    {
        public ERPViewSummaryTypeMapper() : base(false) { }
    }

    /// <summary>
    /// EntityRefenceState is the only pair here whose ServerV2-to-connection mapper also passes
    /// false, so both of its directions use the same setting.
    /// </summary>
    internal class ServerV2EntityRefenceStateMapper : EnumTypeMapperBase<ERPConnectionServerV2.EntityRefenceState, EntityRefenceState>
    {
        public ServerV2EntityRefenceStateMapper() : base(false) { }
    }

    internal class EntityRefenceStateMapper : EnumTypeMapperBase<EntityRefenceState, ERPConnectionServerV2.EntityRefenceState>
    {
        public EntityRefenceStateMapper() : base(false) { }
    }

    /// <summary>
    /// UserConfigurationType, the MgmtChangeState pair and the other pairs that follow use the
    /// usual split: true from ServerV2 and false toward ServerV2.
    /// </summary>
    internal class ServerV2UserConfigurationTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.UserConfigurationType, UserConfigurationType>
    {
        public ServerV2UserConfigurationTypeMapper() : base(true) { }
    }

    internal class UserConfigurationTypeMapper : EnumTypeMapperBase<UserConfigurationType, ERPConnectionServerV2.UserConfigurationType>
    {
        public UserConfigurationTypeMapper() : base(false) { }
    }

    internal class ServerV2MgmtChangeStateMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtChangeState, MgmtChangeState>
    {
        public ServerV2MgmtChangeStateMapper() : base(true) { }
    }

    internal class MgmtChangeStateMapper : EnumTypeMapperBase<MgmtChangeState, ERPConnectionServerV2.MgmtChangeState>
    {
        public MgmtChangeStateMapper() : base(false) { }
    }

    internal class ServerV2MgmtColumnExpressionErrorMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtColumnExpressionError, MgmtColumnExpressionError>
    {
        public ServerV2MgmtColumnExpressionErrorMapper() : base(true) { }
    }

    internal class MgmtColumnExpressionErrorMapper : EnumTypeMapperBase<MgmtColumnExpressionError, ERPConnectionServerV2.MgmtColumnExpressionError>
    {
        public MgmtColumnExpressionErrorMapper() : base(false) { }
    }

    internal class ServerV2MgmtImportDBConflictTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtImportDBConflictType, MgmtImportDBConflictType>
    {
        public ServerV2MgmtImportDBConflictTypeMapper() : base(true) { }
    }

    internal class MgmtImportDBConflictTypeMapper : EnumTypeMapperBase<MgmtImportDBConflictType, ERPConnectionServerV2.MgmtImportDBConflictType>
    {
        public MgmtImportDBConflictTypeMapper() : base(false) { }
    }

    internal class ServerV2MgmtImportFileConflictTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtImportFileConflictType, MgmtImportFileConflictType>
    {
        public ServerV2MgmtImportFileConflictTypeMapper() : base(true) { }
    }

    internal class MgmtImportFileConflictTypeMapper : EnumTypeMapperBase<MgmtImportFileConflictType, ERPConnectionServerV2.MgmtImportFileConflictType>
    {
        public MgmtImportFileConflictTypeMapper() : base(false) { }
    }

    internal class ServerV2MgmtInterfaceFieldMappingTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtInterfaceFieldMappingType, MgmtInterfaceFieldMappingType>
    {
        public ServerV2MgmtInterfaceFieldMappingTypeMapper() : base(true) { }
    }

    internal class MgmtInterfaceFieldMappingTypeMapper : EnumTypeMapperBase<MgmtInterfaceFieldMappingType, ERPConnectionServerV2.MgmtInterfaceFieldMappingType>
    {
        public MgmtInterfaceFieldMappingTypeMapper() : base(true) { }
    }

    internal class ServerV2MgmtInterfaceTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtInterfaceType, MgmtInterfaceType>
    {
        public ServerV2MgmtInterfaceTypeMapper() : base(true) { }
    }

    internal class MgmtInterfaceTypeMapper : EnumTypeMapperBase<MgmtInterfaceType, ERPConnectionServerV2.MgmtInterfaceType>
    {
        public MgmtInterfaceTypeMapper() : base(true) { }
    }

    internal class ServerV2MgmtScheduledActionUnitTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtScheduledActionUnitType, MgmtScheduledActionUnitType>
    {
        public ServerV2MgmtScheduledActionUnitTypeMapper() : base(true) { }
    }

    internal class MgmtScheduledActionUnitTypeMapper : EnumTypeMapperBase<MgmtScheduledActionUnitType, ERPConnectionServerV2.MgmtScheduledActionUnitType>
    {
        public MgmtScheduledActionUnitTypeMapper() : base(true) { }
    }

    internal class ServerV2MgmtViewColumnTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtViewColumnType, MgmtViewColumnType>
    {
        public ServerV2MgmtViewColumnTypeMapper() : base(true) { }
    }

    internal class MgmtViewColumnTypeMapper : EnumTypeMapperBase<MgmtViewColumnType, ERPConnectionServerV2.MgmtViewColumnType>
    {
        public MgmtViewColumnTypeMapper() : base(true) { }
    }

    /// <summary>
    /// SortOrder follows the same split: ServerV2SortOrderMapper passes true and SortOrderMapper
    /// passes false.
    /// </summary>
    internal class ServerV2SortOrderMapper : EnumTypeMapperBase<ERPConnectionServerV2.SortOrder, SortOrder>
    {
        public ServerV2SortOrderMapper() : base(true) { }
    }

    internal class SortOrderMapper : EnumTypeMapperBase<SortOrder, ERPConnectionServerV2.SortOrder>
    {
        public SortOrderMapper() : base(false) { }
    }

    internal class ServerV2MgmtDMSConfigEntityTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtDMSConfigEntityType, MgmtDMSConfigEntityType>
    {
        public ServerV2MgmtDMSConfigEntityTypeMapper() : base(true) { }
    }

    internal class MgmtDMSConfigEntityTypeMapper : EnumTypeMapperBase<MgmtDMSConfigEntityType, ERPConnectionServerV2.MgmtDMSConfigEntityType>
    {
        public MgmtDMSConfigEntityTypeMapper() : base(false) { }
    }

    internal class ServerV2MgmtScriptActionTypeMapper : EnumTypeMapperBase<ERPConnectionServerV2.MgmtScriptActionType, MgmtScriptActionType>
    {
        public ServerV2MgmtScriptActionTypeMapper() : base(true) { }
    }

    /// <summary>
    /// The last pair, MgmtScriptActionType, follows the same split as the pairs above it: true from
    /// ServerV2 and false toward it.
    /// </summary>
    internal class MgmtScriptActionTypeMapper : EnumTypeMapperBase<MgmtScriptActionType, ERPConnectionServerV2.MgmtScriptActionType>
    {
        public MgmtScriptActionTypeMapper() : base(false) { }
    }
}
