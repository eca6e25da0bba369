/*
 * JSON-bound scan data definition that can form a tree. SubDefinitions holds nested definitions of
 * the same type, and the interface's Subdefinitions exposes that list cast to the interface, or
 * null when no list was set.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

internal sealed class ScanDataDefinitionModel : MelnoTec.Scanning.ScanGui.IScanDataDefinition
{
    private bool noSiblings;
    private bool allowSingleExport;
    private List<ScanDataDefinitionModel> subDefinitions;
    /// <summary>
    /// Each new instance gets a translated default name stamped with the local time of its
    /// construction.
    /// </summary>
    private string displayName = Translator._(StringResolver.GetString(-1710203999), DateTime.Now.ToString(StringResolver.GetString(-1710204017)));
    /// <summary>
    /// Defaults to true, unlike the other flags, which start false.
    /// </summary>
    private bool noSameSibling = true;

    [JsonPropertyName("displayName")]
    public string DisplayName
    {
        get
        {
            return displayName;
        }
        set
        {
            displayName = value;
        }
    }


    /// <summary>
    /// The JSON key is "noNameSibling", so payloads must use that spelling to reach NoSameSibling.
    /// </summary>
    [JsonPropertyName("noNameSibling")]
    public bool NoSameSibling
    {
        get
        {
            return noSameSibling;
        }
        set
        {
            noSameSibling = value;
        }
    }

    [JsonPropertyName("noSiblings")]
    public bool NoSiblings
    {
        get
        {
            return noSiblings;
        }
        set
        {
            noSiblings = value;
        }
    }

    [JsonPropertyName("allowSingleExport")]
    public bool AllowSingleExport
    {
        get
        {
            return allowSingleExport;
        }
        set
        {
            allowSingleExport = value;
        }
    }

    [JsonPropertyName("subDefinitions")]
    public List<ScanDataDefinitionModel> SubDefinitions
    {
        get
        {
            return subDefinitions;
        }
        set
        {
            subDefinitions = value;
        }
    }

    IEnumerable<MelnoTec.Scanning.ScanGui.IScanDataDefinition> MelnoTec.Scanning.ScanGui.IScanDataDefinition.Subdefinitions
    {
        get
        {
            // Cast is evaluated lazily, so the result reflects the list's contents when it is
            // enumerated.
            return SubDefinitions?.Cast<MelnoTec.Scanning.ScanGui.IScanDataDefinition>();
        }
    }
}
