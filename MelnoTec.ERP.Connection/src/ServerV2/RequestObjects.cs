/*
 * Request bodies sent to the server, one class for each call. Most are written as JSON objects
 * whose keys come from JsonPropertyName. The three IStreamRequest classes instead mark every
 * property JsonIgnore, carry their content as a Stream in Data, and tag scalar values with
 * APIHeaderValue names. Many requests name their target by an int Reference plus an int ids array
 * or a string filter. Unset ints go out as 0, and unset arrays and strings as null, unless the
 * serializer options say otherwise.
 */
using MelnoTec.DMS;
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// States the range of server API versions, MinServerAPI to MaxServerAPI; both are uint, and
    /// nothing here checks that the minimum is not above the maximum.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class InitializeRequest {

        [JsonPropertyName( "minServerApi" )]
        public uint MinServerAPI { get; set; }

        [JsonPropertyName( "maxServerApi" )]
        public uint MaxServerAPI { get; set; }

        /// <summary>
        /// Unlike every other key in these files this one starts with a capital letter, Ident, and
        /// is written exactly so.
        /// </summary>
        [JsonPropertyName( "Ident" )]
        public string APIIdent { get; set; }
    }

    /// <summary>
    /// Ids and Filter are independent, and the class requires neither, so both may go out as null.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetApplicationsRequest {

        [JsonPropertyName( "ids" )]
        public int[] Ids { get; set; }

        [JsonPropertyName( "filter" )]
        public string Filter { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetViewGroupsRequest {

        [JsonPropertyName( "ids" )]
        public int[] Ids { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetViewGroupPathRequest {

        [JsonPropertyName( "viewId" )]
        public int ViewId { get; set; }
    }

    /// <summary>
    /// An unset ParentId goes out as 0.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetChildViewGroupsRequest {

        [JsonPropertyName( "parentId" )]
        public int ParentId { get; set; }

        [JsonPropertyName( "filter" )]
        public string Filter { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetViewsRequest {

        [JsonPropertyName( "ids" )]
        public int[] Ids { get; set; }

        [JsonPropertyName( "filter" )]
        public string Filter { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetDialogRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }
    }

    /// <summary>
    /// Identifies its target in several ways at once: an int Reference, a field name, a whole
    /// nested ERPEntity and a folder id held as a string rather than an int.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetMetadataRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "fieldName" )]
        public string FieldName { get; set; }

        [JsonPropertyName( "entity" )]
        public ERPEntity Entity { get; set; }

        [JsonPropertyName( "folderId" )]
        public string FolderId { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetNewEntityRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetEntitiesRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "ids" )]
        public int[] Ids { get; set; }
    }

    /// <summary>
    /// Carries whole ERPEntity objects, so the body grows with the number and size of the entities;
    /// this is the only class here tagged APIHugePayload.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    [APIHugePayload]
    class SaveEntitiesRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "entities" )]
        public ERPEntity[] Entities { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class CallScriptRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "scriptName" )]
        public string ScriptName { get; set; }

        /// <summary>
        /// The JSON key is entities whatever the C# property is called.
        /// </summary>
        [JsonPropertyName( "entities" )]
        public ERPEntity[] Entitities { get; set; }

        [JsonPropertyName( "param" )]
        public string Param { get; set; }
    }

    /// <summary>
    /// Left, Top, Right and Bottom are four separate ints, so a region from left 10 to right 110
    /// goes out as those two numbers, not as a width of 100; nothing checks that Left is below
    /// Right.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ResolveBarcodeRequest {

        [JsonPropertyName( "barcode" )]
        public string Barcode { get; set; }

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        /// <summary>
        /// String is the same type as string.
        /// </summary>
        [JsonPropertyName( "type" )]
        public String Type { get; set; }

        [JsonPropertyName( "left" )]
        public int Left { get; set; }

        [JsonPropertyName( "top" )]
        public int Top { get; set; }

        [JsonPropertyName( "right" )]
        public int Right { get; set; }

        [JsonPropertyName( "bottom" )]
        public int Bottom { get; set; }

        [JsonPropertyName( "direction" )]
        public BarcodeDirection Direction { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetViewPreviewEntitiesRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "entities" )]
        public ERPEntity[] Entities { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetTranslationFileRequest {

        [JsonPropertyName( "translationId" )]
        public string TranslationId { get; set; }
    }

    /// <summary>
    /// ScanRefs and Counts are separate arrays, and nothing in this class ties their lengths
    /// together.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class CreateBarcodeReportRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "scanRefs" )]
        public int[] ScanRefs { get; set; }

        [JsonPropertyName( "counts" )]
        public int[] Counts { get; set; }

        [JsonPropertyName( "entity" )]
        public ERPEntity Entity { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetExportDataRequest {

        [JsonPropertyName( "appId" )]
        public int AppId { get; set; }
    }

    /// <summary>
    /// Carries only a stream and a file id; JsonIgnore keeps both out of any JSON body, so the
    /// APIHeaderValue name is the only name given to FileId here.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ValidateImportPackageRequest : IStreamRequest {

        [APIHeaderValue( "fileId" )]
        [JsonIgnore]
        public string FileId { get; set; }

        [JsonIgnore]
        public System.IO.Stream Data { get; set; }
    }

    /// <summary>
    /// Every property is JsonIgnore; the four scalars carry APIHeaderValue names, so their values
    /// are not written as JSON keys, and the unset bools default to false.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ImportPackageRequest : IStreamRequest {

        [APIHeaderValue( "version" )]
        [JsonIgnore]
        public int Version { get; set; }

        [APIHeaderValue( "withData" )]
        [JsonIgnore]
        public bool WithData { get; set; }

        [APIHeaderValue( "rootDir" )]
        [JsonIgnore]
        public string RootDir { get; set; }
        
        [APIHeaderValue( "autoMapping" )]
        [JsonIgnore]
        public bool AutoMapping { get; set; }

        [APIHeaderValue( "fileId" )]
        [JsonIgnore]
        public string FileId { get; set; }

        [JsonIgnore]
        public System.IO.Stream Data { get; set; }
    }

    /// <summary>
    /// Data is a jagged array, so each row is its own string array and nothing here makes a row's
    /// length match Header; header ["a","b"] with rows ["1","2"] and ["3"] is accepted as it
    /// stands.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ImportCSVDataRequest {

        [JsonPropertyName( "importRef" )]
        public int ImportRef { get; set; }

        [JsonPropertyName( "importName" )]
        public string ImportName { get; set; }

        [JsonPropertyName( "header" )]
        public string[] Header { get; set; }

        [JsonPropertyName( "data" )]
        public string[][] Data { get; set; }
    }

    /// <summary>
    /// Holds nothing but the stream, so all of its content travels through Data.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ImportEntitiesRequest : IStreamRequest {

        [JsonIgnore]
        public System.IO.Stream Data { get; set; }
    }

    /// <summary>
    /// Same Reference and Ids shape as the release request, plus RequireAll, which goes out as
    /// false when unset.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class AcquireEntityLockRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "ids" )]
        public int[] Ids { get; set; }

        [JsonPropertyName( "requireAll" )]
        public bool RequireAll { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ReleaseEntityLockRequest {

        [JsonPropertyName( "reference" )]
        public int Reference { get; set; }

        [JsonPropertyName( "ids" )]
        public int[] Ids { get; set; }
    }

    /// <summary>
    /// Has the same shape as DismissViewNotificationsRequest, a single array of int references;
    /// only the class tells the two apart.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class RequestViewNotificationsRequest {

        [JsonPropertyName( "references" )]
        public int[] References { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class DismissViewNotificationsRequest {

        [JsonPropertyName( "references" )]
        public int[] References { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ReleaseNamedLockRequest {

        [JsonPropertyName( "name" )]
        public string Name { get; set; }
    }

    /// <summary>
    /// Pairs one resource string with an array of permission strings; an unset array goes out as
    /// null rather than empty.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class GetCredRulesRequest {
        
        [JsonPropertyName( "resource" )]
        public string Resource { get; set; }
        
        [JsonPropertyName( "permissions" )]
        public string[] Permissions { get; set; }
    }
}
