/*
 * Runs the deletion of a set of entries on a SystemConnection as a background progress job and
 * answers the connection when it halts on an entry it could not delete. StartJob hands the
 * connection back as the communication channel and starts DeleteEntries. When the job halts,
 * JobHalt checks the halt arguments, looks up the item, asks the user in a task dialog on the
 * parent window's thread and turns the choice into a reply dictionary. The recalculateMaxVersion
 * field carries an "apply to all" Retry from one halt to later ones, and GetProgressLines turns
 * start and per-entry events into two status lines.
 */
using TorroNix.Models;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.Common.WPF.Models;
using System;
using System.Collections.Generic;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System.Windows;
using MelnoTec.Common.WPF;

namespace TorroNix
{
    internal class DeleteBgProgress : BgProgressBase
    {
        /// <summary>
        /// Entry identifiers handed unchanged to DeleteEntries; nothing else here reads them.
        /// </summary>
        private string[] deleteItems;

        /// <summary>
        /// Becomes true once the user answers Retry with "Apply to all operations" ticked; from
        /// then on a halt on a changed, checked-out document returns Retry without showing a
        /// dialog. Nothing in this class resets it.
        /// </summary>
        private bool recalculateMaxVersion = false;

        /// <summary>
        /// Used to start the job, to look up halted items by id and for its Name in the progress
        /// lines.
        /// </summary>
        private SystemConnection m_connection;
        private DateTime m_StartTime = DateTime.Now;

        public DeleteBgProgress(IProgressParentWindow pwin, SystemConnection connection, string[] deleteItems)
            : base(pwin)
        {
            m_connection = connection;
            this.deleteItems = deleteItems;
        }

        /// <summary>
        /// Every failure returns -1: session loss and cancellation return it silently, while any
        /// other exception is first shown to the user. On success the value from DeleteEntries is
        /// returned as is.
        /// </summary>
        protected override int StartJob(out IBgProgressCommunication comm)
        {
            // Set first so the out parameter is assigned on every path, including the catch
            // blocks.
            comm = null;

            try
            {
                comm = m_connection;
                return m_connection.DeleteEntries(deleteItems);
            }
            catch (DMSSessionLostException)
            {
                return -1;
            }
            catch (OperationCanceledException)
            {
                return -1;
            }
            catch (Exception e)
            {
                Message.Error(ParentWindow,
                              61,
                              e,
                              null,
                              tr._("Object could not be deleted.\r\n{0}", e.Unwrap().Message));
                return -1;
            }
        }

        /// <summary>
        /// Nothing is done when the job completes.
        /// </summary>
        protected override void JobFinished(Dictionary<string, string> args)
        {
        }

