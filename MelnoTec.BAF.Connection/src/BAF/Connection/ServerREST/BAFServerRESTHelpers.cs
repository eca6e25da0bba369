/*
 * Converts between the server's v1 transfer types (the APIv1 alias) and the library's own model
 * types, with one extension method per type and direction. Object converters create a new instance
 * and copy fields one by one. They hand nested objects, arrays, enums and flag sets to the
 * matching overloads, so converting an application walks down through its groups, members and
 * credential objects. Enum converters map member to member by name and send any unlisted value to
 * a fallback. Application converters need the connected server's API number from the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIv1 = MelnoTec.BAF.Connection.ServerV1;

namespace MelnoTec.BAF.Connection.ServerREST
{
    /// <summary>
    /// Range of server API numbers this code tells apart. BAFApplication's ToLib compares against
    /// MinServerAPI to decide how CanDelete is filled.
    /// </summary>
    internal class ServerConstants
    {
        public const uint MinServerAPI = 1;
        public const uint MaxServerAPI = 2;
    }

    internal static class TypeConverters
    {
        /// <summary>
        /// Each virtual group goes through the group overload below. A null VirtualGroups array
        /// stays null rather than becoming empty, because the ?. skips Select.
        /// </summary>
        public static ConfApplication ToLib(this APIv1.ConfApplication src) => new ConfApplication()
        {
            VirtualGroups           = src.VirtualGroups?.Select(x => x.ToLib()).ToArray(),
            Id                      = src.Id,
            Name                    = src.Name,
            PermissionDenied        = src.PermissionDenied,
            DeleteDenied            = src.DeleteDenied,
            DisplayName             = src.DisplayName,
        };
        
        /// <summary>
        /// Outgoing counterpart of the previous method. It copies the same fields, converts groups
        /// with ToAPI and keeps null groups as null.
        /// </summary>
        public static APIv1.ConfApplication ToAPI(this ConfApplication src) => new APIv1.ConfApplication()
        {
            VirtualGroups           = src.VirtualGroups?.Select(x => x.ToAPI()).ToArray(),
            Id                      = src.Id,
            Name                    = src.Name,
            PermissionDenied        = src.PermissionDenied,
            DeleteDenied            = src.DeleteDenied,
            DisplayName             = src.DisplayName,
        };

        /// <summary>
        /// Recurses into members and maps the change State through the ConfChangeState converter,
        /// so a group marked Edit on the server is still Edit here.
        /// </summary>
        public static ConfVirtualGroup ToLib(this APIv1.ConfVirtualGroup src) => new ConfVirtualGroup() 
        {
            Members                 = src.Members?.Select(m => m.ToLib()).ToArray(),
            Id                      = src.Id,
            Name                    = src.Name,
            State                   = src.State.ToLib(),
            DisplayName             = src.DisplayName,
            Description             = src.Description,
        };

        public static APIv1.ConfVirtualGroup ToAPI(this ConfVirtualGroup src) => new APIv1.ConfVirtualGroup()
        {
            Members                 = src.Members?.Select(m => m.ToAPI()).ToArray(),
            Id                      = src.Id,
            Name                    = src.Name,
            State                   = src.State.ToAPI(),
            DisplayName             = src.DisplayName,
            Description             = src.Description,
        };

        /// <summary>
        /// A member carries a credential object and a change state, each converted by the matching
        /// overload further down.
        /// </summary>
        public static ConfVirtualGroupMember ToLib(this APIv1.ConfVirtualGroupMember src) => new ConfVirtualGroupMember()
        {
            Id                      = src.Id,
            Object                  = src.Object.ToLib(),
            State                   = src.State.ToLib(),
        };

        public static APIv1.ConfVirtualGroupMember ToAPI(this ConfVirtualGroupMember src) => new APIv1.ConfVirtualGroupMember()
        {
            Id                      = src.Id,
            Object                  = src.Object.ToAPI(),
            State                   = src.State.ToAPI(),
        };


        /// <summary>
        /// Maps each server result code to the library code of the same name. The discard arm sends
        /// any value without an arm, such as a number cast to the enum that names no member, to
        /// Failed, so callers always receive one of the listed codes.
        /// </summary>
        public static RequestResultType ToLib(this APIv1.RequestResultType type) => type switch 
        {
            APIv1.RequestResultType.Ok                     => RequestResultType.Ok,
            APIv1.RequestResultType.Failed                 => RequestResultType.Failed,
            APIv1.RequestResultType.DBError                => RequestResultType.DBError,
            APIv1.RequestResultType.InitializeError        => RequestResultType.InitializeError,
            APIv1.RequestResultType.NotInitialized         => RequestResultType.NotInitialized,
            APIv1.RequestResultType.InvalidId              => RequestResultType.InvalidId, // The requestet is is unknown on the server
            APIv1.RequestResultType.InvalidData            => RequestResultType.InvalidData, // Post data of the request is invalid
            APIv1.RequestResultType.InternalError          => RequestResultType.InternalError,
            APIv1.RequestResultType.NotAuthenticated       => RequestResultType.NotAuthenticated,
            APIv1.RequestResultType.DMSError               => RequestResultType.DMSError,
            APIv1.RequestResultType.SecondFactorRequired   => RequestResultType.SecondFactorRequired,
            APIv1.RequestResultType.ItemLocked             => RequestResultType.ItemLocked,
            APIv1.RequestResultType.NotLocked              => RequestResultType.NotLocked,
            APIv1.RequestResultType.InvalidState           => RequestResultType.InvalidState,
            APIv1.RequestResultType.PermissionDenied       => RequestResultType.PermissionDenied,
            APIv1.RequestResultType.InvalidResource        => RequestResultType.InvalidResource,
            APIv1.RequestResultType.PackageNotLicensed     => RequestResultType.PackageNotLicensed,
            APIv1.RequestResultType.InvalidApplicationPackage => RequestResultType.InvalidApplicationPackage,
            APIv1.RequestResultType.ActiveInstallation      => RequestResultType.ActiveInstallation,
            APIv1.RequestResultType.InvalidApplication      => RequestResultType.InvalidApplication,
            APIv1.RequestResultType.RootDirNotEmpty         => RequestResultType.RootDirNotEmpty,
            APIv1.RequestResultType.RootDirCredentialsMissing => RequestResultType.RootDirCredentialsMissing,
            APIv1.RequestResultType.NotCreateRootDir        => RequestResultType.NotCreateRootDir,
            _ => RequestResultType.Failed,
        };

        /// <summary>
        /// Change states outside the four listed ones come through as Unchanged.
        /// </summary>
        public static ConfChangeState ToLib(this APIv1.ConfChangeState type) => type switch
        {
            APIv1.ConfChangeState.Unchanged => ConfChangeState.Unchanged,
            APIv1.ConfChangeState.Create => ConfChangeState.Create,
            APIv1.ConfChangeState.Delete => ConfChangeState.Delete,
            APIv1.ConfChangeState.Edit => ConfChangeState.Edit,
            _ => ConfChangeState.Unchanged,
        };

        
        /// <summary>
        /// Reverse mapping. Any value outside the four listed states is sent to the server as
        /// Unchanged.
        /// </summary>
        public static APIv1.ConfChangeState ToAPI(this ConfChangeState type) => type switch
        {
            ConfChangeState.Unchanged => APIv1.ConfChangeState.Unchanged,
            ConfChangeState.Create => APIv1.ConfChangeState.Create,
            ConfChangeState.Delete => APIv1.ConfChangeState.Delete,
            ConfChangeState.Edit => APIv1.ConfChangeState.Edit,
            _ => APIv1.ConfChangeState.Unchanged,
        };


        /// <summary>
        /// Object types with no arm become Unknown, here and in ToAPI below.
        /// </summary>
        public static CredObjectType ToLib(this APIv1.CredObjectType type) => type switch
        {
            APIv1.CredObjectType.Unknown => CredObjectType.Unknown,
            APIv1.CredObjectType.User => CredObjectType.User,
            APIv1.CredObjectType.Group => CredObjectType.Group,
            APIv1.CredObjectType.VirtualGroup => CredObjectType.VirtualGroup,
            _ => CredObjectType.Unknown
        };

        public static APIv1.CredObjectType ToAPI(this CredObjectType type) => type switch
        {
            CredObjectType.Unknown => APIv1.CredObjectType.Unknown,
            CredObjectType.User => APIv1.CredObjectType.User,
            CredObjectType.Group => APIv1.CredObjectType.Group,
            CredObjectType.VirtualGroup => APIv1.CredObjectType.VirtualGroup,
            _ => APIv1.CredObjectType.Unknown,
        };

        /// <summary>
        /// Flat field copy in which only Type needs converting.
        /// </summary>
        public static BAFCredObject ToLib(this APIv1.BAFCredObject src) => new BAFCredObject()
        {
            Id = src.Id,
            Type = src.Type.ToLib(),
            Name = src.Name,
            Description = src.Description,
            Login = src.Login,
            SourceName = src.SourceName,
            SourceDisplayName = src.SourceDisplayName,
        };

        public static APIv1.BAFCredObject ToAPI(this BAFCredObject src) => new APIv1.BAFCredObject()
        {
            Id = src.Id,
            Type = src.Type.ToAPI(),
            Name = src.Name,
            Description = src.Description,
            Login = src.Login,
            SourceName = src.SourceName,
            SourceDisplayName = src.SourceDisplayName,
        };

        /// <summary>
        /// Null permission arrays from the server become empty sets, so code reading Allowed or
        /// Denied needs no null check. Building a HashSet also drops repeated entries:
        /// ["a","a","b"] becomes a two-element set.
        /// </summary>
        public static BAFCredRule ToLib(this APIv1.BAFCredRule src) => new BAFCredRule()
        {
            Object = src.Object?.ToLib(),
            Allowed = new HashSet<string>(src.Allowed ?? Array.Empty<string>()),
            Denied = new HashSet<string>(src.Denied ?? Array.Empty<string>()),
            InheritedAllowed = new HashSet<string>(src.InheritedAllowed ?? Array.Empty<string>()),
            InheritedDenied = new HashSet<string>(src.InheritedDenied ?? Array.Empty<string>()),
        };

        /// <summary>
        /// Each set becomes an array in the set's enumeration order, which need not match insertion
        /// order. A null set gives a null array, but after a round trip through ToLib a null array
        /// from the server comes back as an empty one.
        /// </summary>
        public static APIv1.BAFCredRule ToAPI(this BAFCredRule src) => new APIv1.BAFCredRule()
        {
            Object = src.Object?.ToAPI(),
            Allowed = src.Allowed?.ToArray(),
            Denied = src.Denied?.ToArray(),
            InheritedAllowed = src.InheritedAllowed?.ToArray(),
            InheritedDenied = src.InheritedDenied?.ToArray(),
        };

        /// <summary>
        /// Process states map one to one, and anything else reads as Unavailable.
        /// </summary>
        public static ProcessState ToLib(this APIv1.ProcessState type) => type switch
        {
            APIv1.ProcessState.Unavailable => ProcessState.Unavailable,
            APIv1.ProcessState.Stopped => ProcessState.Stopped,
            APIv1.ProcessState.Starting => ProcessState.Starting,
            APIv1.ProcessState.Running => ProcessState.Running,
            APIv1.ProcessState.Stopping => ProcessState.Stopping,
            APIv1.ProcessState.Error => ProcessState.Error,
            _ => ProcessState.Unavailable,
        };

        /// <summary>
        /// Reverse mapping with the same Unavailable fallback.
        /// </summary>
        public static APIv1.ProcessState ToAPI(this ProcessState type) => type switch
        {
            ProcessState.Unavailable => APIv1.ProcessState.Unavailable,
            ProcessState.Stopped => APIv1.ProcessState.Stopped,
            ProcessState.Starting => APIv1.ProcessState.Starting,
            ProcessState.Running => APIv1.ProcessState.Running,
            ProcessState.Stopping => APIv1.ProcessState.Stopping,
            ProcessState.Error => APIv1.ProcessState.Error,
            _ => APIv1.ProcessState.Unavailable,
        };


        /// <summary>
        /// CanDelete depends on serverAPI. With 1 (MinServerAPI) the result is true whatever src
        /// holds. With 2, src.CanDelete is copied, so false stays false.
        /// </summary>
        public static BAFApplication ToLib(this APIv1.BAFApplication src, uint serverAPI) => new BAFApplication()
        {
            Id = src.Id,
            Name = src.Name,
            DisplayName = src.DisplayName,
            Description = src.Description,
            Copyright = src.Copyright,
            Changelog = src.Changelog,
            Version = src.Version,
            Variant = src.Variant,
            State = src.State.ToLib(),
            Disabled = src.Disabled,
            Connected = src.Connected,
            Error = src.Error,
            RootDir = src.RootDir,
            CanDelete = serverAPI == ServerConstants.MinServerAPI ? true : src.CanDelete, // first version didn't include canDelete, so enable it
            IsDistributed = src.IsDistributed,
        };

        /// <summary>
        /// Builds the outgoing application record and converts State back with the ProcessState
        /// ToAPI overload.
        /// </summary>
        public static APIv1.BAFApplication ToAPI(this BAFApplication src) => new APIv1.BAFApplication()
        {
            Id = src.Id,
            Name = src.Name,
            DisplayName = src.DisplayName,
            Description = src.Description,
            Copyright = src.Copyright,
            Changelog = src.Changelog,
            Version = src.Version,
            Variant = src.Variant,
            State = src.State.ToAPI(),
            Disabled = src.Disabled,
            Connected = src.Connected,
            Error = src.Error,
            RootDir = src.RootDir,
        };

        /// <summary>
        /// Import definitions are only converted from the server model here, with a plain field
        /// copy.
        /// </summary>
        public static ImportDefinition ToLib(this APIv1.ImportDefinition src) => new ImportDefinition()
        {
            Id = src.Id,
            ApplicationId = src.ApplicationId,
            ApplicationName = src.ApplicationName,
            DisplayName = src.DisplayName,
        };

        /// <summary>
        /// Action metadata with two flag enums, each rebuilt bit by bit by the two methods that
        /// follow.
        /// </summary>
        public static ExtAction ToLib(this APIv1.ExtAction src) => new ExtAction()
        {
            ApplicationId = src.ApplicationId,
            ApplicationName = src.ApplicationName,
            ActionId = src.ActionId,
            Name = src.Name,
            Application = src.Application.ToLib(),
            Flags = src.Flags.ToLib(),
        };

        /// <summary>
        /// Rebuilds the flag set by testing each known server flag and OR-ing in the library flag
        /// of the same name, so the result does not depend on both enums using the same bit values.
        /// Bits with no listed counterpart are dropped. Word|Outlook yields Word|Outlook, while a
        /// value holding only an unlisted bit yields None.
        /// </summary>
        public static ActionApplication ToLib(this APIv1.ActionApplication src)
        {
            var result = ActionApplication.None;
            if (src.HasFlag(APIv1.ActionApplication.Word))
                result |= ActionApplication.Word;

            if (src.HasFlag(APIv1.ActionApplication.Excel))
                result |= ActionApplication.Excel;

            if (src.HasFlag(APIv1.ActionApplication.PowerPoint))
                result |= ActionApplication.PowerPoint;

            if (src.HasFlag(APIv1.ActionApplication.Outlook))
                result |= ActionApplication.Outlook;

            return result;
        }

        /// <summary>
        /// Same bitwise rebuild as for ActionApplication, checking five flags one by one.
        /// ApplyToMail|SaveAsMsg maps to the same pair, and any other bit is discarded.
        /// </summary>
        public static ActionFlags ToLib(this APIv1.ActionFlags src)
        {
            var result = ActionFlags.None;
            if (src.HasFlag(APIv1.ActionFlags.MultiFile))
                result |= ActionFlags.MultiFile;

            if (src.HasFlag(APIv1.ActionFlags.ApplyToMail))
                result |= ActionFlags.ApplyToMail;

            if (src.HasFlag(APIv1.ActionFlags.SaveAsMsg))
                result |= ActionFlags.SaveAsMsg;

            if (src.HasFlag(APIv1.ActionFlags.ApplyToAttachment))
                result |= ActionFlags.ApplyToAttachment;

            if (src.HasFlag(APIv1.ActionFlags.SaveAttachments))
                result |= ActionFlags.SaveAttachments;

            return result;
        }

        /// <summary>
        /// Copies the fields shared by the result file types into a new T, so the main-file
        /// overload and its sub-files reuse one copy routine. T must have a parameterless
        /// constructor.
        /// </summary>
        public static T ToLib<T>(this APIv1.ExtActionResultFileData src)
          where T : ExtActionResultFileData, new() => new T()
        {
            Id = src.Id,
            FileId = src.FileId,
            Link = src.Link,
        };

        /// <summary>
        /// Takes the shared fields from the generic overload, then converts sub-files as plain
        /// ExtActionResultFileData. A null SubFiles stays null.
        /// </summary>
        public static ExtActionResultMainFileData ToLib(this APIv1.ExtActionResultMainFileData src)
        {
            var result = src.ToLib<ExtActionResultMainFileData>();
            result.SubFiles = src.SubFiles?.Select(f => f.ToLib<ExtActionResultFileData>()).ToArray();
            return result;
        }

        /// <summary>
        /// f.ToLib() without a type argument resolves to the main-file overload, so each top-level
        /// file also brings its sub-files along.
        /// </summary>
        public static ExtActionResult ToLib(this APIv1.ExtActionResult src) => new ExtActionResult()
        {
            ActionLink = src.ActionLink,
            Files = src.Files?.Select(f => f.ToLib()).ToArray(),
        };


        /// <summary>
        /// MainAction and Items go through their own overloads and stay null when absent. The rest,
        /// including the indicator and owning-application fields, is copied directly.
        /// </summary>
        public static MainMenuItem ToLib(this APIv1.MainMenuItem src) => new MainMenuItem()
        {
            Id = src.Id,
            Name = src.Name,
            Url = src.Url,
            MainAction = src.MainAction?.ToLib(),
            Items = src.Items?.Select(i => i.ToLib()).ToArray(),
            MergeGroup = src.MergeGroup,
            Icon = src.Icon,
            IndicatorId = src.IndicatorId,
            IndicatorUrl = src.IndicatorUrl,
            IndicatorName = src.IndicatorName,
            ApplicationId = src.ApplicationId,
            ApplicationName = src.ApplicationName,
        };

        /// <summary>
        /// Same fields as a main menu item, without MainAction, Items and MergeGroup.
        /// </summary>
        public static SubMenuItem ToLib(this APIv1.SubMenuItem src) => new SubMenuItem()
        {
            Id = src.Id,
            Name = src.Name,
            Url = src.Url,
            Icon = src.Icon,
            IndicatorId = src.IndicatorId,
            IndicatorUrl = src.IndicatorUrl,
            IndicatorName = src.IndicatorName,
            ApplicationId = src.ApplicationId,
            ApplicationName = src.ApplicationName,
        };

        /// <summary>
        /// Import error kinds map by name, and any value without an arm becomes Unknown.
        /// </summary>
        public static ImportErrorType ToLib(this APIv1.ImportErrorType src) => src switch
        {
            APIv1.ImportErrorType.IncompatiblePackage => ImportErrorType.IncompatiblePackage,
            APIv1.ImportErrorType.CurrentVersionInstalled => ImportErrorType.CurrentVersionInstalled,
            APIv1.ImportErrorType.NewerVersionInstalled => ImportErrorType.NewerVersionInstalled,
            APIv1.ImportErrorType.InvalidPackageSignature => ImportErrorType.InvalidPackageSignature,
            APIv1.ImportErrorType.InvalidPackageFile => ImportErrorType.InvalidPackageFile,
            APIv1.ImportErrorType.PackageFileMissing => ImportErrorType.PackageFileMissing,
            _ => ImportErrorType.Unknown,
        };

        /// <summary>
        /// Params is copied pair by pair into a separate dictionary, so adding or removing entries
        /// on one side does not change the other.
        /// </summary>
        public static ImportError ToLib(this APIv1.ImportError src) => new ImportError()
        {
            Type = src.Type.ToLib(),
            Params = src.Params.ToDictionary(k => k.Key, v => v.Value)
        };

        /// <summary>
        /// serverAPI is passed on to CurrentInstallation so the application converter's CanDelete
        /// rule applies here too. Error and CurrentInstallation stay null when the server sends
        /// none.
        /// </summary>
        public static ValidateImportResult ToLib(this APIv1.ValidateImportResult src, uint serverAPI) => new ValidateImportResult()
        {
            Error = src.Error?.ToLib(),
            ApplicationId = src.ApplicationId,
            Name = src.Name,
            DisplayName = src.DisplayName,
            Changelog = src.Changelog,
            Description = src.Description,
            Copyright = src.Copyright,
            Version = src.Version,
            Variant = src.Variant,
            RootDirSuggestion = src.RootDirSuggestion,
            CurrentInstallation = src.CurrentInstallation?.ToLib(serverAPI),
        };
    }
}
