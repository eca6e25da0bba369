/*
 * Supplies child nodes for the application tree. For an application item it returns that
 * application's tables, leaving out any IDs in IgnoreTableIDs, sorted by display name. When
 * AllowInterfaces is set, the application's interfaces are appended after the tables. Any other
 * item gets null.
 */
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ApplicationChildSelector : IChildNodesSelector
    {
        public ApplicationChildSelector()
        {

        }
        private bool m_allowInterfaces = false;
        public bool AllowInterfaces {
            get => m_allowInterfaces;
            set => m_allowInterfaces = value;
        }

        private IEnumerable<int> m_ignoreTableIDs = null;
        public IEnumerable<int> IgnoreTableIDs { 
            get => m_ignoreTableIDs; set => m_ignoreTableIDs = value; 
        }

        #region IChildNodesSelector Members

        public IEnumerable SelectChildren(object item)
        {
            if (item is ERPAppTreeItem app)
            {
                // Each table is wrapped with the application's element cache and passed to
                // ERPTableTreeItem with false as its second argument. A null IgnoreTableIDs keeps
                // every table.
                var result = app
                    .ElementCache.GetApplicationTables(app.Application.Id)
                    .Where(a => IgnoreTableIDs == null || IgnoreTableIDs.Contains(a.Id) == false)
                    .OrderBy(a => a.DisplayName)
                    .Select(a => new ERPTableTreeItem(new MgmtTableWrapper(a, app.ElementCache), false)).ToList<ERPTreeItem>();

                // Interfaces are sorted among themselves and appended after all tables, so tables
                // and interfaces never interleave.
                if(AllowInterfaces)
                {
                    result.AddRange(app.ElementCache.GetApplicationInterfaces(app.Application.Id)
                    .OrderBy(a => a.DisplayName)
                    .Select(a => new ERPInterfaceTreeItem(new MgmtInterfaceWrapper(a, app.ElementCache))).ToList<ERPTreeItem>());
                }
                return result;
            }
            return null;
        }

        #endregion
    }
}