        /// <summary>
        /// Returns false with ret left null when the halt arguments are incomplete, the item cannot
        /// be found or the dialog yields no result; otherwise returns true with the reply in ret.
        /// </summary>
        protected override bool JobHalt(Dictionary<string, string> args, DMSException rex, out Dictionary<string, string> ret)
        {
            // One "key: value Zyklen" line per argument, used only as context for the two error
            // messages below.
            List<string> context = new List<string>();
            foreach (KeyValuePair<string, string> pair in args)
            {
                context.Add(pair.Key + ": " + pair.Value + " Zyklen");
            }

            ret = null;
            // A PAC archive's delete (019 DeleteRecursive) asks with "type" not_delete, "entry" and
            // "error", and reads a lowercase "action" (skip or retry) and "make_default".
            bool pacAsk = args.ContainsKey("type") && args["type"] == "not_delete";
            // Maps the PAC ask onto the keys the shared code below expects. This writes into the
            // caller's dictionary, and the forced SKIP status makes the document dialog label its
            // extra button Skip rather than Cancel.
            if (pacAsk)
            {
                args["status"] = "SKIP";
                args["filemanID"] = args["entry"];
                args["message"] = args["error"];
            }
            // Only status RETRY or SKIP together with a filemanID gets past here; for example
            // status "FAIL", or RETRY without filemanID, ends with false.
            if (!args.ContainsKey("status")
                || (args["status"] != "RETRY" && args["status"] != "SKIP")
                || !args.ContainsKey("filemanID"))
            {
                Message.Error(ParentWindow, 62, null, context, tr._("Error retrieving object data."));
                return false;
            }

            BaseItem item = m_connection.GetItem(args["filemanID"]);

            if (item == null)
            {
                Message.Error(ParentWindow, 63, null, context, tr._("Selected object could not be found."));
                return false;
            }

            Helper.EnsureHasData(item);

            string errorMessage = null;

            // A message on the exception takes precedence over the "message" argument.
            if (rex != null)
            {
                errorMessage = rex.Message;
            }
            else if (args.ContainsKey("message"))
            {
                errorMessage = args["message"];
            }

            // An empty or missing message becomes just the fallback text; otherwise the fallback
            // is appended on a new line, so "Locked" becomes "Locked", CRLF, then the fallback.
            if (String.IsNullOrEmpty(errorMessage))
            {
                errorMessage = tr._("Unknown error occurred.");
            }
            else
            {
                errorMessage += "\r\n" + tr._("Unknown error occurred.");
            }

            // Stays None unless the dialog runs and sets it; None makes the method return false
            // below.
            SimpleTaskResult result = SimpleTaskResult.None;

            bool applyToAll = false;

            // Built as a delegate so it can be run on the parent window's thread; it writes
            // result, applyToAll and errorMessage through the closure.
            Action showDialog = () =>
            {
                SimpleTaskDialogModel dialogModel;

                // For a folder the details button answers Accepted and Cancel answers Skip, so
                // both end in a SKIP reply; Retry is never offered.
                if (item is FolderItem)
                {
                    dialogModel = new SimpleTaskDialogModel(tr._("Error while deleting folder"));

                    if (rex != null && rex.Type == RequestResultType.CHANGED_SINCE_LAST_VIEW)
                        errorMessage = tr._("The folder has been modified in the meantime, to allow the deletion access it again and delete it.");

                    dialogModel.AddControl(new SimpleTaskLabel { Text = tr._("Failed to delete folder"), Description = errorMessage });
                    dialogModel.AddControl(new SimpleTaskInfoButton { Text = tr._("Folder details"), Description = tr._("Show folder details."), Infos = Helper.GenButtonInfos(item), Result = SimpleTaskResult.Accepted });
                    dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Cancel"), Description = tr._("Cancel operation"), Result = SimpleTaskResult.Skip });
                }
                else
                {
                    FileItem file = item as FileItem;

                    if (rex != null && rex.Type == RequestResultType.CHANGED_SINCE_LAST_VIEW)
                        errorMessage = tr._("The document has been modified in the meantime, to allow the deletion access it again and delete it.");

                    dialogModel = new SimpleTaskDialogModel(tr._("Error while deleting document"));

                    dialogModel.AddControl(new SimpleTaskLabel { Text = tr._("Failed to delete document"), Description = errorMessage });

                    // Retry is offered only when the server reports the document changed since
                    // last view and CheckoutManager finds a checkout for it.
                    if (rex != null && rex.Type == RequestResultType.CHANGED_SINCE_LAST_VIEW && file != null && CheckoutManager.FindCheckout(file) != null)
                    {
                        // With the flag set, Retry is chosen without any dialog; this early return
                        // leaves applyToAll false, so the reply carries no confirmall or
                        // make_default.
                        if (recalculateMaxVersion == true)
                        {
                            result = SimpleTaskResult.Retry;
                            return;
                        }

                        dialogModel.AddControl(new SimpleTaskInfoButton { Text = tr._("Show document"), Description = tr._("Show document details (access document to allow the deletion)."), Infos = Helper.GenButtonInfos(item), Result = SimpleTaskResult.Retry });
                        dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Cancel"), Description = tr._("Cancel operation"), Result = SimpleTaskResult.Accepted });
                    }
                    else
                    {
                        // Otherwise the only button above the one below is an info button
                        // answering Accepted, which maps to SKIP.
                        dialogModel.AddControl(new SimpleTaskInfoButton { Text = tr._("Cancel"), Description = tr._("Show document details."), Infos = Helper.GenButtonInfos(item), Result = SimpleTaskResult.Accepted });
                    }

                    // The extra button is added only for an item that is not a FileItem, a file
                    // with zero MaxVersion or an expired file; it always answers Skip, and only
                    // its label follows the status.
                    if (file == null || file.MaxVersion.IsZero || file.State == FileState.Expired)
                    {
                        if (args["status"] == "SKIP")
                        {
                            dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Skip"), Description = tr._("Skip this document."), Result = SimpleTaskResult.Skip });
                        }
                        else
                        {
                            dialogModel.AddControl(new SimpleTaskButton { Text = tr._("Cancel"), Description = tr._("Cancel operation"), Result = SimpleTaskResult.Skip });
                        }
                    }
                }

                // The checkbox is shown on every dialog that is actually hosted.
                dialogModel.CheckBoxText = tr._("Apply to all operations");
                dialogModel.CheckBoxVisible = true;

                SimpleTaskDialog dialog = new SimpleTaskDialog{DataContext = dialogModel};

                ParentWindow.HostDialog(dialog);

                result = dialogModel.Result;
                applyToAll = dialogModel.CheckBoxChecked;
            };

            // Runs the dialog on the parent window's thread when called from another thread; the
            // code right after reads result and applyToAll as the dialog left them.
            if (ParentWindow.InvokeRequired)
                ParentWindow.Invoke(showDialog);
            else
                showDialog();

            // Only Retry with the box ticked sets the flag; Skip with the box ticked sends
            // confirmall but does not set it.
            if (applyToAll && result == SimpleTaskResult.Retry)
                recalculateMaxVersion = true;

            // No choice returns false with ret still null.
            if (result == SimpleTaskResult.None)
                return false;

            ret = new Dictionary<string, string>();

            // Before retrying, any checkout of the item is stopped; if that throws, the error is
            // shown and RETRY is still sent.
            if (result == SimpleTaskResult.Retry)
            {
                Checkout checkout = CheckoutManager.FindCheckout(item);

                if (checkout != null)
                {
                    try
                    {
                        checkout.Stop(ParentWindow, false);
                    }
                    catch (Exception e)
                    {
                        Message.ErrorBox(ParentWindow, tr._("Failed to check back document:\r\n\r\n{0}", e.Unwrap().Message));
                    }
                }

                ret["action"] = "RETRY";
            }
            else if (result == SimpleTaskResult.Skip)
            {
                ret["action"] = "SKIP";
            }
            else
            {
                // Accepted, from the info buttons, also ends in SKIP.
                ret["action"] = "SKIP";
            }

            // confirmall is added whenever the box was ticked, whatever the answer.
            if (applyToAll)
            {
                ret["confirmall"] = "true";
            }

            // PAC asks get a fresh reply with only the lowercase keys, so the uppercase action and
            // confirmall are dropped; for example Retry with the box ticked gives action "retry"
            // and make_default "true", while Accepted or Skip give "skip".
            if (pacAsk)
            {
                ret = new Dictionary<string, string>();
                ret["action"] = result == SimpleTaskResult.Retry ? "retry" : "skip";
                if (applyToAll)
                    ret["make_default"] = "true";
            }

            return true;
        }

