/*
 * Exposes one entry of an OutlookDataObjectWpf as an IStreamProvider. The name comes from the
 * OutlookDataFile, and the content is fetched by the stored index.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System.IO;

    using MelnoTec.Common;

    internal class OutlookStreamProvider : IStreamProvider
    {
        OutlookDataFile _odf;
        OutlookDataObjectWpf _odo;
        int _cur;

        public OutlookStreamProvider(OutlookDataObjectWpf odo, int idx, OutlookDataFile odf)
        {
            this._odo = odo;
            this._odf = odf;
            this._cur = idx;
        }

        public string Filename
        {
            get {
                return _odf.FileName;
            }
        }

        public Stream GetStream()
        {
            // Fetches from the data object on every call and never caches a stream.
            return _odo.GetData(OutlookDataObjectWpf.PropertyMapiDirectFileName, _cur, _odf);
        }
    }
}
