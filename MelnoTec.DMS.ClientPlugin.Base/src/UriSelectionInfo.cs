/*
 * Pairs a field name with a URI as the selection data for that field. The URI is not checked.
 */
using System;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class UriSelectionInfo : IUriSelectionInfo
    {
        public string FieldName
        {
            get;
            set;
        }

        public Uri Uri
        {
            get;
            set;
        }
    }
}
