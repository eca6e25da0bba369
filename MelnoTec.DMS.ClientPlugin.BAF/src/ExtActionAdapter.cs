/*
 * Runs an external action on a server for a set of local files and maps the server's answer back
 * into return objects. The constructor decodes UTF-8 JSON action data and rejects a null result.
 * PerformFileAction opens every main file and sub-file as a read stream and sends them on a worker
 * task over the BAF connection. Meanwhile it shows a wait window through the parent, then blocks
 * on the result. A returned action link is first tried as an in-app dispatch, with a link window
 * as the fallback, and returned files get links built from their server-relative paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.BAF.ExternalActions;
using MelnoTec.SME.GUI;

internal sealed class ExtActionAdapter : IExtAction
{
    private ConnectionAddon addon;
    private ActionData data;

    public ExtActionAdapter(ConnectionAddon addon, byte[] actionData)
    {
        this.addon = addon;
        // JSON text "null" deserializes to null and triggers the exception below, while malformed
        // JSON throws from Deserialize itself.
        SetData(JsonSerializer.Deserialize<ActionData>(Encoding.UTF8.GetString(actionData)));

        if (Data == null)
        {
            throw new Exception(tr._("Für die Erweiterung wurden keine Action-Daten definiert."));
        }
    }

    public ActionData Data => data;

    private void SetData(ActionData data)
    {
        this.data = data;
    }

    public IExtActionMainFileDataReturn[] PerformFileAction(IParentWindow parent, IExtActionMainFileData[] files)
    {
        Task<ExtActionResult> t = Task.Run(async () =>
        {
            // Every stream opened is recorded here, so the finally block releases them whether the
            // server call succeeds or throws, including when an OpenRead fails partway through.
            List<IDisposable> toDispose = new List<IDisposable>();
            try
            {
                var result = await addon.BAFConnection.ExecuteExtAction(Data.ApplicationId,
                    Data.ActionId,
                    files.Select(f =>
                    {
                        var callbackFile = new ExtActionMainFileData
                        {
                            Id = f.SourceId,
                            FieldData = f.FieldData,
                            FileName = f.FileName,
                            Stream = File.OpenRead(f.SourceFile)
                        };

                        toDispose.Add(callbackFile.Stream);

                        // A file with null SubFiles sends null rather than an empty array.
                        callbackFile.SubFiles = f.SubFiles?.Select(sf =>
                        {
                            var subFile = new ExtActionFileData
                            {
                                Id = sf.SourceId,
                                FileName = sf.FileName,
                                Stream = File.OpenRead(sf.SourceFile)
                            };

                            toDispose.Add(subFile.Stream);
                            return subFile;
                        }).ToArray();
                        return callbackFile;
                    }).ToArray());

                return result;
            }
            finally
            {
                foreach (var disposable in toDispose)
                {
                    {
                        try
                        {
                            // Each disposal error is swallowed, so one failing stream does not
                            // keep the rest from being closed.
                            disposable.Dispose();
                        }
                        catch { }
                    }
                }

            }
        });

        // Invoke runs on the parent's thread, and the running task t is handed to WaitWindow.Show
        // together with the message.
        parent.Invoke(() => WaitWindow.Show(tr._("Die Aktion wird auf dem Server ausgeführt. Bitte warten ..."), t, parent.ToIWindow()));

        // Result blocks the caller until the task finishes, and a failed server call surfaces here
        // wrapped in an AggregateException.
        var actionResult = t.Result;

        if (!string.IsNullOrEmpty(actionResult.ActionLink))
        {
            // The dispatch is queued with InvokeAsync, so the returned file data does not wait for
            // it.
            parent.InvokeAsync(() =>
            {
                // The leading slashes are trimmed and "app" is prefixed, so an ActionLink of
                // "/orders/7" is dispatched as "apporders/7".
                BAFWindowModel.DispatchLink(addon, Data.ApplicationId, "app" + actionResult.ActionLink.TrimStart('/'),
                        3000)
                    .ContinueWith(dispatchTask =>
                    {
                        // A faulted or canceled dispatch also falls through and opens the link
                        // window.
                        if (dispatchTask.Status == TaskStatus.RanToCompletion && dispatchTask.Result)
                        {
                            return;
                        }

                        // The link window receives the untrimmed ActionLink, not the
                        // "app"-prefixed form that was dispatched.
                        BafLinks.OpenLinkWindow(addon, new BafLinks.LinkData
                        {
                            AppId = Data.ApplicationId,
                            Link = actionResult.ActionLink
                        }, parent?.Id);
                    });
            });
        }
        
        // A null Files list returns null rather than an empty array, and a file or sub-file with
        // an empty Link gets a null FileLink.
        return actionResult.Files?.Select(f => new ExtActionMainFileDataReturn
        {
            SourceId = f.Id,
            FileLink = !string.IsNullOrEmpty(f.Link) ? 
                BafLinks.CreateLink(addon, Data.ApplicationId, f.Link, null, null) : 
                null,
            FileId = f.FileId,
            SubFiles = f.SubFiles?.Select(sf => new ExtActionFileDataReturn()
            {
                SourceId = sf.Id,
                FileLink = !string.IsNullOrEmpty(sf.Link) ?
                    BafLinks.CreateLink(addon, Data.ApplicationId, sf.Link, null, null) :
                    null,
                FileId = sf.FileId
            }).ToArray()
        }).ToArray();
    }

    
}
