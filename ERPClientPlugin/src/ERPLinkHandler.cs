/*
 * Passes links whose handler name is erp, compared without case through ToLower, to LinkHelper
 * together with the connection addon given at construction.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class ERPLinkHandler : ILinkHandler
    {
        ConnectionAddon _addon;
        public ERPLinkHandler(ConnectionAddon addon)
        {
            _addon = addon;
        }

        public bool CanProcessLink(string handleName) => handleName.ToLower() == "erp";
        public void ProcessLink(string query, LinkOpenType type, IParentWindow pwin, LinkFlags flags) => LinkHelper.ProcessLink(_addon, query, type, pwin, flags);
    }
}
