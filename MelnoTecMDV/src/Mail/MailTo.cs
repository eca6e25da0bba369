using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TorroNix.Mail
{
    internal enum MailRecipientType
    {
        /// <summary>
        /// The values are the Simple MAPI recipient classes passed as recipClass, so they start at
        /// 1.
        /// </summary>
        To = 1,
        CC = 2,
        BCC = 3,
    }

    /// <summary>The mail client refused or failed the mail (MAPI error code).</summary>
    internal class MAPIException : Exception
    {
        public MAPIException(int code) : base(Describe(code))
        {
            Code = code;
        }

        public int Code { get; }

        private static string Describe(int code)
        {
            switch (code)
            {
                case 1: return "The user aborted the mail.";
                case 2: return "The mail could not be sent (general MAPI failure).";
                case 3: return "Logging on to the mail system failed.";
                case 5: return "There is not enough memory to send the mail.";
                case 11: return "An attachment was not found.";
                case 12: return "An attachment could not be opened.";
                case 14: return "A recipient is unknown.";
                case 15: return "There are too many recipients.";
                case 25: return "A recipient is ambiguous.";
                default: return $"The mail client reported error {code}.";
            }
        }
    }

    /// <summary>
    /// A mail handed to the default mail client (Simple MAPI): recipients, attachments (with the name
    /// the receiver sees), then SendMail opens it for the user (or sends it without a dialog).
    /// </summary>
    internal class MailTo
    {
        private readonly List<Tuple<string, MailRecipientType>> m_recipients = new List<Tuple<string, MailRecipientType>>();
        private readonly List<Tuple<string, string>> m_attachments = new List<Tuple<string, string>>();

        public void AddRecipient(string address, MailRecipientType type = MailRecipientType.To)
        {
            // Blank addresses are skipped without notice.
            if (!string.IsNullOrWhiteSpace(address))
                m_recipients.Add(Tuple.Create(address, type));
        }

        /// <summary>Attaches a file; displayName is the name the receiver sees (the file's name when null).</summary>
        public void AddAttachment(string path, string displayName = null)
        {
            // The path is not checked here; a missing file is reported by the mail client at
            // sending (code 11).
            m_attachments.Add(Tuple.Create(path, displayName ?? Path.GetFileName(path)));
        }

        /// <summary>Hands the mail to the mail client; showDialog lets the user edit it before sending.</summary>
        public void SendMail(string subject, string body, bool showDialog)
        {
            // LOGON_UI lets the client ask for a logon; without MAPI_DIALOG the mail is sent
            // without the user seeing it.
            const int MAPI_LOGON_UI = 0x1, MAPI_DIALOG = 0x8, SUCCESS = 0, USER_ABORT = 1;
            // Every unmanaged block goes here and is freed in finally, also when MAPISendMail
            // fails or throws.
            var allocated = new List<IntPtr>();
            try
            {
                var message = new MapiMessage
                {
                    subject = subject,
                    noteText = body,
                    recipCount = m_recipients.Count,
                    recips = AllocArray(m_recipients.Select(r => new MapiRecipDesc { recipClass = (int)r.Item2, name = r.Item1, address = "SMTP:" + r.Item1 }).ToArray(), allocated),
                    fileCount = m_attachments.Count,
                    files = AllocArray(m_attachments.Select(a => new MapiFileDesc { position = -1, path = a.Item1, name = a.Item2 }).ToArray(), allocated),
                };
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | (showDialog ? MAPI_DIALOG : 0), 0);
                // Cancelling the dialog (code 1) is not treated as an error.
                if (result != SUCCESS && result != USER_ABORT)
                    throw new MAPIException(result);
            }
            finally
            {
                foreach (var p in allocated)
                    Marshal.FreeHGlobal(p);
            }
        }

        private static IntPtr AllocArray<T>(T[] items, List<IntPtr> allocated)
        {
            // An empty list passes a null pointer together with a count of 0.
            if (items.Length == 0)
                return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(T));
            // One block holds all elements; for example, 3 recipients of 40 bytes each on 64-bit
            // take 120 bytes.
            IntPtr block = Marshal.AllocHGlobal(size * items.Length);
            allocated.Add(block);
            for (int i = 0; i < items.Length; i++)
                Marshal.StructureToPtr(items[i], new IntPtr(block.ToInt64() + i * size), false);
            return block;
        }

        /// <summary>
        /// Simple MAPI takes ANSI strings, so text outside the system code page cannot pass
        /// unchanged.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// A class, so it is passed as a pointer as MAPISendMail expects; field order and types
        /// must match MAPI's MapiMessage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }

    /// <summary>Which mail client Windows uses for mail (HKCU, else HKLM "Software\Clients\Mail").</summary>
    internal static class EMailClientDetection
    {
        public static string DefaultMailClient()
        {
            try
            {
                // HKCU wins whenever its key exists; the key's default value names the client.
                // Null when neither key exists.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Clients\Mail") ?? Registry.LocalMachine.OpenSubKey(@"Software\Clients\Mail"))
                    return key?.GetValue(null) as string;
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Matched anywhere in the name, ignoring case; with no client found, the lifted comparison
        /// yields false.
        /// </summary>
        public static bool IsOutlookDefaultMailClient() => DefaultMailClient()?.IndexOf("Outlook", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
