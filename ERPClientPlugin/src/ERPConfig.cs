/*
 * Configuration tree node holding a name, an ERPConfigType, and an array of child nodes of the
 * same shape, with no checks on any value set.
 */
using System;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ERPConfig
    {
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;                
            }
        }
        public ERPConfigType Type { get; set; }
        public ERPConfig[] Childs { get; set; }
    }
}
