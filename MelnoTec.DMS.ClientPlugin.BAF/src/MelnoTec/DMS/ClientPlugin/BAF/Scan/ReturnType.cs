
/*
 * Names two kinds of scan result; Upload, being 0, is the default value.
 */
using System.Drawing.Imaging;


namespace MelnoTec.DMS.ClientPlugin.BAF.Scan
{
    public enum ReturnType
    {
        Upload, Bytes
    }
}
