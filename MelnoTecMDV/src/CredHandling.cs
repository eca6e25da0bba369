#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.ComponentModel;
using MelnoTec.DMS.Connection.Types;
using Microsoft.Win32.SafeHandles;

#endregion Using Directives

namespace TorroNix
{
    /// <summary>
    /// Class to read, write and delete generic Microsoft Windows credentials.
    /// </summary>
    internal class CredHandling
    {
        /// <summary>
        /// The type of the credential to be saved.
        /// </summary>
        public enum CredentialType : int
        {
            /// <summary>
            /// Generic credential.
            /// </summary>
            Generic = 1,

            /// <summary>
            /// Domain password credential.
            /// </summary>
            DomainPassword = 2,

            /// <summary>
            /// Domain certificate credential.
            /// </summary>
            DomainCertificate = 3,

            /// <summary>
            /// Domain visible password credential.
            /// </summary>
            DomainVisiblePassword = 4,

            /// <summary>
            /// Generic certificate credential.
            /// </summary>
            GenericCertificate = 5,

            /// <summary>
            /// Domain extended credential.
            /// </summary>
            DomainExtended = 6,

            /// <summary>
            /// Maximum supported cred type info.
            /// </summary>
            Maximum = 7,

            /// <summary>
            /// Used for PAC session token
            /// </summary>
            MaximumEx = 0x03EF,
        }

        /// <summary>
        /// The persistence setting of the credential.
        /// </summary>
        public enum CredentialPersistence : uint
        {
            /// <summary>
            /// The credential persists for the life of the logon session.
            /// </summary>
            Session = 1,

            /// <summary>
            /// The credential persists for all subsequent logon sessions on this PC. This option is visible to the user.
            /// </summary>
            LocalMachine = 2,

            /// <summary>
            /// The credential persists for all subsequent logon sessions on this domain. This option is visible to the user.
            /// </summary>
            Enterprise = 3,
        }

        /// <summary>
        /// Represents the state of the save to secure storage checkbox.
        /// </summary>
        public enum SaveType
        {
            Unselected = 0, //The checkbox is cleared.
            Selected = 1, //The checkbox is selected.
            Hidden = 2, //The dialog does not have a checkbox.
        }

        #region Extern Structure

        /// <summary>
        /// Internal class to export the native extern struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CREDENTIAL
        {
            /// <summary>
            /// Field order and types must match the native CREDENTIAL layout. Every pointer field
            /// is nint.
            /// </summary>
            public uint Flags;
            public CredentialType Type;
            public nint TargetName;
            public nint Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            /// <summary>
            /// The size is in bytes, not characters.
            /// </summary>
            public uint CredentialBlobSize;
            public nint CredentialBlob;
            public CredentialPersistence Persist;
            public uint AttributeCount;
            public nint Attributes;
            public nint TargetAlias;
            public nint UserName;
        };

        #endregion Extern Structure

        #region Credential Safe Handle Class

        /// <summary>
        /// Credential safe handle class for internal use.
        /// </summary>
        internal sealed class CredentialSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Internal constructor.
            /// </summary>
            public CredentialSafeHandle() : base(true)
            { }

            /// <summary>
            /// Overrlide to unmanage the handle.
            /// </summary>
            override protected bool ReleaseHandle()
            {
                // Releases memory that CredRead allocated. The base(true) constructor makes this
                // handle its owner.
                return CredFree(handle);
            }

            /// <summary>
            /// Gets native CERDENTIAL structure from the associated handle.
            /// </summary>
            public CREDENTIAL GetCredential()
            {
                if (IsInvalid)
                {
                    throw new InvalidOperationException("Invalid CriticalHandle!");
                }

                // This copies only the struct. Its string pointers still point into native memory
                // that the handle frees, so read them before disposing.
                return (CREDENTIAL)Marshal.PtrToStructure(handle, typeof(CREDENTIAL));
            }
        }