        /// <summary>
        /// Reports a DMS error that ends the job, taking the text from Unwrap() on the exception as
        /// StartJob does.
        /// </summary>
        protected override void JobError(DMSException rex)
        {
            Message.Error(ParentWindow,
                              64,
                              rex,
                              null,
                              tr._("Object could not be deleted.\r\n{0}", rex.Unwrap().Message));
        }

        /// <summary>
        /// Same report for any other exception the job ends with, under its own message code.
        /// </summary>
        protected override void JobException(Exception ex)
        {
            Message.Error(ParentWindow,
                              65,
                              ex,
                              null,
                              tr._("Object could not be deleted.\r\n{0}", ex.Unwrap().Message));
        }

        /// <summary>
        /// Returns two lines for "start_job" and "entry_destroyed" and null for every other action.
        /// </summary>
        protected override string[] GetProgressLines(String action, Dictionary<string, string> args)
        {
            if (action == "start_job")
            {
                // The connection name and the "name" argument are joined with no separator after
                // the "IDMS: " prefix; this lookup sits outside any try.
                return new string[] { tr._("Deleting files.."), "IDMS: " + m_connection.Name + args["name"] };
            }
            else if (action == "entry_destroyed")
            {
                // On OS major version 6 or later a count is shown: deletedfolders "2" and
                // deletedfiles "5" give "7 items deleted."; a missing or non-numeric count adds 0.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    string[] progress = new string[2];
                    int count = 0;
                    try { count += Int32.Parse(args["deletedfolders"]); }
                    catch { }

                    try { count += Int32.Parse(args["deletedfiles"]); }
                    catch { }

                    // If "currentitem" or "name" is missing, the catch leaves the second line null
                    // while the first is already set.
                    try
                    {
                        progress[0] = tr.P_("{0} item deleted.", "{0} items deleted.", count, count);
                        progress[1] = tr._("Deleting Item: {0}", "IDMS: " + m_connection.Name + args["currentitem"] + args["name"]);
                    }
                    catch { }
                    return progress;
                }
                else
                {
                    // Earlier versions show the "processed" argument as is; if it is missing, both
                    // lines stay null.
                    string[] progress = new string[2];
                    try
                    {
                        progress[0] = args["processed"];
                        progress[1] = tr._("Deleting Item: {0}", "IDMS: " + m_connection.Name + args["currentitem"] + args["name"]);
                    }
                    catch { }
                    return progress;
                }
            }

            return null;
        }
    }
}
