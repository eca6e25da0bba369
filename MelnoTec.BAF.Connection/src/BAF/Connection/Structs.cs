/*
 * Declares the data objects exchanged through BAFConnection: menu entries, configuration
 * applications with their groups and members, credential objects and rules, applications, package
 * validation results, external actions with their file payloads and results, and import
 * definitions and entries. They are plain property holders; the only behaviour is in the Clone
 * methods and ImportError.ToString. The configuration Clone chain copies deeply down to each
 * BAFCredObject.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using MelnoTec.Common;

namespace MelnoTec.BAF.Connection
{
    // Menu items

    [Obfuscation (Feature = "renaming", ApplyToMembers = true)]
    public class MainMenuItem : IIndicatorItem, IMenuItem
    {
        /// <summary>
        /// Shares the indicator and application fields with SubMenuItem, and both implement
        /// IIndicatorItem and IMenuItem, so code that goes through those interfaces handles either
        /// level; MergeGroup exists only on the top-level item.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string MergeGroup { get; set; }
        public string Icon { get; set; }
        public string Url { get; set; }

        // This item will be fired when the user clicks on the entry itself
        public SubMenuItem MainAction { get; set; }

        // These items will be shown as subentries.
        public SubMenuItem[] Items { get; set; }

        // Indicator
        public string IndicatorId { get; set; }
        public string IndicatorName { get; set; }
        public string IndicatorUrl { get; set; }

        // Application
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SubMenuItem : IIndicatorItem, IMenuItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Url { get; set; }

        // Indicator
        public string IndicatorId { get; set; }
        public string IndicatorName { get; set; }
        public string IndicatorUrl { get; set; }

        // Applications
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }

    }


    // Configurations
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ConfApplication
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool PermissionDenied { get; set; }
        public bool DeleteDenied { get; set; }
        public ConfVirtualGroup[] VirtualGroups { get; set; }

        /// <summary>
        /// MemberwiseClone copies values and references, then VirtualGroups is replaced by cloned
        /// groups, whose Members and member Objects are cloned in turn, so editing the clone's tree
        /// leaves the original untouched. A null VirtualGroups stays null.
        /// </summary>
        public ConfApplication Clone () {
            var clone = (ConfApplication)this.MemberwiseClone ();
            clone.VirtualGroups = VirtualGroups?.Select (m => m.Clone ()).ToArray ();
            return clone;
        }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ConfVirtualGroup
    {
        public int Id { get; set; }
        public ConfChangeState State { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }

        public ConfVirtualGroupMember[] Members { get; set; }

        public ConfVirtualGroup Clone () {
            var clone = (ConfVirtualGroup)this.MemberwiseClone ();
            clone.Members = Members?.Select (m => m.Clone ()).ToArray ();
            return clone;
        }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ConfVirtualGroupMember
    {
        public int Id { get; set; }
        public ConfChangeState State { get; set; }
        public BAFCredObject Object { get; set; }

        /// <summary>
        /// Only Object needs cloning here; Id is an int and is copied by MemberwiseClone.
        /// </summary>
        public ConfVirtualGroupMember Clone () {
            var clone = (ConfVirtualGroupMember)this.MemberwiseClone ();
            clone.Object = Object?.Clone ();
            return clone;
        }
    }

    // BAF CredObjects
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BAFCredObject
    {
        public string Id { get; set; }
        public CredObjectType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Login { get; set; }
        public string SourceName { get; set; }
        public string SourceDisplayName { get; set; }

        /// <summary>
        /// A shallow copy suffices for the string properties because strings are immutable; Type is
        /// copied as is.
        /// </summary>
        public BAFCredObject Clone () {
            return (BAFCredObject)this.MemberwiseClone ();
        }
    }


    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BAFCredRule
    {
        public BAFCredObject Object { get; set; }

        /// <summary>
        /// Clone does not copy these four sets, so a cloned rule shares them with its original.
        /// </summary>
        public HashSet<string> Allowed { get; set; }
        public HashSet<string> Denied { get; set; }

        public HashSet<string> InheritedAllowed { get; set; }
        public HashSet<string> InheritedDenied { get; set; }

        /// <summary>
        /// Only Object is duplicated, so adding to clone.Allowed or clone.Denied also changes the
        /// original's set.
        /// </summary>
        public BAFCredRule Clone () {
            var clone = (BAFCredRule)this.MemberwiseClone ();
            clone.Object = clone.Object?.Clone ();
            return clone;
        }
    }


    // Application management

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BAFApplication {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
        public string Changelog { get; set; }
        public string Version { get; set; }
        public string Variant { get; set; }
        
        public ProcessState State { get; set; }
        public bool Disabled { get; set; }
        public bool Connected { get; set; }
        public string Error { get; set; }

        public string RootDir { get; set; }
        public bool CanDelete { get; set; }
        public bool IsDistributed { get; set; }

        /// <summary>
        /// The copy's strings, bools and Guid are independent of the original's; State is copied as
        /// whatever value it holds.
        /// </summary>
        public BAFApplication Clone () {
            return (BAFApplication)this.MemberwiseClone ();
        }
    }

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ImportError {
        public ImportErrorType Type { get; set; }
        public Dictionary<string, string> Params { get; set; }

        /// <summary>
        /// Passes the enum member name (format "g") and the Params dictionary to
        /// ImportErrorToStringHelper.
        /// </summary>
        public override string ToString () => ImportErrorToStringHelper.ImportErrorToString(Type.ToString ("g"), Params);
    }

    public class ValidateImportResult {
        public ImportError Error { get; set; }
        public string ApplicationId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Changelog { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
        public string Version { get; set; }
        public string Variant { get; set; }
        public string RootDirSuggestion { get; set; }
        public BAFApplication CurrentInstallation { get; set; }
    }


    // Ext Actions

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ExtAction
    {
        // Id of the action
        public string ApplicationId { get; set; }

        // Application display name
        public string ApplicationName { get; set; }

        // Id of the sub action
        public string ActionId { get; set; }

        // Name of the action
        public string Name { get; set; }

        // Url of the client side link
        public string Url { get; set; }

        // Application the action defines
        public ActionApplication Application { get; set; }

        public ActionFlags Flags { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ExtActionFileData
    {
        /// <summary>
        /// Base class for the main files passed to ExecuteExtAction and for their sub-files;
        /// nothing in these classes opens, reads or closes Stream.
        /// </summary>
        public string Id { get; set; }

        // Name with which the file was marked
        public string FileName { get; set; }

        // Stream
        public Stream Stream { get; set; }
    }

    /// <summary>
    /// Each main file adds FieldData and its own SubFiles, which are plain ExtActionFileData and so
    /// cannot nest further.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ExtActionMainFileData : ExtActionFileData
    {
        // Field data
        public Dictionary<string, string> FieldData { get; set; }

        // Subfiles
        public ExtActionFileData[] SubFiles { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ExtActionResultFileData
    {
        public string Id { get; set; }

        // The url
        public string Link { get; set; }

        // The fileId (if applicable)
        public string FileId { get; set; }
    }

    /// <summary>
    /// Mirrors ExtActionMainFileData on the result side, with one level of sub-files, each carrying
    /// a Link and an optional FileId.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ExtActionResultMainFileData : ExtActionResultFileData
    {

        // File data objects
        public ExtActionResultFileData[] SubFiles { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ExtActionResult
    {
        public string ActionLink { get; set; }
        public ExtActionResultMainFileData[] Files { get; set; }
    }

    // Imports

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ImportDefinition
    {
        public string ApplicationId { get; set; }

        // Application display name
        public string ApplicationName { get; set; }

        public string Id { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// PerformImport takes a sequence of ImportBase, so ImportData and ImportFile entries can
    /// travel side by side, each identified by Key.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ImportBase
    {
        // Id of the entry
        public string Key { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ImportData : ImportBase
    {
        // Data to import
        public string Data { get; set; }
    }

    /// <summary>
    /// As with ExtActionFileData, nothing here disposes Stream.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ImportFile : ImportBase
    {
        // Filename
        public string Filename { get; set; }

        // Stream to import
        public Stream Stream { get; set; }
    }


}
