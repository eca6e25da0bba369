/*
 * Describes one layout control type as tree data: its layout type identifier, the CLR type whose
 * properties define its template, and whether it appears in the tree.
 */
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ControlData : TreeItemData
    {
        public ControlData()
        {
        }

        public string TypeIdentifier { get; set; }
        public system.Type TemplateType { get; set; }
        public bool ShowInTree { get; set; }
    }
}
