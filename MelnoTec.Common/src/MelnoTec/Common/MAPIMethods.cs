using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MelnoTec.Common
{
    /// <summary>
    /// MAPI declarations the Office add-in needs to write an Outlook item as a MIME (.eml) file:
    /// the converter session of the MAPI subsystem and the values its calls take.
    /// </summary>
    public static class MAPIMethods
    {
        /// <summary>Class id of the MAPI converter session.</summary>
        public static readonly Guid CLSID_IConverterSession = new Guid("4e3a7680-b77a-11d0-9da5-00c04fd65685");

        public enum ENCODINGTYPE
        {
            IET_QP = 3
        }

        public enum MIMESAVETYPE
        {
            SAVE_RFC1521 = 1
        }

        [Flags]
        public enum MAPITOMIMEFLAGS
        {
            CCSF_SMTP = 0x0002
        }

        /// <summary>The MAPI message behind an Outlook item (its MAPIOBJECT).</summary>
        [ComImport, Guid("00020307-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMessage
        {
        }

        /// <summary>
        /// The converter session; its methods stand in vtable order up to the last one called.
        /// </summary>
        [ComImport, Guid("4b401570-b77b-11d0-9da5-00c04fd65685"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IConverterSession
        {
            [PreserveSig] int SetAdrBook(IntPtr pab);
            [PreserveSig] int SetEncoding(ENCODINGTYPE et);
            [PreserveSig] int PlaceHolder1();
            [PreserveSig] int MIMEToMAPI(IStream pstm, IMessage pmsg, IntPtr pszSrcSrv, uint ulFlags);
            [PreserveSig] int MAPIToMIMEStm(IMessage pmsg, IStream pstm, MAPITOMIMEFLAGS ulFlags);
            [PreserveSig] int PlaceHolder2();
            [PreserveSig] int PlaceHolder3();
            [PreserveSig] int PlaceHolder4();
            [PreserveSig] int SetTextWrapping(bool fWrapText, uint ulWrapWidth);
            [PreserveSig] int SetSaveFormat(MIMESAVETYPE mstSaveFormat);
        }
    }
}
