/*
 * Tree item that wraps the data of one layout property and exposes it typed as
 * ControlPropertyData. The accessor returns null if the data is some other type.
 */
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ControlTemplatePropertyItem : TreeItemDataItem
    {
        public ControlTemplatePropertyItem(ControlPropertyData data, MgmtCache ec) : base(data, ec)
        {

        }

        public ControlPropertyData ProperyData => Data as ControlPropertyData;
    }
}
