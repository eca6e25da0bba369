/*
 * Supplies child nodes for a DevExpress tree of applications and view groups. An application node
 * yields the view groups under its root view group, and a view group node yields its subgroups. A
 * group that holds a view is a leaf. Children are sorted by display name and wrapped as
 * ERPViewTreeItem, sharing the parent's element cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;

using DevExpress.Utils.Extensions;
using DevExpress.Xpf.Grid;

using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ViewGroupChildSelector : IChildNodesSelector
    {
        /// <summary>
        /// When set, only view-holding groups whose view has this TableId are listed; null lists
        /// them all.
        /// </summary>
        int? tableId;
        public ViewGroupChildSelector()
        {
        }

        public int? TableId
        {
            get
            {
                return tableId;
            }
            set
            {
                tableId = value;
            }

        }

        public IEnumerable SelectChildren(object itemObj)
        {
            IEnumerable<ERPViewTreeItem> childs = null;

            if (itemObj is ERPAppTreeItem app)
            {
                childs = from viewGroup in app.ElementCache.GetMgmtViewGroupsByParent(app.Application.RootViewGroupId) orderby viewGroup.DisplayName select new ERPViewTreeItem(viewGroup, app.ElementCache);
            }
            else if (itemObj is ERPViewTreeItem viewItem)
            {
                if (viewItem.Group.HasView)
                {
                    return null;
                }
                childs = from viewGroup in viewItem.ElementCache.GetMgmtViewGroupsByParent(viewItem.ID) orderby viewGroup.DisplayName select new ERPViewTreeItem(viewGroup, viewItem.ElementCache);
            }

            // Item types other than the two handled, and empty child lists, both yield null rather
            // than an empty sequence.
            if (childs == null || childs.Count() == 0)
            {
                return null;
            }

            // Groups without a view are kept even if nothing below them matches, so empty groups
            // can still appear.
            if (TableId != null)
            {
                //only show groups with a view with matching TableId
                return childs.Where(a => a.Group.HasView == false || a.ElementCache.GetView(a.Group.Id)?.TableId == TableId);
            }
            return childs;
        }
    }
}
