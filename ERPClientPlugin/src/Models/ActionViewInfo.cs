/*
 * Holds the state behind a view of actions and turns a configuration into a readable summary of
 * its available actions. ActionsViewInfo keeps a view group, view, path, configuration and element
 * cache, stored through ViewModelBase so that setting one raises change notifications for
 * bindings. ActonViewInfoConfigConverter reads an OfficeConfiguration, counts its Outlook and
 * Office valid actions, and builds a localized heading followed by one bullet line per action. It
 * converts one way only.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using MelnoTec.Common;
    using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
    using MelnoTec.ERP.Connection;
    using DevExpress.Mvvm;

    internal class ActionsViewInfo : ViewModelBase
    {
        public ActionsViewInfo()
        {
        }

        #region Properties
        public MgmtViewGroup ViewGroup
        {
            get { return base.GetValue<MgmtViewGroup>(); }
            set { base.SetValue(value); }
        }

        public MgmtView View
        {
            get { return base.GetValue<MgmtView>(); }
            set { base.SetValue(value); }
        }

        public string Path
        {
            get { return base.GetValue<string>(); }
            set { base.SetValue(value); }
        }

        public OfficeConfiguration Config
        {
            get { return base.GetValue<OfficeConfiguration>(); }
            set { base.SetValue(value); }
        }

        public MgmtCache ElementCache
        {
            get { return base.GetValue<MgmtCache>(); }
            set { base.SetValue(value); }
        }
        #endregion

    }

    internal class ActonViewInfoConfigConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is OfficeConfiguration conf)
            {
                // The count covers every Office action, including any with no Word, Excel or
                // PowerPoint flag, which gets no bullet below.
                int count = conf.Outlook.ValidActions.Length + conf.Office.ValidActions.Length;

                if (count == 0)
                    return tr._("Für die angezeigten Elemente sind keine Aktionen vorhanden");

                string text = count == 1 ? tr._("Für die angezeigten Elemente ist folgende Aktion vorhanden:") : tr._("Für die angezeigten Elemente sind folgende {0} Aktionen vorhanden:", count);
                // A vertical tab separates the heading from the bullet lines, which are joined
                // with CRLF.
                text += "\x0b";
                var items = new List<string>();

                foreach (var action in conf.Outlook.ValidActions)
                {
                    items.Add("• " + action.Name + " (Outlook)");
                }

                foreach (var action in conf.Office.ValidActions)
                {
                    string lst = string.Empty;

                    if (action.ApplyToWord)
                        lst += ", Word";

                    if (action.ApplyToExcel)
                        lst += ", Excel";

                    if (action.ApplyToPowerPoint)
                        lst += ", Powerpoint";

                    // For Word and Excel, the list is ", Word, Excel", and Substring(1) drops only
                    // the comma, giving "Name ( Word, Excel)".
                    if (lst.Length > 0)
                    {
                        lst = lst.Substring(1);
                        items.Add("• " + action.Name + " (" + lst + ")");
                    }
                }

                text += string.Join("\r\n", items);

                return text;
            }

            // Any other value, including null, gives empty text.
            return string.Empty;
        }

        /// <summary>
        /// Returns null for any input, so a two-way binding gets nothing back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
