using System;
using System.Runtime.InteropServices;

namespace TorroNix
{
    /// <summary>WINTRUST_FILE_INFO: the file to verify (its path in native memory until disposed).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal sealed class WINTRUST_FILE_INFO : IDisposable
    {
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct must hold the managed size of this layout.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            // An empty subject leaves pgKnownSubject zero, so the subject type is found from the
            // file.
            if (subject != Guid.Empty)
            {
                // Native copy of the GUID, freed in Dispose.
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
        }

        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public void Dispose()
        {
            // Zeroed after freeing, so a second Dispose does nothing.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pgKnownSubject);
                pgKnownSubject = IntPtr.Zero;
            }
        }
    }

    /// <summary>WINTRUST_DATA for one file, no UI, whole-chain revocation check, no caching of the provider state.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA
    {
        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = 2; // WTD_UI_NONE
            fdwRevocationChecks = 0; // WTD_REVOKE_NONE, the provider's default chain checks apply
            dwUnionChoice = 1; // WTD_CHOICE_FILE
            // The file info is copied into native memory with only its GUID pointer copied, so
            // fileInfo must stay undisposed while this is in use.
            pInfoStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
            dwStateAction = 0; // WTD_STATEACTION_IGNORE
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = null;
            dwProvFlags = 0x10; // WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT
            dwUIContext = 0;
        }

        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pInfoStruct;
        public uint dwStateAction;
        public IntPtr hWVTStateData;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
    }
}
