/*
 * Converts objects between the server's ServerV2 wire types and the client-side types, in both
 * directions, using extension methods on one static class. Each object converter copies fields one
 * by one and calls the matching converter for nested objects, enums and collections, so a whole
 * tree such as a file with its versions, fields, groups and locks converts in a single call. Most
 * object converters return null for null input. The collection helpers map element by element
 * through those converters into new arrays and pass a null collection through as null. Flag enums
 * are rebuilt bit by bit, matched by name. Two conversions read a ServerRESTConnection: entry
 * types drop subfile bits when its configuration holds NO_SUBFILES, and second-factor URLs are
 * rebuilt with its Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.REST
{
  #region Export helper functions for mapping server types to exported client types

  /// <summary>
  /// Extension methods named ToDMSType or ToDMSArray convert from server to client types.
  /// ToServerType, ToRESTType, ToServerArray and ToRESTArray convert from client to server. Which
  /// outbound name a type uses varies from type to type, so check the existing overload for a type
  /// before calling it. The one static field caches enum values and is read-only after
  /// initialisation.
  /// </summary>
  internal static class ServerRESTTypeConversions
  {
    /// <summary>
    /// Configs goes through the ConfigurationPartConfig array helper, so a null Configs stays null
    /// and each entry becomes a new client object. GroupId is copied unchanged.
    /// </summary>
    public static ConfigurationPart ToDMSType( this ServerV2.ConfigurationPart from )
    {
      if( from == null )
        return null;
      else
        return new ConfigurationPart()
        {
          GroupId = from.GroupId,
          Configs = from.Configs.ToDMSArray()
        };
    }

    /// <summary>
    /// Mirror of the inbound converter. The nested Configs array is rebuilt with server-side
    /// entries rather than assigned, because the two element types differ.
    /// </summary>
    public static ServerV2.ConfigurationPart ToServerType( this ConfigurationPart from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.ConfigurationPart()
        {
          GroupId = from.GroupId,
          Configs = from.Configs.ToServerArray()
        };
    }

    /// <summary>
    /// An empty sequence gives an empty array, while a null sequence gives null, so callers can
    /// tell "no parts" apart from "not sent". A null element becomes a null entry, because
    /// ToDMSType returns null for it.
    /// </summary>
    public static ConfigurationPart[] ToDMSArray( this IEnumerable<ServerV2.ConfigurationPart> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( part => part.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Same contract as the inbound helper: null in, null out; otherwise one converted entry per
    /// element, in the same order.
    /// </summary>
    public static ServerV2.ConfigurationPart[] ToServerArray( this IEnumerable<ConfigurationPart> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( part => part.ToServerType() ).ToArray();
    }

    /// <summary>
    /// All four fields are assigned directly with no conversion, so both sides must declare them
    /// with the same types. JsonString is passed on as text and not parsed here.
    /// </summary>
    public static ConfigurationPartConfig ToDMSType( this ServerV2.ConfigurationPartConfig from )
    {
      if( from == null )
        return null;
      else
        return new ConfigurationPartConfig()
        {
          Position = from.Position,
          CredentialIds = from.CredentialIds,
          DisplayName = from.DisplayName,
          JsonString = from.JsonString
        };
    }

    /// <summary>
    /// Field-for-field mirror of the inbound config converter. The order of the assignments in the
    /// initializer has no effect.
    /// </summary>
    public static ServerV2.ConfigurationPartConfig ToServerType( this ConfigurationPartConfig from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.ConfigurationPartConfig()
        {
          Position = from.Position,
          DisplayName = from.DisplayName,
          CredentialIds = from.CredentialIds,
          JsonString = from.JsonString
        };
    }

    /// <summary>
    /// Element-wise mapping in source order. It returns null only when the whole sequence is null.
    /// </summary>
    public static ConfigurationPartConfig[] ToDMSArray( this IEnumerable<ServerV2.ConfigurationPartConfig> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( partConfig => partConfig.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Element-wise mapping to server configs in source order. It returns null only for a null
    /// sequence.
    /// </summary>
    public static ServerV2.ConfigurationPartConfig[] ToServerArray( this IEnumerable<ConfigurationPartConfig> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( partConfig => partConfig.ToServerType() ).ToArray();
    }

    /// <summary>
    /// Matches enum members by name instead of casting, so the result stays correct even if the two
    /// enums number their members differently. Any server value not listed, including the server's
    /// own Unknown or a member the client lacks, becomes Unknown instead of raising an error.
    /// </summary>
    public static Types.CredObjectType ToDMSType( this ServerV2.CredObjectType from )
    {
      switch( from )
      {
        case ServerV2.CredObjectType.Group:
          return Types.CredObjectType.Group;
        case ServerV2.CredObjectType.User:
          return Types.CredObjectType.User;
        case ServerV2.CredObjectType.VirtualGroup:
          return Types.CredObjectType.VirtualGroup;
        case ServerV2.CredObjectType.Custom:
          return Types.CredObjectType.Custom;
        default:
          return Types.CredObjectType.Unknown;
      }
    }

    /// <summary>
    /// Outbound mirror: unmatched client values, Unknown included, go out as the server's Unknown.
    /// </summary>
    public static ServerV2.CredObjectType ToRESTType( this Types.CredObjectType from )
    {
      switch( from )
      {
        case Types.CredObjectType.Group:
          return ServerV2.CredObjectType.Group;
        case Types.CredObjectType.User:
          return ServerV2.CredObjectType.User;
        case Types.CredObjectType.VirtualGroup:
          return ServerV2.CredObjectType.VirtualGroup;
        case Types.CredObjectType.Custom:
          return ServerV2.CredObjectType.Custom;
        default:
          return ServerV2.CredObjectType.Unknown;
      }
    }

    /// <summary>
    /// Each element goes through the Credential flag converter below, including its All
    /// short-circuit, and the order is kept.
    /// </summary>
    public static Types.Credential[] ToDMSArray( this IEnumerable<ServerV2.Credential> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToList().ToArray();
    }

    /// <summary>
    /// The exact value All is handled first and mapped straight to the client's All. Otherwise
    /// every named flag is tested and set on its own, which keeps the result correct even if the
    /// two enums place their bits differently. Bits with no named counterpart in this list are
    /// dropped. Example: server Read|Write|Login gives client Read|Write|Login, while a value with
    /// every listed bit plus one extra bit is not equal to All, so it goes through the tests and
    /// does not become All.
    /// </summary>
    public static Types.Credential ToDMSType( this ServerV2.Credential from )
    {
      if( from == ServerV2.Credential.All )
        return Types.Credential.All;

      // Starts from zero, so input with none of the listed bits, including zero itself, returns
      // zero.
      Types.Credential res = 0;
      if( (from & ServerV2.Credential.UserManagement) != 0 )
        res |= Types.Credential.UserManagement;
      if( (from & ServerV2.Credential.ChangeServerCredentials) != 0 )
        res |= Types.Credential.ChangeServerCredentials;
      if( (from & ServerV2.Credential.CustomArchiveTimespan) != 0 )
        res |= Types.Credential.CustomArchiveTimespan;
      if( (from & ServerV2.Credential.ModifyFields) != 0 )
        res |= Types.Credential.ModifyFields;
      if( (from & ServerV2.Credential.DropLocks) != 0 )
        res |= Types.Credential.DropLocks;
      if( (from & ServerV2.Credential.Favorites) != 0 )
        res |= Types.Credential.Favorites;
      if( (from & ServerV2.Credential.Read) != 0 )
        res |= Types.Credential.Read;
      if( (from & ServerV2.Credential.Write) != 0 )
        res |= Types.Credential.Write;
      if( (from & ServerV2.Credential.Create) != 0 )
        res |= Types.Credential.Create;
      if( (from & ServerV2.Credential.Delete) != 0 )
        res |= Types.Credential.Delete;
      if( (from & ServerV2.Credential.ChangePermissions) != 0 )
        res |= Types.Credential.ChangePermissions;
      if( (from & ServerV2.Credential.Version) != 0 )
        res |= Types.Credential.Version;
      if( (from & ServerV2.Credential.Archive) != 0 )
        res |= Types.Credential.Archive;
      if( (from & ServerV2.Credential.Login) != 0 )
        res |= Types.Credential.Login;
      if( (from & ServerV2.Credential.PACCheckout) != 0 )
        res |= Types.Credential.PACCheckout;
      if( (from & ServerV2.Credential.HostView) != 0 )
        res |= Types.Credential.HostView;
      if( (from & ServerV2.Credential.HostModify) != 0 )
        res |= Types.Credential.HostModify;
      if( (from & ServerV2.Credential.ReadFolder) != 0 )
        res |= Types.Credential.ReadFolder;
      if( (from & ServerV2.Credential.ModifyFolder) != 0 )
        res |= Types.Credential.ModifyFolder;
      if( (from & ServerV2.Credential.ImpersonateUser) != 0 )
        res |= Types.Credential.ImpersonateUser;
      if( (from & ServerV2.Credential.Destroy) != 0 )
        res |= Types.Credential.Destroy;
      if( (from & ServerV2.Credential.ChangeDMSParameters) != 0 )
        res |= Types.Credential.ChangeDMSParameters;
      return res;
    }

    /// <summary>
    /// Mirror of the inbound credential converter. An exact All maps to the server's All, and every
    /// other value is rebuilt flag by flag, so client bits that are not listed never reach the
    /// server.
    /// </summary>
    public static ServerV2.Credential ToRESTType( this Types.Credential from )
    {
      if( from == Types.Credential.All )
        return ServerV2.Credential.All;

      // Zero start: no matching bits gives zero.
      ServerV2.Credential res = 0;
      if( (from & Types.Credential.UserManagement) != 0 )
        res |= ServerV2.Credential.UserManagement;
      if( (from & Types.Credential.ChangeServerCredentials) != 0 )
        res |= ServerV2.Credential.ChangeServerCredentials;
      if( (from & Types.Credential.CustomArchiveTimespan) != 0 )
        res |= ServerV2.Credential.CustomArchiveTimespan;
      if( (from & Types.Credential.ModifyFields) != 0 )
        res |= ServerV2.Credential.ModifyFields;
      if( (from & Types.Credential.DropLocks) != 0 )
        res |= ServerV2.Credential.DropLocks;
      if( (from & Types.Credential.Favorites) != 0 )
        res |= ServerV2.Credential.Favorites;
      if( (from & Types.Credential.Read) != 0 )
        res |= ServerV2.Credential.Read;
      if( (from & Types.Credential.Write) != 0 )
        res |= ServerV2.Credential.Write;
      if( (from & Types.Credential.Create) != 0 )
        res |= ServerV2.Credential.Create;
      if( (from & Types.Credential.Delete) != 0 )
        res |= ServerV2.Credential.Delete;
      if( (from & Types.Credential.ChangePermissions) != 0 )
        res |= ServerV2.Credential.ChangePermissions;
      if( (from & Types.Credential.Version) != 0 )
        res |= ServerV2.Credential.Version;
      if( (from & Types.Credential.Archive) != 0 )
        res |= ServerV2.Credential.Archive;
      if( (from & Types.Credential.Login) != 0 )
        res |= ServerV2.Credential.Login;
      if( (from & Types.Credential.PACCheckout) != 0 )
        res |= ServerV2.Credential.PACCheckout;
      if( (from & Types.Credential.HostView) != 0 )
        res |= ServerV2.Credential.HostView;
      if( (from & Types.Credential.HostModify) != 0 )
        res |= ServerV2.Credential.HostModify;
      if( (from & Types.Credential.ReadFolder) != 0 )
        res |= ServerV2.Credential.ReadFolder;
      if( (from & Types.Credential.ModifyFolder) != 0 )
        res |= ServerV2.Credential.ModifyFolder;
      if( (from & Types.Credential.ImpersonateUser) != 0 )
        res |= ServerV2.Credential.ImpersonateUser;
      if( (from & Types.Credential.Destroy) != 0 )
        res |= ServerV2.Credential.Destroy;
      if( (from & Types.Credential.ChangeDMSParameters) != 0 )
        res |= ServerV2.Credential.ChangeDMSParameters;
      return res;
    }

    /// <summary>
    /// Type goes through the CredObjectType mapping, so server kinds the client does not know
    /// arrive as Unknown. The other fields are copied unchanged.
    /// </summary>
    public static Types.CredObject ToDMSType( this ServerV2.CredObject from )
    {
      if( from == null )
        return null;
      else
        return new Types.CredObject()
        {
          Id = from.Id,
          Type = from.Type.ToDMSType(),
          Name = from.Name,
          Description = from.Description,
          Login = from.Login,
          ReadOnly = from.ReadOnly,
          SourceName = from.SourceName,
          SourceDisplayName = from.SourceDisplayName
        };
    }

    /// <summary>
    /// One client CredObject per server object, in order. A null sequence gives null.
    /// </summary>
    public static Types.CredObject[] ToDMSArray( this IEnumerable<ServerV2.CredObject> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Type is mapped back by name, with unmatched client kinds sent as Unknown. The rest are
    /// direct copies.
    /// </summary>
    public static ServerV2.CredObject ToRESTType( this Types.CredObject from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.CredObject()
        {
          Id = from.Id,
          Type = from.Type.ToRESTType(),
          Name = from.Name,
          Description = from.Description,
          Login = from.Login,
          ReadOnly = from.ReadOnly,
          SourceName = from.SourceName,
          SourceDisplayName = from.SourceDisplayName
        };
    }

    /// <summary>
    /// Nested conversions: Object through the CredObject converter, and Allowed and Denied through
    /// the Credential array helper. Each of these keeps null as null, so a rule without a deny list
    /// still has a null Denied after conversion.
    /// </summary>
    public static Types.CredRule ToDMSType( this ServerV2.CredRule from )
    {
      if( from == null )
        return null;
      else
        return new Types.CredRule()
        {
          ResourceId = from.ResourceId,
          Object = from.Object.ToDMSType(),
          Allowed = from.Allowed.ToDMSArray(),
          Denied = from.Denied.ToDMSArray(),
          Inherited = from.Inherited,
          Inheritable = from.Inheritable,
          SourceName = from.SourceName,
          SourceDisplayName = from.SourceDisplayName
        };
    }

    /// <summary>
    /// Each client credential passes through ToRESTType, so an exact All stays All and the other
    /// values are rebuilt bit by bit.
    /// </summary>
    public static ServerV2.Credential[] ToServerArray( this IEnumerable<Types.Credential> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Rule lists keep their order, which may matter to the server when it evaluates rules.
    /// </summary>
    public static Types.CredRule[] ToDMSArray( this IEnumerable<ServerV2.CredRule> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Outbound rule list. Each rule, with its nested object and credential arrays, is converted
    /// through ToRESTType.
    /// </summary>
    public static ServerV2.CredRule[] ToServerArray( this IEnumerable<Types.CredRule> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound rule converter. Object, Allowed and Denied are converted, and the
    /// Inherited, Inheritable and source fields are copied.
    /// </summary>
    public static ServerV2.CredRule ToRESTType( this Types.CredRule from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.CredRule()
        {
          ResourceId = from.ResourceId,
          Object = from.Object.ToRESTType(),
          Allowed = from.Allowed.ToServerArray(),
          Denied = from.Denied.ToServerArray(),
          Inherited = from.Inherited,
          Inheritable = from.Inheritable,
          SourceName = from.SourceName,
          SourceDisplayName = from.SourceDisplayName
        };
    }

    /// <summary>
    /// Name, AllowedValue and CurrentValue are copied unchanged. No value is checked against
    /// AllowedValue here.
    /// </summary>
    public static Types.ServerInformationValue ToDMSType( this ServerV2.ServerInformationValue from )
    {
      if( from == null )
        return null;
      else
        return new Types.ServerInformationValue()
        {
          Name = from.Name,
          AllowedValue = from.AllowedValue,
          CurrentValue = from.CurrentValue
        };
    }

    /// <summary>
    /// Element-wise mapping. A null sequence gives null.
    /// </summary>
    public static Types.ServerInformationValue[] ToDMSArray( this IEnumerable<ServerV2.ServerInformationValue> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// The token and its Expires value are copied as received. Nothing here checks whether the
    /// token has expired.
    /// </summary>
    public static Types.ImpersonalisationToken ToDMSType( this ServerV2.ImpersonalisationToken from )
    {
      if( from == null )
        return null;
      else
        return new Types.ImpersonalisationToken()
        {
          Token = from.Token,
          RequesterName = from.RequesterName,
          RequesterDisplayName = from.RequesterDisplayName,
          ApplicationName = from.ApplicationName,
          Expires = from.Expires
        };
    }

    /// <summary>
    /// Element-wise mapping of tokens. A null sequence gives null.
    /// </summary>
    public static Types.ImpersonalisationToken[] ToDMSArray( this IEnumerable<ServerV2.ImpersonalisationToken> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Each SaveRulesInfo is converted with its nested rule list. A null sequence gives null.
    /// </summary>
    public static ServerV2.SaveRulesInfo[] ToServerArray( this IEnumerable<Types.SaveRulesInfo> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Rules goes through the CredRule array helper, but Object is assigned without any converter
    /// call, so both sides must declare it with the same type.
    /// </summary>
    public static ServerV2.SaveRulesInfo ToRESTType( this Types.SaveRulesInfo from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.SaveRulesInfo()
        {
          Object = from.Object,
          Rules = from.Rules.ToServerArray(),
          StopInheritance = from.StopInheritance,
          HideInaccessible = from.HideInaccessible,
          SourceName = from.SourceName,
          SourceDisplayName = from.SourceDisplayName
        };
    }

    /// <summary>
    /// State is nullable on the server side: a missing state stays null through the
    /// null-conditional call instead of defaulting to Known.
    /// </summary>
    public static Types.SavedLogin ToDMSType( this ServerV2.SavedLoginInfo from )
    {
      if( from == null )
        return null;
      else
        return new Types.SavedLogin()
        {
          Id = from.Id,
          DeviceDisplay = from.DeviceDisplay,
          FirstLogin = from.FirstLogin,
          LastLogin = from.LastLogin,
          State = from.State?.ToDMSType()
        };
    }

    /// <summary>
    /// Element-wise mapping. A null sequence gives null.
    /// </summary>
    public static Types.SavedLogin[] ToDMSArray( this IEnumerable<ServerV2.SavedLoginInfo> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( sli => sli.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the saved-login converter. A null State again stays null.
    /// </summary>
    public static ServerV2.SavedLoginInfo ToServerType( this Types.SavedLogin from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.SavedLoginInfo()
        {
          Id = from.Id,
          DeviceDisplay = from.DeviceDisplay,
          FirstLogin = from.FirstLogin,
          LastLogin = from.LastLogin,
          State = from.State?.ToServerType(),
        };
    }

    /// <summary>
    /// Element-wise mapping. A null sequence gives null.
    /// </summary>
    public static ServerV2.SavedLoginInfo[] ToServerArray( this IEnumerable<Types.SavedLogin> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( sl => sl.ToServerType() ).ToArray();
    }

    /// <summary>
    /// The result always includes Known, even when the server value lacks it. AutoLogin and
    /// TrustDevice are added only when HasFlag finds them. Example: server AutoLogin alone becomes
    /// Known|AutoLogin, and a server value of zero becomes Known.
    /// </summary>
    public static Types.SavedLoginState ToDMSType( this ServerV2.SavedLoginState from )
    {
      var res = Types.SavedLoginState.Known;
      if( from.HasFlag( ServerV2.SavedLoginState.AutoLogin ) )
        res |= Types.SavedLoginState.AutoLogin;
      if( from.HasFlag( ServerV2.SavedLoginState.TrustDevice ) )
        res |= Types.SavedLoginState.TrustDevice;
      return res;
    }

    /// <summary>
    /// Outbound mirror. Known is always set and the other two flags are copied when present, so no
    /// other client bits reach the server.
    /// </summary>
    public static ServerV2.SavedLoginState ToServerType( this Types.SavedLoginState from )
    {
      var res = ServerV2.SavedLoginState.Known;
      if( from.HasFlag( Types.SavedLoginState.AutoLogin ) )
        res |= ServerV2.SavedLoginState.AutoLogin;
      if( from.HasFlag( Types.SavedLoginState.TrustDevice ) )
        res |= ServerV2.SavedLoginState.TrustDevice;
      return res;
    }

    /// <summary>
    /// Starts from Unknown and ORs in each named bit found, so a value combining several kinds,
    /// such as Folder|FolderLink, keeps all of them. Bits not in the list are dropped.
    /// </summary>
    public static Types.FileSystemEntryType ToDMSType( this ServerV2.FileSystemEntryType from )
    {
      var res = Types.FileSystemEntryType.Unknown;
      if( (from & ServerV2.FileSystemEntryType.Folder) != 0 )
        res |= Types.FileSystemEntryType.Folder;
      if( (from & ServerV2.FileSystemEntryType.File) != 0 )
        res |= Types.FileSystemEntryType.File;
      if( (from & ServerV2.FileSystemEntryType.FieldGroup) != 0 )
        res |= Types.FileSystemEntryType.FieldGroup;
      if( (from & ServerV2.FileSystemEntryType.Field) != 0 )
        res |= Types.FileSystemEntryType.Field;
      if( (from & ServerV2.FileSystemEntryType.DeletedField) != 0 )
        res |= Types.FileSystemEntryType.DeletedField;
      if( (from & ServerV2.FileSystemEntryType.InternalField) != 0 )
        res |= Types.FileSystemEntryType.InternalField;
      if( (from & ServerV2.FileSystemEntryType.FileLink) != 0 )
        res |= Types.FileSystemEntryType.FileLink;
      if( (from & ServerV2.FileSystemEntryType.FolderLink) != 0 )
        res |= Types.FileSystemEntryType.FolderLink;
      if( (from & ServerV2.FileSystemEntryType.Subfile) != 0 )
        res |= Types.FileSystemEntryType.Subfile;
      if( (from & ServerV2.FileSystemEntryType.DeletedFile) != 0 )
        res |= Types.FileSystemEntryType.DeletedFile;
      return res;
    }

    /// <summary>
    /// Unlike the other flag converters, the result also depends on the connection. Subfile and
    /// DeletedFile are forwarded only when the connection's configuration lacks the NO_SUBFILES
    /// permission. Example: File|Subfile becomes File|Subfile normally, but only File when
    /// HasPermission(NO_SUBFILES) is true.
    /// </summary>
    public static ServerV2.FileSystemEntryType ToRESTType( this Types.FileSystemEntryType from, ServerRESTConnection connection )
    {
      var res = ServerV2.FileSystemEntryType.Unknown;
      if( (from & Types.FileSystemEntryType.Folder) != 0 )
        res |= ServerV2.FileSystemEntryType.Folder;
      if( (from & Types.FileSystemEntryType.File) != 0 )
        res |= ServerV2.FileSystemEntryType.File;
      if( (from & Types.FileSystemEntryType.FieldGroup) != 0 )
        res |= ServerV2.FileSystemEntryType.FieldGroup;
      if( (from & Types.FileSystemEntryType.Field) != 0 )
        res |= ServerV2.FileSystemEntryType.Field;
      if( (from & Types.FileSystemEntryType.DeletedField) != 0 )
        res |= ServerV2.FileSystemEntryType.DeletedField;
      if( (from & Types.FileSystemEntryType.InternalField) != 0 )
        res |= ServerV2.FileSystemEntryType.InternalField;
      if( (from & Types.FileSystemEntryType.FileLink) != 0 )
        res |= ServerV2.FileSystemEntryType.FileLink;
      if( (from & Types.FileSystemEntryType.FolderLink) != 0 )
        res |= ServerV2.FileSystemEntryType.FolderLink;
      // Configuration is read on every call, so the connection and its Configuration must be
      // non-null whenever an entry type is converted for sending.
      if( !connection.Configuration.HasPermission( DMSConnection.NO_SUBFILES ) )
      {
        if( (from & Types.FileSystemEntryType.Subfile) != 0 )
          res |= ServerV2.FileSystemEntryType.Subfile;
        if( (from & Types.FileSystemEntryType.DeletedFile) != 0 )
          res |= ServerV2.FileSystemEntryType.DeletedFile;
      }
      return res;
    }

    /// <summary>
    /// Starts from None and copies each of the six lock flags by name. Unlisted bits are dropped.
    /// </summary>
    public static Types.LockFlags ToDMSType( this ServerV2.LockFlags from )
    {
      var res = Types.LockFlags.None;
      if( (from & ServerV2.LockFlags.SessionLock) != 0 )
        res |= Types.LockFlags.SessionLock;
      if( (from & ServerV2.LockFlags.PermanentLock) != 0 )
        res |= Types.LockFlags.PermanentLock;
      if( (from & ServerV2.LockFlags.OwnLock) != 0 )
        res |= Types.LockFlags.OwnLock;
      if( (from & ServerV2.LockFlags.SameUser) != 0 )
        res |= Types.LockFlags.SameUser;
      if( (from & ServerV2.LockFlags.DropLock) != 0 )
        res |= Types.LockFlags.DropLock;
      if( (from & ServerV2.LockFlags.AllowPartial) != 0 )
        res |= Types.LockFlags.AllowPartial;
      return res;
    }

    /// <summary>
    /// Mirror of the inbound lock-flag converter, with the same six flags and the same None start.
    /// </summary>
    public static ServerV2.LockFlags ToRESTType( this Types.LockFlags from )
    {
      var res = ServerV2.LockFlags.None;
      if( (from & Types.LockFlags.SessionLock) != 0 )
        res |= ServerV2.LockFlags.SessionLock;
      if( (from & Types.LockFlags.PermanentLock) != 0 )
        res |= ServerV2.LockFlags.PermanentLock;
      if( (from & Types.LockFlags.OwnLock) != 0 )
        res |= ServerV2.LockFlags.OwnLock;
      if( (from & Types.LockFlags.SameUser) != 0 )
        res |= ServerV2.LockFlags.SameUser;
      if( (from & Types.LockFlags.DropLock) != 0 )
        res |= ServerV2.LockFlags.DropLock;
      if( (from & Types.LockFlags.AllowPartial) != 0 )
        res |= ServerV2.LockFlags.AllowPartial;
      return res;
    }

    /// <summary>
    /// Only WithExportInfo is translated. Any other client bit is dropped, so a request for other
    /// file options has no effect on the server call.
    /// </summary>
    public static ServerV2.GetFilesFlag ToRESTType( this Types.GetFilesFlag from )
    {
      var res = ServerV2.GetFilesFlag.None;
      if( (from & Types.GetFilesFlag.WithExportInfo) != 0 )
        res |= ServerV2.GetFilesFlag.WithExportInfo;
      return res;
    }

    /// <summary>
    /// Copies ten subfile flags by name. FileAttachment is the bit that the FileDataInfo and
    /// VersionInfo converters later use to split group data into ordinary groups and attachments.
    /// </summary>
    public static Types.SubfileFlags ToDMSType( this ServerV2.SubfileFlags from )
    {
      var res = Types.SubfileFlags.None;
      if( (from & ServerV2.SubfileFlags.HeadVersion) != 0 )
        res |= Types.SubfileFlags.HeadVersion;
      if( (from & ServerV2.SubfileFlags.LastestVersion) != 0 )
        res |= Types.SubfileFlags.LastestVersion;
      if( (from & ServerV2.SubfileFlags.PermissionDenied) != 0 )
        res |= Types.SubfileFlags.PermissionDenied;
      if( (from & ServerV2.SubfileFlags.FileAttachment) != 0 )
        res |= Types.SubfileFlags.FileAttachment;
      if( (from & ServerV2.SubfileFlags.SyncedToWorkingCopy) != 0 )
        res |= Types.SubfileFlags.SyncedToWorkingCopy;
      if( (from & ServerV2.SubfileFlags.PdfDocument) != 0 )
        res |= Types.SubfileFlags.PdfDocument;
      if( (from & ServerV2.SubfileFlags.EInvoicePreview) != 0 )
        res |= Types.SubfileFlags.EInvoicePreview;
      if( (from & ServerV2.SubfileFlags.EInvoiceValidation) != 0 )
        res |= Types.SubfileFlags.EInvoiceValidation;
      if( (from & ServerV2.SubfileFlags.EInvoiceValidationData) != 0 )
        res |= Types.SubfileFlags.EInvoiceValidationData;
      if( (from & ServerV2.SubfileFlags.ZUGFeRD) != 0 )
        res |= Types.SubfileFlags.ZUGFeRD;
      return res;
    }

    /// <summary>
    /// Starts from None and copies the five field flags by name. Other bits are dropped.
    /// </summary>
    public static Types.FieldFlags ToDMSType( this ServerV2.FieldFlags from )
    {
      var res = Types.FieldFlags.None;
      if( (from & ServerV2.FieldFlags.Optional) != 0 )
        res |= Types.FieldFlags.Optional;
      if( (from & ServerV2.FieldFlags.PerVersion) != 0 )
        res |= Types.FieldFlags.PerVersion;
      if( (from & ServerV2.FieldFlags.AlwaysCopy) != 0 )
        res |= Types.FieldFlags.AlwaysCopy;
      if( (from & ServerV2.FieldFlags.RefField) != 0 )
        res |= Types.FieldFlags.RefField;
      if( (from & ServerV2.FieldFlags.RefFilename) != 0 )
        res |= Types.FieldFlags.RefFilename;
      return res;
    }

    /// <summary>
    /// Outbound mirror of the field-flag converter.
    /// </summary>
    public static ServerV2.FieldFlags ToRESTType( this Types.FieldFlags from )
    {
      var res = ServerV2.FieldFlags.None;
      if( (from & Types.FieldFlags.Optional) != 0 )
        res |= ServerV2.FieldFlags.Optional;
      if( (from & Types.FieldFlags.PerVersion) != 0 )
        res |= ServerV2.FieldFlags.PerVersion;
      if( (from & Types.FieldFlags.AlwaysCopy) != 0 )
        res |= ServerV2.FieldFlags.AlwaysCopy;
      if( (from & Types.FieldFlags.RefField) != 0 )
        res |= ServerV2.FieldFlags.RefField;
      if( (from & Types.FieldFlags.RefFilename) != 0 )
        res |= ServerV2.FieldFlags.RefFilename;
      return res;
    }

    /// <summary>
    /// Outbound mirror of the subfile-flag converter. FileAttachment must survive here, because the
    /// merged group list sent to the server relies on it to tell attachments apart.
    /// </summary>
    public static ServerV2.SubfileFlags ToRESTType( this Types.SubfileFlags from )
    {
      var res = ServerV2.SubfileFlags.None;
      if( (from & Types.SubfileFlags.HeadVersion) != 0 )
        res |= ServerV2.SubfileFlags.HeadVersion;
      if( (from & Types.SubfileFlags.LastestVersion) != 0 )
        res |= ServerV2.SubfileFlags.LastestVersion;
      if( (from & Types.SubfileFlags.PermissionDenied) != 0 )
        res |= ServerV2.SubfileFlags.PermissionDenied;
      if( (from & Types.SubfileFlags.FileAttachment) != 0 )
        res |= ServerV2.SubfileFlags.FileAttachment;
      if( (from & Types.SubfileFlags.SyncedToWorkingCopy) != 0 )
        res |= ServerV2.SubfileFlags.SyncedToWorkingCopy;
      if( (from & Types.SubfileFlags.PdfDocument) != 0 )
        res |= ServerV2.SubfileFlags.PdfDocument;
      if( (from & Types.SubfileFlags.EInvoicePreview) != 0 )
        res |= ServerV2.SubfileFlags.EInvoicePreview;
      if( (from & Types.SubfileFlags.EInvoiceValidation) != 0 )
        res |= ServerV2.SubfileFlags.EInvoiceValidation;
      if( (from & Types.SubfileFlags.EInvoiceValidationData) != 0 )
        res |= ServerV2.SubfileFlags.EInvoiceValidationData;
      if( (from & Types.SubfileFlags.ZUGFeRD) != 0 )
        res |= ServerV2.SubfileFlags.ZUGFeRD;
      return res;
    }

    /// <summary>
    /// Only AddToRecentEdits is translated into a server flag. ToRESTValue below gives the raw
    /// client bits instead.
    /// </summary>
    public static ServerV2.FileSystemEditOptions ToRESTType( this Types.FileSystemEditOptions from )
    {
      var res = ServerV2.FileSystemEditOptions.None;
      if( (from & Types.FileSystemEditOptions.AddToRecentEdits) != 0 )
        res |= ServerV2.FileSystemEditOptions.AddToRecentEdits;
      return res;
    }

    /// <summary>
    /// Filled once, on first use of the class, with every declared member of the edit-options enum,
    /// so ToRESTValue does not call Enum.GetValues on each call.
    /// </summary>
    static Types.FileSystemEditOptions[] m_flagValues = (Types.FileSystemEditOptions[])Enum.GetValues( typeof( Types.FileSystemEditOptions ) );

    /// <summary>
    /// Builds an int holding only those bits of from that occur in some declared member, by ORing v
    /// &amp; from for each member v. Example: a value with a declared flag plus a bit that no
    /// member uses gives just the declared flag's bits, and None adds nothing. The number follows
    /// the client enum's own bit layout, not the server enum's.
    /// </summary>
    public static int ToRESTValue( this Types.FileSystemEditOptions from )
    {
      int val = 0;
      foreach( Types.FileSystemEditOptions v in m_flagValues )
      {
        val |= (int)(v & from);
      }
      return val;
    }

    /// <summary>
    /// One-to-one mapping by name. The explicit Unknown case and the default both give Unknown, so
    /// a notification kind the client does not list arrives as Unknown instead of raising an error.
    /// </summary>
    public static Types.NotificationType ToDMSType( this ServerV2.NotificationType from )
    {
      switch( from )
      {
        case ServerV2.NotificationType.CredentialChange:
          return Types.NotificationType.CredentialChange;
        case ServerV2.NotificationType.FavoriteAdded:
          return Types.NotificationType.FavoriteAdded;
        case ServerV2.NotificationType.FavoriteRemoved:
          return Types.NotificationType.FavoriteRemoved;
        case ServerV2.NotificationType.FSEntryAdded:
          return Types.NotificationType.FSEntryAdded;
        case ServerV2.NotificationType.FSEntryChanged:
          return Types.NotificationType.FSEntryChanged;
        case ServerV2.NotificationType.FSEntryLockChanged:
          return Types.NotificationType.FSEntryLockChanged;
        case ServerV2.NotificationType.FSEntryRemoved:
          return Types.NotificationType.FSEntryRemoved;
        case ServerV2.NotificationType.JobError:
          return Types.NotificationType.JobError;
        case ServerV2.NotificationType.JobFinished:
          return Types.NotificationType.JobFinished;
        case ServerV2.NotificationType.JobHalt:
          return Types.NotificationType.JobHalt;
        case ServerV2.NotificationType.JobProgress:
          return Types.NotificationType.JobProgress;
        case ServerV2.NotificationType.JobStarted:
          return Types.NotificationType.JobStarted;
        case ServerV2.NotificationType.KillClient:
          return Types.NotificationType.KillClient;
        case ServerV2.NotificationType.KillSession:
          return Types.NotificationType.KillSession;
        case ServerV2.NotificationType.QueryAdded:
          return Types.NotificationType.QueryAdded;
        case ServerV2.NotificationType.QueryChanged:
          return Types.NotificationType.QueryChanged;
        case ServerV2.NotificationType.QueryRemoved:
          return Types.NotificationType.QueryRemoved;
        case ServerV2.NotificationType.ServerCredentialChange:
          return Types.NotificationType.ServerCredentialChange;
        case ServerV2.NotificationType.DiskQuotaInformation:
          return Types.NotificationType.DiskQuotaInformation;
        case ServerV2.NotificationType.ServerInformation:
          return Types.NotificationType.ServerInformation;
        case ServerV2.NotificationType.Unknown:
          return Types.NotificationType.Unknown;
        default:
          return Types.NotificationType.Unknown;
      }
    }

    /// <summary>
    /// Outbound mirror. An unlisted client value is sent as the server's Unknown.
    /// </summary>
    public static ServerV2.NotificationType ToRESTType( this Types.NotificationType from )
    {
      switch( from )
      {
        case Types.NotificationType.CredentialChange:
          return ServerV2.NotificationType.CredentialChange;
        case Types.NotificationType.FavoriteAdded:
          return ServerV2.NotificationType.FavoriteAdded;
        case Types.NotificationType.FavoriteRemoved:
          return ServerV2.NotificationType.FavoriteRemoved;
        case Types.NotificationType.FSEntryAdded:
          return ServerV2.NotificationType.FSEntryAdded;
        case Types.NotificationType.FSEntryChanged:
          return ServerV2.NotificationType.FSEntryChanged;
        case Types.NotificationType.FSEntryLockChanged:
          return ServerV2.NotificationType.FSEntryLockChanged;
        case Types.NotificationType.FSEntryRemoved:
          return ServerV2.NotificationType.FSEntryRemoved;
        case Types.NotificationType.JobError:
          return ServerV2.NotificationType.JobError;
        case Types.NotificationType.JobFinished:
          return ServerV2.NotificationType.JobFinished;
        case Types.NotificationType.JobHalt:
          return ServerV2.NotificationType.JobHalt;
        case Types.NotificationType.JobProgress:
          return ServerV2.NotificationType.JobProgress;
        case Types.NotificationType.JobStarted:
          return ServerV2.NotificationType.JobStarted;
        case Types.NotificationType.KillClient:
          return ServerV2.NotificationType.KillClient;
        case Types.NotificationType.KillSession:
          return ServerV2.NotificationType.KillSession;
        case Types.NotificationType.QueryAdded:
          return ServerV2.NotificationType.QueryAdded;
        case Types.NotificationType.QueryChanged:
          return ServerV2.NotificationType.QueryChanged;
        case Types.NotificationType.QueryRemoved:
          return ServerV2.NotificationType.QueryRemoved;
        case Types.NotificationType.ServerCredentialChange:
          return ServerV2.NotificationType.ServerCredentialChange;
        case Types.NotificationType.DiskQuotaInformation:
          return ServerV2.NotificationType.DiskQuotaInformation;
        case Types.NotificationType.ServerInformation:
          return ServerV2.NotificationType.ServerInformation;
        case Types.NotificationType.Unknown:
          return ServerV2.NotificationType.Unknown;
        default:
          return ServerV2.NotificationType.Unknown;
      }
    }

    /// <summary>
    /// Type goes through the flag-by-flag entry-type converter, and Lock through the LockInfo
    /// converter, which keeps a null lock as null, so an unlocked entry has Lock null. Ids, names
    /// and counts are copied as they are.
    /// </summary>
    public static Types.FileSystemEntry ToDMSType( this ServerV2.FileSystemEntry from )
    {
      if( from == null )
        return null;
      else
        return new Types.FileSystemEntry()
        {
          Id = from.Id,
          Name = from.Name,
          Parent = from.Parent,
          LinkTo = from.LinkTo,
          Type = from.Type.ToDMSType(),
          Timestamp = from.Timestamp,
          Lock = from.Lock.ToDMSType(),
          NumContainers = from.NumContainers,
          NumChildren = from.NumChildren
        };
    }

    /// <summary>
    /// Element-wise mapping of directory listings, in order. A null sequence gives null.
    /// </summary>
    public static Types.FileSystemEntry[] ToDMSArray( this IEnumerable<ServerV2.FileSystemEntry> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Flags is rebuilt through the lock-flag converter. LockedBy, LockId, the times and LockGroup
    /// are copied as they are.
    /// </summary>
    public static Types.LockInfo ToDMSType( this ServerV2.LockInfo from )
    {
      if( from == null )
        return null;
      else
        return new Types.LockInfo()
        {
          LockedBy = from.LockedBy,
          LockId = from.LockId,
          Flags = from.Flags.ToDMSType(),
          Expires = from.Expires,
          LockTimestamp = from.LockTimestamp,
          LockGroup = from.LockGroup
        };
    }

    /// <summary>
    /// Mirror of the inbound lock converter. Flags goes back through ToRESTType.
    /// </summary>
    public static ServerV2.LockInfo ToRESTType( this Types.LockInfo from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.LockInfo()
        {
          LockedBy = from.LockedBy,
          LockId = from.LockId,
          Flags = from.Flags.ToRESTType(),
          Expires = from.Expires,
          LockTimestamp = from.LockTimestamp,
          LockGroup = from.LockGroup
        };
    }

    /// <summary>
    /// Type and Config are assigned without conversion, so both sides must declare them with the
    /// same types. ReadOnly and ConfigReadOnly are separate flags and are both copied.
    /// </summary>
    public static Types.MetaField ToDMSType( this ServerV2.MetaField from )
    {
      if( from == null )
        return null;
      else
        return new Types.MetaField()
        {
          Id = from.Id,
          Name = from.Name,
          Num = from.Num,
          Type = from.Type,
          Config = from.Config,
          ReadOnly = from.ReadOnly,
          ConfigReadOnly = from.ConfigReadOnly
        };
    }

    /// <summary>
    /// Element-wise mapping of field definitions. A null sequence gives null.
    /// </summary>
    public static Types.MetaField[] ToDMSArray( this IEnumerable<ServerV2.MetaField> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound MetaField converter, with the same seven fields.
    /// </summary>
    public static ServerV2.MetaField ToRESTType( this Types.MetaField from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.MetaField()
        {
          Id = from.Id,
          Name = from.Name,
          Num = from.Num,
          Type = from.Type,
          Config = from.Config,
          ConfigReadOnly = from.ConfigReadOnly,
          ReadOnly = from.ReadOnly
        };
    }

    /// <summary>
    /// Nested pieces are converted each by their own helper: Lock through LockInfo, Fields through
    /// FolderField and Credentials through the Credential array. Configuration is copied through
    /// Clone rather than assigned. The remaining fields, including the audit names and OnBehalfOf
    /// values, are copied unchanged.
    /// </summary>
    public static Types.FolderInfo ToDMSType( this ServerV2.FolderInfo from )
    {
      if( from == null )
        return null;
      else
        return new Types.FolderInfo()
        {
          Name = from.Name,
          Id = from.Id,
          Created = from.Created,
          CreatedBy = from.CreatedBy,
          CreatedOnBehalfOf = from.CreatedOnBehalfOf,
          Modified = from.Modified,
          ModifiedBy = from.ModifiedBy,
          ModifiedOnBehalfOf = from.ModifiedOnBehalfOf,
          StopInheritance = from.StopInheritance,
          Path = from.Path,
          GuidPath = from.GuidPath,
          NumFiles = from.NumFiles,
          NumFolders = from.NumFolders,
          Lock = from.Lock.ToDMSType(),
          Configuration = from.Configuration.Clone(),
          Fields = from.Fields.ToDMSArray(),
          Credentials = from.Credentials.ToDMSArray(),
          AutomaticOCR = from.AutomaticOCR,
          CreateVersionCreate = from.CreateVersionCreate,
          CreateVersionCheckin = from.CreateVersionCheckin,
          HideInaccessible = from.HideInaccessible
        };
    }
    /// <summary>
    /// Element-wise mapping of folder infos. A null sequence gives null.
    /// </summary>
    public static Types.FolderInfo[] ToDMSArray( this IEnumerable<ServerV2.FolderInfo> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Converts a folder back to the server shape. Lock and Fields are converted and Configuration
    /// is copied through Clone. Credentials is not among the assigned fields.
    /// </summary>
    public static ServerV2.FolderInfo ToRESTType( this Types.FolderInfo from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.FolderInfo()
        {
          Name = from.Name,
          Id = from.Id,
          Created = from.Created,
          CreatedBy = from.CreatedBy,
          Modified = from.Modified,
          ModifiedBy = from.ModifiedBy,
          StopInheritance = from.StopInheritance,
          Path = from.Path,
          GuidPath = from.GuidPath,
          NumFiles = from.NumFiles,
          NumFolders = from.NumFolders,
          Lock = from.Lock.ToRESTType(),
          CreatedOnBehalfOf = from.CreatedOnBehalfOf,
          ModifiedOnBehalfOf = from.ModifiedOnBehalfOf,
          Fields = from.Fields.ToServerArray(),
          Configuration = from.Configuration.Clone(),
          AutomaticOCR = from.AutomaticOCR,
          CreateVersionCreate = from.CreateVersionCreate,
          CreateVersionCheckin = from.CreateVersionCheckin,
          HideInaccessible = from.HideInaccessible
        };
    }

    /// <summary>
    /// The server's StandardValue is exposed as DefaultValue on the client, and the outbound
    /// converter maps it back the same way. Flags goes through the field-flag converter.
    /// </summary>
    public static Types.FolderField ToDMSType( this ServerV2.FolderField from )
    {
      if( from == null )
        return null;
      else
        return new Types.FolderField()
        {
          FolderId = from.FolderId,
          Position = from.Position,
          FieldId = from.FieldId,
          DefaultValue = from.StandardValue,
          Flags = from.Flags.ToDMSType()
        };
    }

    /// <summary>
    /// Element-wise mapping of folder fields. A null sequence gives null.
    /// </summary>
    public static Types.FolderField[] ToDMSArray( this IEnumerable<ServerV2.FolderField> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Element-wise mapping of folder fields to the server. A null sequence gives null.
    /// </summary>
    public static ServerV2.FolderField[] ToServerArray( this IEnumerable<Types.FolderField> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Outbound folder field. DefaultValue is written to StandardValue, and Flags is converted by
    /// name.
    /// </summary>
    public static ServerV2.FolderField ToRESTType( this Types.FolderField from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.FolderField()
        {
          FolderId = from.FolderId,
          Position = from.Position,
          FieldId = from.FieldId,
          StandardValue = from.DefaultValue,
          Flags = from.Flags.ToRESTType()
        };
    }

    /// <summary>
    /// Element-wise mapping of file infos. A null sequence gives null.
    /// </summary>
    public static Types.FileDataInfo[] ToDMSArray( this IEnumerable<ServerV2.FileDataInfo> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// The server sends one GroupData list. Here it is split by the FileAttachment flag into
    /// GroupData, entries without the flag, and AttachmentData, entries with it. Each part keeps
    /// its own order, and a null server list gives two empty arrays rather than null. BinaryVersion
    /// is never null afterwards: null or empty becomes the empty string. Example: a server list [A
    /// attachment, B, C attachment] gives GroupData [B] and AttachmentData [A, C].
    /// </summary>
    public static Types.FileDataInfo ToDMSType( this ServerV2.FileDataInfo from )
    {
      if( from == null )
        return null;
      else
        return new Types.FileDataInfo()
        {
          Archived = from.Archived,
          ArchivedBy = from.ArchivedBy,
          ArchivedOnBehalfOf = from.ArchivedOnBehalfOf,
          Created = from.Created,
          CreatedBy = from.CreatedBy,
          CreatedOnBehalfOf = from.CreatedOnBehalfOf,
          AdditionalInformation = from.AdditionalInformation,
          ExpirationDate = from.ExpirationDate,
          FieldData = from.FieldData.ToDMSArray(),
          GroupData = (from.GroupData?.Where( f => ( f.Flags & ServerV2.SubfileFlags.FileAttachment ) == 0 ).ToDMSArray() ?? new Types.GroupData[0]),
          AttachmentData = (from.GroupData?.Where( f => ( f.Flags & ServerV2.SubfileFlags.FileAttachment ) != 0 ).ToDMSArray() ?? new Types.GroupData[0]),
          GuidPath = from.GuidPath,
          Hash = from.Hash,
          Id = from.Id,
          Lock = from.Lock.ToDMSType(),
          MaxVersion = from.MaxVersion,
          Modified = from.Modified,
          ModifiedBy = from.ModifiedBy,
          ModifiedOnBehalfOf = from.ModifiedOnBehalfOf,
          Imported = from.Imported,
          ImportedBy = from.ImportedBy,
          ImportedOnBehalfOf = from.ImportedOnBehalfOf,
          Name = from.Name,
          Path = from.Path,
          Size = from.Size,
          OnLastVersion = from.OnLastVersion,
          BinaryVersion = String.IsNullOrEmpty( from.BinaryVersion ) ? "" : from.BinaryVersion,
          AccessDenied = from.AccessDenied,
          Credentials = from.Credentials.ToDMSArray()
        };
    }

    /// <summary>
    /// GroupData and AttachmentData are merged back through ToGroupDataServerArray, groups first
    /// and attachments after. Following the earlier example, [B] and [A, C] go back as [B, A, C],
    /// so a round trip keeps the members but can change their order. BinaryVersion is again
    /// normalised to the empty string when null or empty.
    /// </summary>
    public static ServerV2.FileDataInfo ToRESTType( this Types.FileDataInfo from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.FileDataInfo()
        {
          Archived = from.Archived,
          ArchivedBy = from.ArchivedBy,
          Created = from.Created,
          AdditionalInformation = from.AdditionalInformation,
          CreatedBy = from.CreatedBy,
          ExpirationDate = from.ExpirationDate,
          FieldData = from.FieldData.ToServerArray(),
          GroupData = ToGroupDataServerArray( from.GroupData, from.AttachmentData ),
          GuidPath = from.GuidPath,
          Hash = from.Hash,
          Id = from.Id,
          Lock = from.Lock.ToRESTType(),
          MaxVersion = from.MaxVersion,
          Modified = from.Modified,
          ModifiedBy = from.ModifiedBy,
          Name = from.Name,
          Path = from.Path,
          Size = from.Size,
          ArchivedOnBehalfOf = from.ArchivedOnBehalfOf,
          CreatedOnBehalfOf = from.CreatedOnBehalfOf,
          ModifiedOnBehalfOf = from.ModifiedOnBehalfOf,
          OnLastVersion = from.OnLastVersion,
          AccessDenied = from.AccessDenied,
          BinaryVersion = String.IsNullOrEmpty( from.BinaryVersion ) ? "" : from.BinaryVersion
        };
    }

    /// <summary>
    /// Splits GroupData by FileAttachment in the same way as the file converter, with empty arrays
    /// for a null list. BinaryVersion falls back to Version when the server leaves it null or
    /// empty. Example: Version "3" and BinaryVersion "" give BinaryVersion "3".
    /// </summary>
    public static Types.VersionInfo ToDMSType( this ServerV2.VersionInfo from )
    {
      if( from == null )
        return null;
      else
        return new Types.VersionInfo()
        {
          Id = from.Id,
          Version = from.Version,
          Created = from.Created,
          CreatedBy = from.CreatedBy,
          CreatedOnBehalfOf = from.CreatedOnBehalfOf,
          Size = from.Size,
          FieldData = from.FieldData.ToDMSArray(),
          GroupData = from.GroupData?.Where( f => ( f.Flags & ServerV2.SubfileFlags.FileAttachment ) == 0 ).ToDMSArray() ?? new Types.GroupData[0],
          AttachmentData = from.GroupData?.Where( f => ( f.Flags & ServerV2.SubfileFlags.FileAttachment ) != 0 ).ToDMSArray() ?? new Types.GroupData[0],
          Hash = from.Hash,
          BinaryVersion = string.IsNullOrEmpty( from.BinaryVersion ) ? from.Version : from.BinaryVersion
        };
    }

    /// <summary>
    /// Merges groups and attachments back into one list, groups first. BinaryVersion gets the same
    /// Version fallback, so the server never receives an empty BinaryVersion when Version is set.
    /// </summary>
    public static ServerV2.VersionInfo ToRESTType( this Types.VersionInfo from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.VersionInfo()
        {
          Id = from.Id,
          Version = from.Version,
          Created = from.Created,
          CreatedBy = from.CreatedBy,
          Size = from.Size,
          FieldData = from.FieldData.ToServerArray(),
          GroupData = ToGroupDataServerArray( from.GroupData, from.AttachmentData ),
          Hash = from.Hash,
          BinaryVersion = string.IsNullOrEmpty( from.BinaryVersion ) ? from.Version : from.BinaryVersion,
          CreatedOnBehalfOf = from.CreatedOnBehalfOf
        };
    }

    /// <summary>
    /// Element-wise mapping of versions. A null sequence gives null.
    /// </summary>
    public static Types.VersionInfo[] ToDMSArray( this IEnumerable<ServerV2.VersionInfo> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Element-wise mapping of field values. A null sequence gives null.
    /// </summary>
    public static Types.FieldData[] ToDMSArray( this IEnumerable<ServerV2.FieldData> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Data is assigned without conversion, so its type is the same on both sides. FileId, Version
    /// and FieldId identify which field value of which file version this is.
    /// </summary>
    public static Types.FieldData ToDMSType( this ServerV2.FieldData from )
    {
      if( from == null )
        return null;
      else
        return new Types.FieldData()
        {
          FileId = from.FileId,
          Version = from.Version,
          FieldId = from.FieldId,
          Data = from.Data
        };
    }

    /// <summary>
    /// Outbound field values, element by element. A null sequence gives null.
    /// </summary>
    public static ServerV2.FieldData[] ToServerArray( this IEnumerable<Types.FieldData> from )
    {
      if( from == null )
        return null;
      else return from.Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound field-data converter, with the same four fields.
    /// </summary>
    public static ServerV2.FieldData ToRESTType( this Types.FieldData from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.FieldData()
        {
          FileId = from.FileId,
          Version = from.Version,
          FieldId = from.FieldId,
          Data = from.Data
        };
    }

    /// <summary>
    /// Flags goes through the subfile-flag converter, and that flag set is what the file and
    /// version converters use to sort entries. The deletion fields and LastName are copied as they
    /// are.
    /// </summary>
    public static Types.GroupData ToDMSType( this ServerV2.GroupData from )
    {
      if( from == null )
        return null;
      else
        return new Types.GroupData()
        {
          FileId = from.FileId,
          Version = from.Version,
          SubfileId = from.SubfileId,
          SubfileVersion = from.SubfileVersion,
          Deleted = from.Deleted,
          DeletedBy = from.DeletedBy,
          DeletedOnBehalfOf = from.DeletedOnBehalfOf,
          LastName = from.LastName,
          Flags = from.Flags.ToDMSType()
        };
    }

    /// <summary>
    /// Element-wise mapping. The file and version converters call this on each filtered half of the
    /// server's group list.
    /// </summary>
    public static Types.GroupData[] ToDMSArray( this IEnumerable<ServerV2.GroupData> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound group converter. The FileAttachment bit in Flags is kept, so the
    /// server can tell attachments apart in the merged list.
    /// </summary>
    public static ServerV2.GroupData ToRESTType( this Types.GroupData from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.GroupData()
        {
          FileId = from.FileId,
          Version = from.Version,
          SubfileId = from.SubfileId,
          SubfileVersion = from.SubfileVersion,
          Deleted = from.Deleted,
          DeletedBy = from.DeletedBy,
          LastName = from.LastName,
          Flags = from.Flags.ToRESTType(),
          DeletedOnBehalfOf = from.DeletedOnBehalfOf
        };
    }

    /// <summary>
    /// Joins the two client lists into the one list the server expects. Both null gives null, one
    /// null gives the other converted, and otherwise from1 comes before from2. Example: from1 [B]
    /// and from2 [A, C] give [B, A, C]. An empty list is not null, so two empty lists give an empty
    /// array, not null.
    /// </summary>
    public static ServerV2.GroupData[] ToGroupDataServerArray( IEnumerable<Types.GroupData> from1, IEnumerable<Types.GroupData> from2 )
    {
      if( from1 == null && from2 == null )
        return null;
      if( from1 == null )
        return from2.Select( o => o.ToRESTType() ).ToArray();
      if( from2 == null )
        return from1.Select( o => o.ToRESTType() ).ToArray();
      return from1.Concat( from2 ).Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Built by assignment instead of an initializer so that Parameters can be chosen by branch.
    /// Parameters is never null on the client result.
    /// </summary>
    public static Types.QueryEntry ToDMSType( this ServerV2.QueryEntry from )
    {
      if( from == null )
        return null;

      Types.QueryEntry res = new Types.QueryEntry();
      res.QueryID = from.QueryID;
      res.Name = from.Name;
      res.Description = from.Description;
      res.UserId = from.UserId;
      res.Query = from.Query;
      // Copies the parameter pairs into a new dictionary. A null server map becomes an empty
      // dictionary, so client code can enumerate it without a null check.
      if( from.Parameters != null )
        res.Parameters = from.Parameters.ToDictionary( key => key.Key, value => value.Value );
      else
        res.Parameters = new Dictionary<string, string>();
      return res;
    }

    /// <summary>
    /// Element-wise mapping of saved queries. A null sequence gives null.
    /// </summary>
    public static Types.QueryEntry[] ToDMSArray( this IEnumerable<ServerV2.QueryEntry> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound query converter. The one asymmetry is in Parameters, which is only set
    /// when the client has a dictionary.
    /// </summary>
    public static ServerV2.QueryEntry ToRESTType( this Types.QueryEntry from )
    {
      if( from == null )
        return null;

      ServerV2.QueryEntry res = new ServerV2.QueryEntry();
      res.QueryID = from.QueryID;
      res.Name = from.Name;
      res.Description = from.Description;
      res.UserId = from.UserId;
      res.Query = from.Query;
      // A null client dictionary leaves the server object's Parameters at whatever value its
      // constructor gives it; otherwise a copy is sent, so later edits to the client dictionary do
      // not change the outgoing object.
      if( from.Parameters != null )
        res.Parameters = from.Parameters.Clone();
      return res;
    }

    /// <summary>
    /// Makes a new dictionary holding the same key-value pairs, and returns null for null. Keys and
    /// values are strings, so nothing is shared between the copy and the source. ToDictionary uses
    /// the default comparer, so a source built with a case-insensitive comparer becomes
    /// case-sensitive.
    /// </summary>
    public static Dictionary<string, string> Clone( this Dictionary<string, string> from )
    {
      if( from == null )
        return null;

      return from.ToDictionary( o => o.Key, o => o.Value );
    }

    /// <summary>
    /// Builds a new server object per custom id with the three fields copied. It works on arrays,
    /// not sequences, and a null array gives null.
    /// </summary>
    public static ServerV2.UserManagementCustomId[] ToServerArray( this Types.UserManagementCustomId[] from )
    {
      if( from == null )
        return null;
      return from.Select( id => new ServerV2.UserManagementCustomId() { Id = id.Id, SourceName = id.SourceName, SourceDisplayName = id.SourceDisplayName } ).ToArray();
    }

    /// <summary>
    /// Inbound mirror: one client custom id per server entry, with the same three fields.
    /// </summary>
    public static Types.UserManagementCustomId[] ToDMSArray( this ServerV2.UserManagementCustomId[] from )
    {
      if( from == null )
        return null;
      return from.Select( id => new Types.UserManagementCustomId() { Id = id.Id, SourceName = id.SourceName, SourceDisplayName = id.SourceDisplayName } ).ToArray();
    }

    /// <summary>
    /// Type is mapped by name, with unknown kinds becoming Unknown. Values is copied through Clone,
    /// so the client notification does not share that collection with the server object.
    /// </summary>
    public static Types.Notification ToDMSType( this ServerV2.Notification from )
    {
      if( from == null )
        return null;
      else
        return new Types.Notification()
        {
          Type = from.Type.ToDMSType(),
          Values = from.Values.Clone()
        };
    }

    /// <summary>
    /// Element-wise mapping of notifications. A null sequence gives null.
    /// </summary>
    public static Types.Notification[] ToDMSArray( this IEnumerable<ServerV2.Notification> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// ArchiveTimespans is null-tolerant through its array helper, but Configuration is copied with
    /// ToDictionary directly, so the server configuration must carry a non-null Configuration map.
    /// DisplayedVersionFields, DefaultVersionIncrement and Permissions are assigned unchanged.
    /// </summary>
    public static Types.ConnectionConfiguration ToDMSType( this ServerV2.ServerConfiguration from )
    {
      if( from == null )
        return null;
      else
        return new Types.ConnectionConfiguration()
        {
          DisplayedVersionFields = from.DisplayedVersionFields,
          DefaultVersionIncrement = from.DefaultVersionIncrement,
          Permissions = from.Permissions,
          ArchiveTimespans = from.ArchiveTimespans.ToDMSArray(),
          Configuration = from.Configuration.ToDictionary( k => k.Key, v => v.Value )
        };
    }
    /// <summary>
    /// Element-wise mapping of archive timespans. A null sequence gives null.
    /// </summary>
    public static Types.ArchiveTimespan[] ToDMSArray( this IEnumerable<ServerV2.ArchiveTimespan> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Days, Months and Years are copied as separate parts and are not combined into one span here.
    /// Name labels the entry.
    /// </summary>
    public static Types.ArchiveTimespan ToDMSType( this ServerV2.ArchiveTimespan from )
    {
      if( from == null )
        return null;
      else
        return new Types.ArchiveTimespan()
        {
          Days = from.Days,
          Months = from.Months,
          Name = from.Name,
          Years = from.Years,
        };
    }

    /// <summary>
    /// Element-wise mapping of archive timespans to the server. A null sequence gives null.
    /// </summary>
    public static ServerV2.ArchiveTimespan[] ToRESTArray( this IEnumerable<Types.ArchiveTimespan> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToRESTType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound timespan converter, with the same four fields.
    /// </summary>
    public static ServerV2.ArchiveTimespan ToRESTType( this Types.ArchiveTimespan from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.ArchiveTimespan()
        {
          Days = from.Days,
          Months = from.Months,
          Name = from.Name,
          Years = from.Years,
        };
    }

    /// <summary>
    /// EntityAttributes is copied through Clone and CustomIds through the array helper. Password is
    /// copied like every other field, so whatever the client object holds is sent. Locked is
    /// assigned directly here, while the inbound direction turns a missing value into false.
    /// </summary>
    public static ServerV2.UserManagementUser ToRESTType( this Types.UserManagementUser from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.UserManagementUser()
        {
          EntityAttributes = from.EntityAttributes.Clone(),
          CustomIds = from.CustomIds.ToServerArray(),
          Description = from.Description,
          DisplayName = from.DisplayName,
          Enabled = from.Enabled,
          Expires = from.Expires,
          Forename = from.Forename,
          Id = from.Id,
          Name = from.Name,
          ParentGroups = from.ParentGroups,
          Password = from.Password,
          PasswordChangeDenied = from.PasswordChangeDenied,
          PasswordChangeForced = from.PasswordChangeForced,
          PasswordPolicyName = from.PasswordPolicyName,
          Surname = from.Surname,
          Locked = from.Locked
        };
    }

    /// <summary>
    /// EntityAttributes is copied through Clone and CustomIds through the array helper.
    /// ChildGroups, ChildUsers and ParentGroups are assigned without conversion.
    /// </summary>
    public static ServerV2.UserManagementGroup ToRESTType( this Types.UserManagementGroup from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.UserManagementGroup()
        {
          EntityAttributes = from.EntityAttributes.Clone(),
          CustomIds = from.CustomIds.ToServerArray(),
          ChildGroups = from.ChildGroups,
          ChildUsers = from.ChildUsers,
          Description = from.Description,
          Id = from.Id,
          Name = from.Name,
          ParentGroups = from.ParentGroups
        };
    }

    /// <summary>
    /// Every policy limit is copied unchanged, so the names on both sides must match exactly,
    /// including CompareUserDataLenth and MaxFailedAttemps as declared.
    /// </summary>
    public static ServerV2.UserManagementPasswordPolicy ToRESTType( this Types.UserManagementPasswordPolicy from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.UserManagementPasswordPolicy()
        {
          CompareDictionaryLength = from.CompareDictionaryLength,
          CompareLastPasswords = from.CompareLastPasswords,
          CompareUserDataLenth = from.CompareUserDataLenth,
          Description = from.Description,
          LockoutDuration = from.LockoutDuration,
          LockoutObservationWindow = from.LockoutObservationWindow,
          MaxFailedAttemps = from.MaxFailedAttemps,
          MaxLength = from.MaxLength,
          MaxLifetime = from.MaxLifetime,
          MinCharTypes = from.MinCharTypes,
          MinLength = from.MinLength,
          MinLifetime = from.MinLifetime,
          Name = from.Name
        };
    }

    /// <summary>
    /// Mirror of the outbound user converter, except for Locked: the server value may be null, and
    /// the client receives false in that case.
    /// </summary>
    public static Types.UserManagementUser ToDMSType( this ServerV2.UserManagementUser from )
    {
      if( from == null )
        return null;
      else
        return new Types.UserManagementUser()
        {
          EntityAttributes = from.EntityAttributes.Clone(),
          CustomIds = from.CustomIds.ToDMSArray(),
          Description = from.Description,
          DisplayName = from.DisplayName,
          Enabled = from.Enabled,
          Expires = from.Expires,
          Forename = from.Forename,
          Id = from.Id,
          Name = from.Name,
          ParentGroups = from.ParentGroups,
          Password = from.Password,
          PasswordChangeDenied = from.PasswordChangeDenied,
          PasswordChangeForced = from.PasswordChangeForced,
          PasswordPolicyName = from.PasswordPolicyName,
          Surname = from.Surname,
          Locked = from.Locked ?? false
        };
    }

    /// <summary>
    /// Mirror of the outbound group converter. Clone and the custom-id helper give the client its
    /// own collections.
    /// </summary>
    public static Types.UserManagementGroup ToDMSType( this ServerV2.UserManagementGroup from )
    {
      if( from == null )
        return null;
      else
        return new Types.UserManagementGroup()
        {
          EntityAttributes = from.EntityAttributes.Clone(),
          CustomIds = from.CustomIds.ToDMSArray(),
          ChildGroups = from.ChildGroups,
          ChildUsers = from.ChildUsers,
          Description = from.Description,
          Id = from.Id,
          Name = from.Name,
          ParentGroups = from.ParentGroups
        };
    }

    /// <summary>
    /// Inbound mirror of the password-policy converter, with the same thirteen fields.
    /// </summary>
    public static Types.UserManagementPasswordPolicy ToDMSType( this ServerV2.UserManagementPasswordPolicy from )
    {
      if( from == null )
        return null;
      else
        return new Types.UserManagementPasswordPolicy()
        {
          CompareDictionaryLength = from.CompareDictionaryLength,
          CompareLastPasswords = from.CompareLastPasswords,
          CompareUserDataLenth = from.CompareUserDataLenth,
          Description = from.Description,
          LockoutDuration = from.LockoutDuration,
          LockoutObservationWindow = from.LockoutObservationWindow,
          MaxFailedAttemps = from.MaxFailedAttemps,
          MaxLength = from.MaxLength,
          MaxLifetime = from.MaxLifetime,
          MinCharTypes = from.MinCharTypes,
          MinLength = from.MinLength,
          MinLifetime = from.MinLifetime,
          Name = from.Name
        };
    }

    /// <summary>
    /// Unlike most converters here, there is no null check on from, so it must not be null. A null
    /// Version gives a null client Version, and Highlights is set only when the server sent a
    /// highlight map; otherwise it keeps the result's default.
    /// </summary>
    public static Types.SearchFileVersionResult ToDMSType( this ServerV2.FileVersionQueryResult from )
    {
      Types.SearchFileVersionResult res = new Types.SearchFileVersionResult();
      res.Version = from.Version != null ? from.Version.ToDMSType() : null;
      // Fill in highlight info if possible
      if( from.Highlight != null )
        res.Highlights = from.Highlight.ToDictionary( key => key.Key, value => value.Value );
      return res;
    }

    /// <summary>
    /// Works on arrays. Each element goes through the converter above, which does not accept null
    /// elements.
    /// </summary>
    public static Types.SearchFileVersionResult[] ToDMSArray( this ServerV2.FileVersionQueryResult[] from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// No null check on from. File goes through the FileDataInfo converter, which splits its groups
    /// and attachments. Versions goes through the array helper, so a null version list stays null.
    /// </summary>
    public static Types.SearchFileResult ToDMSType( this ServerV2.FileQueryResult from )
    {
      return new Types.SearchFileResult()
      {
        File = from.File.ToDMSType(),
        Versions = from.Versions.ToDMSArray()
      };
    }

    /// <summary>
    /// Array-to-array mapping of file search hits. A null array gives null.
    /// </summary>
    public static Types.SearchFileResult[] ToDMSArray( this ServerV2.FileQueryResult[] from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Element-wise mapping of groups. A null sequence gives null.
    /// </summary>
    public static Types.UserManagementGroup[] ToDMSArray( this IEnumerable<ServerV2.UserManagementGroup> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }
    /// <summary>
    /// Element-wise mapping of users; each gets the Locked default of false. A null sequence gives
    /// null.
    /// </summary>
    public static Types.UserManagementUser[] ToDMSArray( this IEnumerable<ServerV2.UserManagementUser> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }
    /// <summary>
    /// Element-wise mapping of password policies. A null sequence gives null.
    /// </summary>
    public static Types.UserManagementPasswordPolicy[] ToDMSArray( this IEnumerable<ServerV2.UserManagementPasswordPolicy> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Key, PlugIn and Value are copied unchanged. Value is not parsed here.
    /// </summary>
    public static Types.PluginConfiguration ToDMSType( this ServerV2.PluginConfiguration from )
    {
      if( from == null )
        return null;
      else
        return new Types.PluginConfiguration()
        {
          Key = from.Key,
          PlugIn = from.PlugIn,
          Value = from.Value
        };
    }
    /// <summary>
    /// Element-wise mapping of plugin settings. A null sequence gives null.
    /// </summary>
    public static Types.PluginConfiguration[] ToDMSArray( this IEnumerable<ServerV2.PluginConfiguration> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( o => o.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Returns the display path, the GUID-based path and the id together, so a caller can show one
    /// and look up the other.
    /// </summary>
    public static Types.PathResult ToDMSType( this ServerV2.PathResult from )
    {
      if( from == null )
        return null;
      else
        return new Types.PathResult()
        {
          DisplayPath = from.DisplayPath,
          GuidPath = from.GuidPath,
          Id = from.Id
        };
    }

    /// <summary>
    /// Maps each named login outcome by name. Any server value not listed maps to InternalError,
    /// not to an Unknown member, so a new server outcome shows up to the client as an internal
    /// error.
    /// </summary>
    public static Types.LoginResultType ToDMSType( this ServerV2.LoginResultType type )
    {
      switch( type )
      {
        case ServerV2.LoginResultType.Ok:
          return Types.LoginResultType.Ok;
        case ServerV2.LoginResultType.InvalidClientVersion:
          return Types.LoginResultType.InvalidClientVersion;
        case ServerV2.LoginResultType.InternalError:
          return Types.LoginResultType.InternalError;
        case ServerV2.LoginResultType.WrongUsernameOrPassword:
          return Types.LoginResultType.WrongUsernameOrPassword;
        case ServerV2.LoginResultType.PasswordExpired:
          return Types.LoginResultType.PasswordExpired;
        case ServerV2.LoginResultType.AccountDisabled:
          return Types.LoginResultType.AccountDisabled;
        case ServerV2.LoginResultType.LockedTemporarily:
          return Types.LoginResultType.LockedTemporarily;
        case ServerV2.LoginResultType.MustChangePassword:
          return Types.LoginResultType.MustChangePassword;
        case ServerV2.LoginResultType.ChangeTooSoon:
          return Types.LoginResultType.ChangeTooSoon;
        case ServerV2.LoginResultType.PasswordTooShort:
          return Types.LoginResultType.PasswordTooShort;
        case ServerV2.LoginResultType.PasswordTooLong:
          return Types.LoginResultType.PasswordTooLong;
        case ServerV2.LoginResultType.TooLessCharTypes:
          return Types.LoginResultType.TooLessCharTypes;
        case ServerV2.LoginResultType.ContainsUserData:
          return Types.LoginResultType.ContainsUserData;
        case ServerV2.LoginResultType.ContainsDictionaryWord:
          return Types.LoginResultType.ContainsDictionaryWord;
        case ServerV2.LoginResultType.RecentlyUsed:
          return Types.LoginResultType.RecentlyUsed;
        case ServerV2.LoginResultType.MaxSessionsExceeded:
          return Types.LoginResultType.MaxSessionsExceeded;
        case ServerV2.LoginResultType.MaxSessionsExceededCanKill:
          return Types.LoginResultType.MaxSessionsExceededCanKill;
        case ServerV2.LoginResultType.MaxSessionsPerUserExceeded:
          return Types.LoginResultType.MaxSessionsPerUserExceeded;
        case ServerV2.LoginResultType.MaxKnownUsersExceeded:
          return Types.LoginResultType.MaxKnownUsersExceeded;
        case ServerV2.LoginResultType.SessionMaxReachedKillPossible:
          return Types.LoginResultType.SessionMaxReachedKillPossible;
        case ServerV2.LoginResultType.AccountExpired:
          return Types.LoginResultType.AccountExpired;
        case ServerV2.LoginResultType.PasswordChangeDenied:
          return Types.LoginResultType.PasswordChangeDenied;
        case ServerV2.LoginResultType.AuthentificationRequired:
          return Types.LoginResultType.AuthentificationRequired;
        case ServerV2.LoginResultType.InvalidCredentials:
          return Types.LoginResultType.InvalidCredentials;
        case ServerV2.LoginResultType.PermissionDenied:
          return Types.LoginResultType.PermissionDenied;
        case ServerV2.LoginResultType.InvalidAPIKey:
          return Types.LoginResultType.InvalidAPIKey;
        case ServerV2.LoginResultType.InvalidAPIKeyChallenge:
          return Types.LoginResultType.InvalidAPIKeyChallenge;
        case ServerV2.LoginResultType.CanCreateUser:
          return Types.LoginResultType.CanCreateUser;
        case ServerV2.LoginResultType.SecondFactorRequired:
          return Types.LoginResultType.SecondFactorRequired;
        case ServerV2.LoginResultType.InitSecondFactor:
          return Types.LoginResultType.InitSecondFactor;
        case ServerV2.LoginResultType.InvalidSecondFactor:
          return Types.LoginResultType.InvalidSecondFactor;
        case ServerV2.LoginResultType.UnsupportedServerVersion:
          return Types.LoginResultType.UnsupportedServerVersion;
        // Fallback for unlisted outcomes. Add a case above when the server gains a login result
        // the client should see as itself.
        default:
          return Types.LoginResultType.InternalError;
      }
    }

    /// <summary>
    /// SmtpConfigurations goes through the null-tolerant array helper, and AdditionalData is copied
    /// through Clone.
    /// </summary>
    public static Types.MailConnectionConfiguration ToDMSType( this ServerV2.MailConfiguration from )
    {
      if( from == null )
        return null;
      else
      {
        return new Types.MailConnectionConfiguration()
        {
          SmtpConnectionConfigurations = from.SmtpConfigurations.ToDMSArray(),
          AdditionalData = from.AdditionalData.Clone()
        };
      }
    }

    /// <summary>
    /// The SMTP list is mapped with Select directly rather than through ToServerArray, so
    /// SmtpConnectionConfigurations must be non-null here, even though a null element would still
    /// become null.
    /// </summary>
    public static ServerV2.MailConfiguration ToServerType( this Types.MailConnectionConfiguration from )
    {
      if( from == null )
        return null;
      else
      {
        return new ServerV2.MailConfiguration()
        {
          SmtpConfigurations = from.SmtpConnectionConfigurations.Select( sc => sc.ToServerType() ).ToArray(),
          AdditionalData = from.AdditionalData.Clone()
        };
      }
    }

    /// <summary>
    /// Element-wise mapping of SMTP configurations. A null sequence gives null.
    /// </summary>
    public static Types.SmtpConnectionConfiguration[] ToDMSArray( this IEnumerable<ServerV2.SmtpConfiguration> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( sc => sc.ToDMSType() ).ToArray();
    }

    /// <summary>
    /// Each nested part (server, user, OAuth, S/MIME) has its own null-tolerant converter, so a
    /// configuration can leave any of them null and they stay null on the client.
    /// </summary>
    public static Types.SmtpConnectionConfiguration ToDMSType( this ServerV2.SmtpConfiguration from )
    {
      if( from == null )
        return null;
      else
        return new Types.SmtpConnectionConfiguration()
        {
          DisplayName = from.DisplayName,
          Name = from.Name,
          IsPreset = from.IsPreset,
          Server = from.Server.ToDMSType(),
          User = from.User.ToDMSType(),
          OAuth = from.OAuth.ToDMSType(),
          SMime = from.SMime.ToDMSType()
        };
    }

    /// <summary>
    /// Element-wise mapping of SMTP configurations to the server. A null sequence gives null.
    /// </summary>
    public static ServerV2.SmtpConfiguration[] ToServerArray( this IEnumerable<Types.SmtpConnectionConfiguration> from )
    {
      if( from == null )
        return null;
      else
        return from.Select( sc => sc.ToServerType() ).ToArray();
    }

    /// <summary>
    /// Mirror of the inbound SMTP converter. Each nested part goes through its ToServerType, and
    /// null parts stay null.
    /// </summary>
    public static ServerV2.SmtpConfiguration ToServerType( this Types.SmtpConnectionConfiguration from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.SmtpConfiguration()
        {
          DisplayName = from.DisplayName,
          Name = from.Name,
          IsPreset = from.IsPreset,
          Server = from.Server.ToServerType(),
          User = from.User.ToServerType(),
          OAuth = from.OAuth.ToServerType(),
          SMime = from.SMime.ToServerType()
        };
    }
    /// <summary>
    /// Url, Port and UseSsl are copied as they are. Nothing here checks the port range or the URL
    /// format.
    /// </summary>
    public static Types.SmtpServerConfiguration ToDMSType( this ServerV2.SmtpServer from )
    {
      if( from == null )
        return null;
      else
        return new Types.SmtpServerConfiguration()
        {
          Url = from.Url,
          Port = from.Port,
          UseSsl = from.UseSsl
        };
    }

    /// <summary>
    /// Mirror of the inbound SMTP server converter.
    /// </summary>
    public static ServerV2.SmtpServer ToServerType( this Types.SmtpServerConfiguration from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.SmtpServer()
        {
          Url = from.Url,
          Port = from.Port,
          UseSsl = from.UseSsl
        };
    }

    /// <summary>
    /// Password and PasswordSet are both copied. PasswordSet travels as its own flag, so a client
    /// can hold PasswordSet true while Password is empty.
    /// </summary>
    public static Types.SmtpUserConfiguration ToDMSType( this ServerV2.SmtpUser from )
    {
      if( from == null )
        return null;
      else
        return new Types.SmtpUserConfiguration()
        {
          UserName = from.UserName,
          Password = from.Password,
          PasswordSet = from.PasswordSet,
          SenderDisplayName = from.SenderDisplayName,
          SenderAddress = from.SenderAddress
        };
    }

    /// <summary>
    /// Mirror of the inbound SMTP user converter. Both Password and PasswordSet are sent as they
    /// are.
    /// </summary>
    public static ServerV2.SmtpUser ToServerType( this Types.SmtpUserConfiguration from )
    {
      if( from == null )
        return null;
      else
        return new ServerV2.SmtpUser()
        {
          UserName = from.UserName,
          Password = from.Password,
          PasswordSet = from.PasswordSet,
          SenderAddress = from.SenderAddress,
          SenderDisplayName = from.SenderDisplayName
        };
    }

    /// <summary>
    /// ClientCredentials goes through its own converter, and a null stays null. The sender fields
    /// are copied.
    /// </summary>
    public static Types.SmtpOAuthConfiguration ToDMSType( this ServerV2.SmtpOAuth from )
    {
      if( from == null )
        return null;
      return new Types.SmtpOAuthConfiguration()
      {
        ClientCredentials = from.ClientCredentials.ToDMSType(),
        SenderDisplayName = from.SenderDisplayName,
        SenderAddress = from.SenderAddress
      };
    }

    /// <summary>
    /// Inbound, only the PEM-set flags, Subject, Thumbprint and NotAfter are carried. The
    /// certificate and key PEM text fields are not assigned in this direction.
    /// </summary>
    public static Types.SMIMECertificate ToDMSType( this ServerV2.SMIMECertificate from )
    {
      if( from == null )
        return null;
      return new Types.SMIMECertificate()
      {
        CertKeyPemSet = from.CertKeyPemSet,
        PrivateKeyPemSet = from.PrivateKeyPemSet,
        Subject = from.Subject,
        Thumbprint = from.Thumbprint,
        NotAfter = from.NotAfter
      };
    }

    /// <summary>
    /// Mirror of the inbound OAuth converter.
    /// </summary>
    public static ServerV2.SmtpOAuth ToServerType( this Types.SmtpOAuthConfiguration from )
    {
      if( from == null )
        return null;
      return new ServerV2.SmtpOAuth()
      {
        ClientCredentials = from.ClientCredentials.ToServerType(),
        SenderAddress = from.SenderAddress,
        SenderDisplayName = from.SenderDisplayName
      };
    }

    /// <summary>
    /// Outbound, CertPem and PrivateKeyPem are sent along with their Set flags and the descriptive
    /// fields, so a client that fills in PEM text can upload it through this conversion.
    /// </summary>
    public static ServerV2.SMIMECertificate ToServerType( this Types.SMIMECertificate from )
    {
      if( from == null )
        return null;
      return new ServerV2.SMIMECertificate()
      {
        CertPem = from.CertPem,
        PrivateKeyPem = from.PrivateKeyPem,
        PrivateKeyPemSet = from.PrivateKeyPemSet,
        CertKeyPemSet = from.CertKeyPemSet,
        NotAfter = from.NotAfter,
        Subject = from.Subject,
        Thumbprint = from.Thumbprint
      };
    }
    /// <summary>
    /// Field names differ between sides: the server's SecretSet becomes ClientSecretSet and CertPem
    /// becomes CertificatePem. ClientSecret itself is copied as received.
    /// </summary>
    public static Types.SmtpOAuthClientCredentialsConfiguration ToDMSType( this ServerV2.SmtpOAuthClientCredentials from )
    {
      if( from == null )
        return null;
      return new Types.SmtpOAuthClientCredentialsConfiguration()
      {
        ClientId = from.ClientId,
        ClientSecret = from.ClientSecret,
        TenantId = from.TenantId,
        ClientSecretSet = from.SecretSet,
        CertificatePem = from.CertPem
      };
    }

    /// <summary>
    /// Reverse renaming: ClientSecretSet goes to SecretSet and CertificatePem to CertPem.
    /// </summary>
    public static ServerV2.SmtpOAuthClientCredentials ToServerType( this Types.SmtpOAuthClientCredentialsConfiguration from )
    {
      if( from == null )
        return null;
      return new ServerV2.SmtpOAuthClientCredentials()
      {
        ClientId = from.ClientId,
        ClientSecret = from.ClientSecret,
        SecretSet = from.ClientSecretSet,
        TenantId = from.TenantId,
        CertPem = from.CertificatePem
      };
    }

    /// <summary>
    /// There is no null check on info, and conn must be non-null. The Url copied in the initializer
    /// is replaced below by a rewritten one.
    /// </summary>
    public static Types.SecondFactorInfo ToDMSType( this ServerV2.SecondFactorInfo info, ServerRESTConnection conn )
    {
      var res = new Types.SecondFactorInfo()
      {
        Key = info.Key,
        Url = info.Url,
        UserName = info.UserName,
        UserDisplayName = info.UserDisplayName
      };

      // The path is rebuilt from conn.Name followed by the original path from its first colon
      // onward. Example: path "/abc:def/x" has its colon at index 4, so the new path is conn.Name
      // + ":def/x". If the path has no colon, IndexOf returns -1 and Substring throws
      // ArgumentOutOfRangeException.
      var newUri = new UriBuilder( info.Url );
      newUri.Path = conn.Name + newUri.Path.Substring( newUri.Path.IndexOf( ':' ) );
      res.Url = newUri.ToString();
      return res;
    }

    /// <summary>
    /// Name, Detail and Count are copied into a new result. There is no null check on info.
    /// </summary>
    public static Types.ScanImportElementResult ToDMSType( this ServerV2.ScanImportElementResult info, ServerRESTConnection conn )
    {
      var res = new Types.ScanImportElementResult()
      {
        Name = info.Name,
        Detail = info.Detail,
        Count = info.Count
      };

      return res;
    }

    /// <summary>
    /// Each of the three lists is converted element by element, and a null server list becomes an
    /// empty list, so callers can count successes, failures and invalid entries without null
    /// checks.
    /// </summary>
    public static Types.ScanImportResult ToDMSType( this ServerV2.ScanImportResult info, ServerRESTConnection conn )
    {
      var res = new Types.ScanImportResult()
      {
        Sucessfull = info.Sucessfull?.Select( e => e.ToDMSType( conn ) )?.ToList() ?? new List<Types.ScanImportElementResult>(),
        Failed = info.Failed?.Select( e => e.ToDMSType( conn ) )?.ToList() ?? new List<Types.ScanImportElementResult>(),
        Invalid = info.Invalid?.Select( e => e.ToDMSType( conn ) )?.ToList() ?? new List<Types.ScanImportElementResult>()
      };

      return res;
    }
  }
  #endregion
}
