using SmartScan.Interface;
using SMEGUIComponents;

using System.Drawing.Imaging;


namespace MelnoTec.DMS.ClientPlugin.BAF.Scan
{
    public enum ReturnType
    {
        Upload, Bytes
    }
}
