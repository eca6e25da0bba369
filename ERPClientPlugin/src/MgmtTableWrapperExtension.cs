using MelnoTec.ERP.Connection;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Builds table and interface wrappers from management metadata. Each method returns null
    /// rather than throwing when nothing matches.
    /// </summary>
    internal static class MgmtTableWrapperExtension
    {
        /// <summary>
        /// Gets an the referenced table or interface from the provided <see cref="MgmtTableColumn"/>.
        /// <para/>
        /// If the column does not contain a reference, <see langword="null"/> is returned.
        /// </summary>
        /// <param name="col"> The <see cref="MgmtTableColumn"/> to get the referenced element from.</param>
        /// <param name="elementCache"> The <see cref="MgmtCache"/> to use.</param>
        /// <returns></returns>
        public static MgmtTableWrapperBase GetReferenceWrapper(
            this MgmtTableColumn col,
            MgmtCache elementCache)
        {
            // A table reference takes precedence. The interface id is only consulted when no table
            // id is set.
            if (col.ReferencedTableId.HasValue)
            {
                var table = elementCache.GetTables(new int[] { col.ReferencedTableId.Value }).FirstOrDefault();

                // The id can point to a table that the cache does not return. The caller then gets
                // null instead of an exception.
                if (table == null) { return null; }

                return new MgmtTableWrapper(table, elementCache);
            }

            if (col.ReferencedInterfaceId.HasValue)
            {
                var iface = elementCache.GetInterfaces(new int[] { col.ReferencedInterfaceId.Value }).FirstOrDefault();

                if (iface == null) { return null; }

                return new MgmtInterfaceWrapper(iface, elementCache);
            }

            return null;
        }

        /// <summary>
        /// Gets the table or interface from the provided <see cref="MgmtDialog"/>.
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="elementCache"> The <see cref="MgmtCache"/> to use.</param>
        /// <returns></returns>
        public static MgmtTableWrapperBase GetTable(
            this MgmtDialog dialog,
            MgmtCache elementCache)
        {
            // The dialog's own table takes precedence over its interface. No cache lookup is
            // needed because the objects are already attached.
            if (dialog.Table != null)
            {
                return new MgmtTableWrapper(dialog.Table, elementCache);
            }

            if (dialog.Interface != null)
            {
                return new MgmtInterfaceWrapper(dialog.Interface, elementCache);
            }

            return null;
        }

        /// <summary>
        /// Gets an the table or interface from the provided <see cref="MgmtView"/>.
        /// <para/>
        /// If the view does not contain a reference, <see langword="null"/> is returned.
        /// </summary>
        /// <param name="view">The <see cref="MgmtView"/> to get the referenced element from.</param>
        /// <param name="elementCache"> The <see cref="MgmtCache"/> to use.</param>
        /// <returns></returns>
        public static MgmtTableWrapperBase GetTable(
            this MgmtView view,
            MgmtCache elementCache)
        {
            // Same precedence as for columns: the table id wins over the interface id, and an id
            // the cache cannot resolve yields null.
            if (view.TableId.HasValue)
            {
                var table = elementCache.GetTables(new int[] { view.TableId.Value }).FirstOrDefault();

                if (table == null) { return null; }

                return new MgmtTableWrapper(table, elementCache);
            }

            if (view.InterfaceId.HasValue)
            {
                var iface = elementCache.GetInterfaces(new int[] { view.InterfaceId.Value }).FirstOrDefault();

                if (iface == null) { return null; }

                return new MgmtInterfaceWrapper(iface, elementCache);
            }

            return null;
        }

        /// <summary>
        /// Gets an the table or interface field from the provided <see cref="MgmtDialogField"/>.
        /// <para/>
        /// If not possible to get an apropriate field, <see langword="null"/> is returned.
        /// </summary>
        /// <param name="dialogField">The <see cref="MgmtDialogField"/> to get the field element from.</param>
        /// <param name="dialog">The <see cref="MgmtDialog"/> to perfom the search in.</param>
        /// <param name="elementCache">The <see cref="MgmtCache"/> to use.</param>
        /// <returns></returns>
        public static MgmtFieldWrapperBase GetField(
            this MgmtDialogField dialogField,
            MgmtDialog dialog,
            MgmtCache elementCache)
        {
            // The field only resolves when its kind matches the dialog's kind. A table field on an
            // interface dialog, or the reverse, returns null.
            var tlb = GetTable(dialog, elementCache);

            if (dialogField.Field != null && tlb is MgmtTableWrapper)
            {
                return new MgmtTableFieldWrapper(dialogField.Field, tlb);
            }

            if (dialogField.InterfaceField != null && tlb is MgmtInterfaceWrapper)
            {
                return new MgmtInterfaceFieldWrapper(dialogField.InterfaceField, tlb);
            }

            return null;
        }
    }
}
