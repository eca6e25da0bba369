/*
 * Supplies child nodes for a DevExpress grid tree. For an application node it yields that
 * application's dialogs from the node's table, sorted by name, each wrapped in a dialog tree item
 * that shares the parent's element cache. Any other item, or an application with no dialogs, gets
 * null, which leaves that node without children.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogApplicationChildSelector : IChildNodesSelector
    {
        public DialogApplicationChildSelector()
        {
            
        }

        public IEnumerable SelectChildren(object item)
        {
            if(item is ERPAppTreeItem treeItem)
            {
                // The query is lazy: Count() below enumerates it once, and every later enumeration
                // by the caller builds new tree item instances.
                var dialogs = treeItem.Table.Dialogs.Where(a => a.ApplicationId == treeItem.Application.Id).OrderBy(a => a.Name).
                        Select(a => new ERPDialogTreeItem(new DialogSelectionHelper(a), treeItem.ElementCache));


                if (dialogs.Count() == 0) return null;
                return dialogs;
            }
            return null;
        }
    }
}
