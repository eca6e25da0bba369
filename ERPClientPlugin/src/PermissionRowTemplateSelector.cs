/*
 * Chooses the row template for a DevExpress grid. A row whose data is marked permission-denied
 * gets DeniedTemplate, and every other row gets the base selector's result. Typed ERPViewEntity
 * rows and dynamic ExpandoObject rows are both checked, the latter through their dictionary view.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Windows;
    using System.Windows.Controls;

    using MelnoTec.ERP.Connection;

    using DevExpress.Xpf.Grid;

    public class PermissionRowTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _deniedTemplate;

         public PermissionRowTemplateSelector()
        {
        }

        public DataTemplate DeniedTemplate
        {
            get => _deniedTemplate;
            set => _deniedTemplate = value;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var rowData = item as RowData;
            if (rowData != null)
            {
                // Typed rows carry the flag as a property.
                if (rowData.Row is ERPViewEntity && ((ERPViewEntity) rowData.Row).__PermissionDenied)
                {
                    return DeniedTemplate;
                }

                if (rowData.Row is ExpandoObject)
                {
                    // ExpandoObject implements IDictionary<string, object>, so the flag can be
                    // looked up by key.
                    var exo = rowData.Row as IDictionary<string, object>;
                    if (exo.ContainsKey("__PermissionDenied"))
                    {
                        // Only a boxed true counts. A missing key, false, or a string such as
                        // "true" does not.
                        if (true.Equals(exo["__PermissionDenied"]))
                        {
                            return DeniedTemplate;
                        }
                    }
                }
            }

            // Items that are not RowData, and rows without the flag, reach this line.
            return base.SelectTemplate(item, container);
        }
    }
}
