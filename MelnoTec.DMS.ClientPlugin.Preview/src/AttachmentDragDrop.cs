/*
 * Extension methods that offer a provider's single file as a virtual file for drag-and-drop or the
 * clipboard. StartTransfer builds a VirtualFileDataObject with one descriptor, then chooses by
 * file size between copying the content inside a background progress job and handing out a wrapped
 * stream; finally it runs the given action. Streams handed out are tracked in one list, closed by
 * the second delegate given to VirtualFileDataObject, and also closed after the action returns
 * unless the first delegate has set completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview;
using MelnoTec.SME.GUI.Progress;
using DataFormats = System.Windows.Forms.DataFormats;
internal static class AttachmentDragDrop
{
    public static void DragFiles(this IFileActionProvider provider, IParentWindow parentWindow)
    {
        // Errors from DoDragDrop are logged and shown in an error box whose text is looked up by
        // id and filled with the unwrapped exception message.
        StartTransfer(parentWindow, provider, delegate (VirtualFileDataObject dataObject)
        {
            try
            {
                VirtualFileDataObject.DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll, null);
            }
            catch (Exception exception)
            {
                Logging.WriteException(exception);
                MelnoTec.Common.WPF.Message.ErrorBox(null, Translator.@_(StringTable.Lookup(680020808), new object[]
                {
                        exception.Unwrap().Message
                }));
            }
        });
    }
    public static void CopyFiles(this IFileActionProvider provider, IParentWindow parentWindow)
    {
        StartTransfer(parentWindow, provider, delegate (VirtualFileDataObject dataObject)
        {
            global::System.Windows.Forms.Clipboard.SetDataObject(dataObject);
        });
    }
    private static void StartTransfer(IParentWindow parentWindow, IFileActionProvider provider, Action<VirtualFileDataObject> action)
    {
        // completed is set only by the first delegate passed to VirtualFileDataObject; if it is
        // still false after the action returns, the tracked streams are closed here.
        bool completed = false;
        // Every access to this list takes its lock, since streams are added and closed from the
        // delegates as well as from this method.
        List<Stream> openStreams = new List<Stream>();
        VirtualFileDataObject virtualFileDataObject = new VirtualFileDataObject(delegate (VirtualFileDataObject s)
        {
            completed = true;
        }, delegate (VirtualFileDataObject s)
        {
            lock (openStreams)
            {
                foreach (Stream stream in openStreams)
                {
                    stream.Close();
                }
            }
        });
        virtualFileDataObject.IsAsynchronous = true;
        VirtualFileDataObject.FileDescriptor[] descriptors = new VirtualFileDataObject.FileDescriptor[1];
        global::MelnoTec.DMS.ClientPlugin.Preview.FileInformation fileInfo = provider.GetFileInfo();
        descriptors[0] = new VirtualFileDataObject.FileDescriptor
        {
            Name = fileInfo.Filename,
            Length = fileInfo.Length
        };
        long? length = descriptors[0].Length;
        // The limit is 64 MiB: a known length below it, or an unknown length, takes the progress
        // copy, while a known length of 64 MiB or more gets a stream; 10 MB copies with progress,
        // 100 MB streams.
        long streamingThreshold = 67108864L;
        bool copyWithProgress = (length.GetValueOrDefault() < streamingThreshold & length != null) || (descriptors[0].Length == null);
        if (copyWithProgress)
        {
            descriptors[0].CopyToStream = delegate (Stream s)
            {
                // The source waits on this task, so the CopyToStream call returns only after the
                // background job ends, and an error in the job comes back from Wait wrapped in an
                // AggregateException.
                TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
                ProgressWrapper.RunBackgroundJob(null, parentWindow, delegate (IProgressParentWindow progressWindow)
                {
                    try
                    {
                        using (Stream stream = provider.OpenStream())
                        {
                            stream.CopyTo(s);
                        }
                        taskCompletionSource.SetResult(true);
                    }
                    catch (global::System.Exception ex)
                    {
                        taskCompletionSource.SetException(ex);
                    }
                }, true);
                taskCompletionSource.Task.Wait();
            };
        }
        else
        {
            descriptors[0].GetIStream = delegate
            {
                // Each request opens a new stream and adds it to the list so it is closed with the
                // others later.
                Stream openedStream = provider.OpenStream();
                lock (openStreams)
                {
                    openStreams.Add(openedStream);
                }
                // Length always has a value here, because unknown lengths take the progress
                // branch.
                return new StreamWrapper(openedStream, descriptors[0].Length.HasValue ? descriptors[0].Length.Value : 0L);
            };
        }
        virtualFileDataObject.SetData(descriptors);
        // Registers a clipboard format by a looked-up name and sets it with an empty payload; the
        // format id is cast to short.
        virtualFileDataObject.SetData((short)DataFormats.GetFormat(StringTable.Lookup(680020886)).Id, new byte[0]);
        virtualFileDataObject.PreferredDropEffect = new DragDropEffects?(DragDropEffects.Copy);
        action.Invoke(virtualFileDataObject);
        if (!completed)
        {
            lock (openStreams)
            {
                foreach (Stream stream in openStreams)
                {
                    stream.Close();
                }
            }
        }
    }
}