        #endregion Credential Safe Handle Class

        #region External Methods

        /// <summary>
        /// The imports load Advapi32 only from System32. SetLastError lets callers read the native
        /// error code.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool CredRead(string target, CredentialType type, int reservedFlag, out CredentialSafeHandle credentialPtr);

        [DllImport("Advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool CredDelete(string target, CredentialType type, int reservedFlag);

        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] UInt32 flags);

        [DllImport("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool CredFree([In] nint cred);

        #endregion External Methods

        /// <summary>
        /// Credential class with properties after the credential have been read.
        /// </summary>
        public sealed class Credential
        {
            private readonly CredentialType type;
            private readonly string target;
            private readonly string username;
            private readonly string password;
            private readonly string comment;

            /// <summary>
            /// Public constructor.
            /// </summary>
            public Credential(CredentialType credentialType, string applicationName, string userName, string password, string comment)
            {
                this.target = applicationName;
                this.username = userName;
                this.password = password;
                this.type = credentialType;
                this.comment = comment;
            }

            #region Private Accessors

            /// <summary>
            /// Type property accessor.
            /// </summary>
            public CredentialType CredentialType
            {
                get { return this.type; }
            }

            /// <summary>
            /// Target property accessor for internal use.
            /// </summary>
            public string ApplicationName
            {
                get { return this.target; }
            }

            /// <summary>
            /// Username property accessor.
            /// </summary>
            public string UserName
            {
                get { return this.username; }
            }

            /// <summary>
            /// Password property accessor.
            /// </summary>
            public string Password
            {
                get { return this.password; }
            }

            /// <summary>
            /// Comment property accessor.
            /// </summary>
            public string Comment
            {
                get { return this.comment; }
            }

            /// <summary>
            /// String representation for the instance and TargetName property accessor.
            /// </summary>
            public override string ToString()
            {
                return String.Format("Type: {0}, ApplicationName: {1}, Username: {2}, Password: {3}, Comment: {4}",
                    this.CredentialType, ApplicationName, UserName, Password, Comment);
            }

            #endregion Private Accessors
        }

        /// <summary>
        /// Reads generic credential.
        /// </summary>
        /// <param name="applicationName">Target name.</param>
        /// <returns>Returns the credential.</returns>
        public static Credential ReadCredential(string applicationName)
        {
            // Any failure of CredRead, not only a missing target, gives null.
            bool returnValue = false;
            CredentialSafeHandle credential;
            returnValue = CredRead(applicationName, CredentialType.Generic, 0, out credential);
            using (credential)
            {
                if (returnValue)
                {
                    // Conversion runs inside the using block because the pointers die when the
                    // handle is freed.
                    return ConvertCredential(credential.GetCredential());
                }
                else
                {
                    return null;
                }
            }
        }

        public static bool HasSavedCredential(string applicationName)
        {
            bool returnValue = false;
            CredentialSafeHandle credential;
            returnValue = CredRead(applicationName, CredentialType.Generic, 0, out credential);
            using (credential)
            {
                if (returnValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Converts the native CREDENTIAL structure to a Credential instance.
        /// </summary>
        private static Credential ConvertCredential(CREDENTIAL credential)
        {
            string target = Marshal.PtrToStringUni(credential.TargetName);
            string username = Marshal.PtrToStringUni(credential.UserName);
            string password = null;
            if (credential.CredentialBlob != IntPtr.Zero)
            {
                // The blob carries no terminator, so its length comes from the byte size. For
                // example, 10 bytes gives 5 characters.
                password = Marshal.PtrToStringUni(credential.CredentialBlob, (int)credential.CredentialBlobSize / sizeof(char));
            }

            string comment = Marshal.PtrToStringUni(credential.Comment);

            return new Credential(credential.Type, target, username, password, comment);
        }

        /// <summary>
        /// Writes a generic credential.
        /// </summary>
        /// <param name="applicationName">Target name.</param>
        /// <param name="userName">Username.</param>
        /// <param name="secret">Password.</param>
        /// <param name="persistence">Where the credential to be saved.</param>
        public static void WriteCredential(string applicationName, string userName, string secret,
            CredentialPersistence persistence)
        {
            WriteCredential(applicationName, userName, secret, null, persistence);
        }

        /// <summary>
        /// Writes a generic credential with a comment.
        /// </summary>
        /// <param name="applicationName">Target Name.</param>
        /// <param name="userName">Username.</param>
        /// <param name="secret">Password.</param>
        /// <param name="comment">Comment.</param>
        /// <param name="persistence">Where the credential to be saved.</param>
        public static void WriteCredential(string applicationName, string userName, string secret,
            string comment, CredentialPersistence persistence)
        {
            if (applicationName == null)
            {
                throw new ArgumentNullException("applicationName");
            }

            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (secret == null)
            {
                throw new ArgumentNullException("secret");
            }

            // Two bytes per UTF-16 char. For example, 1280 characters make 2560 bytes, the maximum
            // on version 6.1 and later.
            int secretSize = secret.Length * sizeof(char);
            if (Environment.OSVersion.Version < new Version(6, 1))
            {
                //before Win7
                if (secretSize > 512)
                {
                    throw new ArgumentOutOfRangeException("secret", "The secret message has exceeded 512 bytes.");
                }
            }
            else
            {
                //win7 and after
                if (secretSize > 5 * 512)
                {
                    throw new ArgumentOutOfRangeException("secret", "The secret message has exceeded 2560 bytes.");
                }
            }

            // The limit counts characters, not bytes.
            if (comment != null && comment.Length > 255)
            {
                throw new ArgumentOutOfRangeException("comment", "The comment has too many characters.");
            }

            // The pointers start at zero so the finally block can free whichever ones were
            // allocated. Freeing a zero pointer does nothing.
            nint commentPtr = IntPtr.Zero;
            nint targetPtr = IntPtr.Zero;
            nint secretPtr = IntPtr.Zero;
            nint userNamePtr = IntPtr.Zero;

            try
            {
                // A null comment is passed as a zero pointer, which the overload without a comment
                // relies on.
                commentPtr = (comment != null) ? Marshal.StringToCoTaskMemUni(comment) : IntPtr.Zero;
                targetPtr = Marshal.StringToCoTaskMemUni(applicationName);
                secretPtr = Marshal.StringToCoTaskMemUni(secret);
                userNamePtr = Marshal.StringToCoTaskMemUni(userName);

                CREDENTIAL credential = new CREDENTIAL
                {
                    AttributeCount = 0,
                    Attributes = IntPtr.Zero,
                    Comment = commentPtr,
                    TargetAlias = IntPtr.Zero,
                    Type = CredentialType.Generic,
                    Persist = persistence,
                    CredentialBlobSize = (UInt32)secretSize,
                    TargetName = targetPtr,
                    CredentialBlob = secretPtr,
                    UserName = userNamePtr
                };
                bool written = CredWrite(ref credential, 0);
                // The error is read right after CredWrite, before any other call can overwrite it.
                int lastError = Marshal.GetLastWin32Error();
                if (!written)
                {
                    throw new Win32Exception(lastError, "CredWrite failed with the error code "
                        + lastError.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".");
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(commentPtr);
                Marshal.FreeCoTaskMem(targetPtr);
                Marshal.FreeCoTaskMem(secretPtr);
                Marshal.FreeCoTaskMem(userNamePtr);
            }
        }

        /// <summary>
        /// Deletes a generic credential.
        /// </summary>
        /// <param name="applicationName">Target name.</param>
        public static void DeleteCredential(string applicationName)
        {
            if (applicationName == null)
            {
                throw new ArgumentNullException("applicationName");
            }

            // Any failure throws, including a target that does not exist.
            if (!CredDelete(applicationName, CredentialType.Generic, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
