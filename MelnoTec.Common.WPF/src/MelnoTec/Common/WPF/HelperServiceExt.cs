using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;

namespace MelnoTec.Common.WPF;

public static class HelperServiceExt
{
    public static LoadingDecorator? GetLoadingDecorator(this IHelperService hs)
    {
        // The element itself counts as a match before its ancestors are searched.
        if (hs.CurrentObject is LoadingDecorator)
            return hs.CurrentObject as LoadingDecorator;

        return hs.CurrentObject.GetParentOfType<LoadingDecorator>();
    }

    /// <summary>
    /// Finds a Parent of a given item on the visual tree.
    /// </summary>
    /// <typeparam name="T">The type of the queried item.</typeparam>
    /// <param name="hs">A direct or indirect child of the queried item.</param>
    /// <returns>The first parent item that matches the submitted type parameter. If not matching item can be found, a null reference is being returned.</returns>
    public static T? GetParentOfType<T>(this IHelperService hs) where T : class
    {
        return GetParentOfType<T>(hs.CurrentObject);
    }

    /// <summary>
    /// Finds a Parent of a given item on the visual tree.
    /// </summary>
    /// <typeparam name="T">The type of the queried item.</typeparam>
    /// <param name="depObj">A direct or indirect child of the queried item.</param>
    /// <returns>The first parent item that matches the submitted type parameter. If not matching item can be found, a null reference is being returned.</returns>
    public static T? GetParentOfType<T>(this DependencyObject depObj) where T : class
    {
        if (depObj == null)
            return null;

        var parent = VisualTreeHelper.GetParent(depObj);
        if (parent == null)
            return null;

        if (parent is T)
            return parent as T;

        return GetParentOfType<T>(parent);
    }

    /// <summary>
    /// Finds all children of a given type, searching the logical tree first and the visual tree only if there are no logical children.
    /// </summary>
    /// <param name="depObj">The root of the search.</param>
    public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject depObj) where T : class
    {
        if (depObj != null)
        {
            // Try the logical children first
            IEnumerable logicalChildren = LogicalTreeHelper.GetChildren(depObj);
            List<object> logicalChildrenList = new List<object>();
            bool hasLogicalChildren = false;
            foreach (object? childObj in logicalChildren)
            {
                DependencyObject? logicalChild = childObj as DependencyObject;

                // Non-dependency logical children such as strings are kept so the visual pass can
                // still look into content presenters.
                if (logicalChild == null)
                {
                    logicalChildrenList.Add(childObj!);
                    continue;
                }

                hasLogicalChildren = true;

                var el = logicalChild as T;
                if (el != null)
                    yield return el;
                else if (logicalChild != null)
                {
                    foreach (var item in HelperServiceExt.GetChildrenOfType<T>(logicalChild))
                        yield return item;
                }
            }

            // try the visual children if we cannot find in the logical children
            if ((depObj is not Visual && depObj is not System.Windows.Media.Media3D.Visual3D)
                || (hasLogicalChildren && logicalChildrenList.Count <= 0)) yield break;

            int visualChildCount;
            try
            {
                // Some elements throw here; treating that as no children keeps the enumeration
                // going.
                visualChildCount = VisualTreeHelper.GetChildrenCount(depObj);
            }
            catch
            {
                visualChildCount = 0;
            }

            for (int i = 0; i < visualChildCount; ++i)
            {
                DependencyObject visualChild = VisualTreeHelper.GetChild(depObj, i);

                // While logical children exist, only visual children also listed logically are
                // followed, so template parts are skipped.
                if (hasLogicalChildren && !logicalChildrenList.Contains(visualChild))
                    continue;

                var el = visualChild as T;
                if (el != null)
                    yield return el;
                else if (visualChild != null)
                {
                    foreach (var item in HelperServiceExt.GetChildrenOfType<T>(visualChild))
                        yield return item;
                }
            }
        }
    }
}
