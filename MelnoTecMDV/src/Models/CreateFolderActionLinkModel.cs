/*
 * Builds an action link that encodes a target folder id and four option flags. Each flag setter
 * whose value actually changes rebuilds ActionLink immediately, so the link follows the flags as
 * the user edits them. The link content is a DMSActionLink serialized to JSON, UTF-8 encoded, and
 * passed with the connection to ActionLink.CreateLink.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.Models;

internal class CreateFolderActionLinkModel : BindableClass
{
    private string m_folderId;
    private SystemConnection m_connection;

    /// <summary>
    /// The connection and folder id are stored before the flags are set, because any flag that
    /// changes calls UpdateActionLink at once.
    /// </summary>
    public CreateFolderActionLinkModel(SystemConnection connection, string folderId)
    {
        m_connection = connection;
        m_folderId = folderId;
        ShowDestinationDialog = false;
        DoVersion = true;
        ShowVersionDialog = true;
        DoArchive = false;
    }

    public bool ShowDestinationDialog { get => GetProperty(() => ShowDestinationDialog); set { if (SetProperty(() => ShowDestinationDialog, value)) { UpdateActionLink(); } } }

    public bool DoVersion { get => GetProperty(() => DoVersion); set { if (SetProperty(() => DoVersion, value)) { UpdateActionLink(); } } }

    public bool ShowVersionDialog { get => GetProperty(() => ShowVersionDialog); set { if (SetProperty(() => ShowVersionDialog, value)) { UpdateActionLink(); } } }

    public bool DoArchive { get => GetProperty(() => DoArchive); set { if (SetProperty(() => DoArchive, value)) { UpdateActionLink(); } } }

    public string ActionLink { get => GetProperty(() => ActionLink); set => SetProperty(() => ActionLink, value); }

    public void UpdateActionLink()
    {
        var action = new DMSActionLink();
        action.Action = "?";
        // There is one character per flag in this fixed order, '0' for true and '1' for false, so
        // the constructor defaults (false, true, true, false) give "1001".
        action.Param = (ShowDestinationDialog ? "0" : "1") + (DoVersion ? "0" : "1") + (ShowVersionDialog ? "0" : "1") + (DoArchive ? "0" : "1");
        action.Data = m_folderId;

        var data = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(action));

        this.ActionLink = TorroNix.ActionLink.CreateLink(m_connection, data, "?");
    }
}
