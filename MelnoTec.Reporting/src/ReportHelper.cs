/*
 * Keeps reports from pulling in external images, PDF documents and data. ClearPictureSources
 * blanks the URLs on existing picture and PDF controls, and ReplaceDataSources swaps each attached
 * data source for an empty object data source. HideExpressionProperties and FilterProperties hide
 * the same ImageUrl and SourceUrl properties from the designer. HideExpressionProperties acts on
 * the expression bindings, while FilterProperties takes the designer's filter event arguments and
 * rewrites their property collection.
 */
using MelnoTec.Common;

using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Expressions;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;

using System.Collections;
using System.ComponentModel;
using System.Linq;

internal static class ReportHelper
{
    /// <summary>
    /// Entfernt alle verknüpfte Dateiverwaltung und Bilder falls vorhanden.
    /// </summary>
    public static void ClearPictureSources(this MelnoTec.Reporting.ReportObject ConfiguratorReportDef)
    {
        if (ConfiguratorReportDef != null)
        {

            // Alle Pictureboxen mit Bildern holen.
            var MyControlPicture = ConfiguratorReportDef.AllControls<XRPictureBox>();
            // Clearing the URL drops the link to the file; other settings of the control are left
            // as they are.
            foreach (var Item in MyControlPicture) Item.ImageUrl = null;

            // Alle XRPdfContent mit Dokumenten holen.
            var MyControlPDFContent = ConfiguratorReportDef.AllControls<XRPdfContent>();
            foreach (var Item in MyControlPDFContent) Item.SourceUrl = null;
        }
    }

    /// <summary>
    /// Ersetzt die DataSource am Report falls vorhanden durch ein leeres Unbound DS.
    /// </summary>
    public static void ReplaceDataSources(this MelnoTec.Reporting.ReportObject ConfiguratorReportDef)
    {
        // Null entries are filtered out, and a null result is treated like an empty one. A report
        // without data sources is therefore left untouched and nothing is logged.
        object[] dataSources = DataSourceManager.GetDataSources(ConfiguratorReportDef, true)?.Where(ds => ds != null).ToArray();

        if (dataSources != null && dataSources.Any())
        {
            MelnoTec.Common.Logging.WriteWarn("DS am Report waren am Report ds xpc wurde durch leere UnBound DS ersetzt. ");

            //Replace DataBIndings durch ein UnBoudn
            foreach (var Item in dataSources)
            {
                // Each replacement gets its own ObjectDataSource, because the local function
                // builds a new instance on every call.
                DataSourceManager.ReplaceDataSource(ConfiguratorReportDef, Item, GetObjDataSource(), true);
            }

            //Local/Wrapper-Function
            //Deshalb gibts hier ein leeres ObjectDataSource
            object GetObjDataSource()
            {
                var myObjectDataSource = new ObjectDataSource
                {
                    Name = "DataSource2",
                    DataMember = "MyEmptyDataSource",
                    Constructor = null
                };

                return myObjectDataSource;
            }
        }
    }

    public static void HideExpressionProperties()
    {
        // Hides these properties from the expression bindings of the two control types, matching
        // what FilterProperties hides from the component's property collection.
        ExpressionBindingDescriptor.HidePropertyDescriptions(typeof(XRPictureBox), new string[]
            {
                    "ImageUrl"
            });
        ExpressionBindingDescriptor.HidePropertyDescriptions(typeof(XRPdfContent), new string[]
            {
                    "SourceUrl"
            });
    }

    public static void FilterProperties(object sender, FilterComponentPropertiesEventArgs e)
    {
        var componentType = e.Component.GetType();
        // IsAssignableFrom also matches subclasses of the two control types; a component that is
        // neither keeps all its properties.
        if (typeof(XRPictureBox).IsAssignableFrom(componentType))
            FilterPropertyDescriptor("ImageUrl", e.Properties);

        if (typeof(XRPdfContent).IsAssignableFrom(componentType))
            FilterPropertyDescriptor("SourceUrl", e.Properties);
    }

    private static void FilterPropertyDescriptor(string propName, IDictionary descriptors)
    {
        if ((descriptors != null) && descriptors.Contains(propName))
        {
            // A real descriptor is replaced by a copy marked Browsable(false), so the entry stays
            // in the collection but is not browsable. An entry of any other type is removed
            // instead, and a missing key or null collection is ignored.
            var propDescr = descriptors[propName] as PropertyDescriptor;
            if (propDescr != null)
                descriptors[propName] =
                TypeDescriptor.CreateProperty(propDescr.ComponentType, propDescr, new System.Attribute[] { System.ComponentModel.BrowsableAttribute.No });
            else
                descriptors.Remove(propName);
        }
    }
}
