using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Commands;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// PlainTextPreview.xaml 
    /// </summary>
    public partial class PlainTextPreview : PreviewBase
    {
        /// <summary>
        /// Basis-Schriftgröße bei Zoom-Faktor 1
        /// </summary>
        private const float BASE_FONTSIZE = 12;

        /// <summary>
        /// Prefedinierte Zoomlevel
        /// </summary>
        private static float[] zoomValues = new float[] { 0.1f, 0.25f, 0.5f, 0.75f, 1f, 1.5f, 2f, 3, 4 };

        /// <summary>
        /// Zoom des viwers kann sich relativ zur normalen Schriftgröße hier ändern
        /// </summary>
        private float ZoomFactor
        {
            get
            {
                // The zoom is derived from the font size rather than stored, e.g. a font size of
                // 18 reads back as 1.5.
                return (float)(textBox.FontSize / BASE_FONTSIZE);
            }

            set
            {
                // Errors from setting FontSize, such as a non-positive or non-finite size, are
                // logged and the previous size stays.
                try
                {
                    textBox.FontSize = value * BASE_FONTSIZE;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Aktive Commands im Kontext
        /// </summary>
        private IEnumerable<IPreviewAction> Commands => (DataContext as PreviewModelBase)?.Info?.Commands ?? Array.Empty<IPreviewAction>();
 
        /// <summary>
        /// Erstellt eine neue Instanz des <c>PlainTextPreview</c>-Controls.
        /// Die Instanz initialisiert alle erforderlichen UI-Komponenten sowie die Zoom-Befehle
        /// basierend auf den gegebenen Zoom-Einstellungen.
        /// </summary>
        /// <param name="zs">Die Einstellungen für die Zoomstufe des Control.</param>
        public PlainTextPreview(ZoomSettings zs) : base(zs)
        {
            InitializeComponent();
            // Only an ObservableCollection is watched; the weak handler lets the control be
            // collected while the collection lives on, and it subscribes only to the collection
            // present at construction time.
            if (Commands is ObservableCollection<IPreviewAction> coll)
            {
                WeakEventManager<ObservableCollection<IPreviewAction>, NotifyCollectionChangedEventArgs>.AddHandler(
                    coll, nameof(coll.CollectionChanged), (s, e) => OnPropertyChanged(nameof(Commands)));
            }


            ZoomInCommand = new DelegateCommand(() =>
            {
                // If zoom is at its max level, ignore command
                if (zoomValues.Any(v => v > ZoomFactor))
                {
                    ZoomFactor = zoomValues.First(v => v > ZoomFactor);
                }
                else
                {
                    ZoomFactor = zoomValues.Last();
                }

                // Only zoom-in and the explicit zoom switch the mode to None; zoom-out leaves the
                // mode as it was.
                ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                // The local factor is copied into the shared settings after the font change, so
                // other previews pick up the stepped value.
                ZoomSettings.ZoomFactor = ZoomFactor;
            }, () => ZoomFactor < zoomValues.Last());

            ZoomOutCommand = new DelegateCommand(() =>
            {
                // If zoom is at its min level, ignore command
                if (zoomValues.Any(v => v < ZoomFactor))
                {
                    // Steps to the next smaller predefined level, e.g. 1.2 moves to 1; at or below
                    // 0.1 it is set to 0.1.
                    ZoomFactor = zoomValues.Last(v => v < ZoomFactor);
                }
                else
                {
                    ZoomFactor = zoomValues.First();
                }
                ZoomSettings.ZoomFactor = ZoomFactor;
            }, () => ZoomFactor > zoomValues.First());

            ZoomCommand = new DelegateCommand<double>((zf) =>
            {
                // Arbitrary values outside the predefined steps are accepted here; the shared
                // settings then clamp their copy to 0.001 to 100.
                ZoomFactor = (float)zf;
                ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                ZoomSettings.ZoomFactor = ZoomFactor;
            }, (zf) => ZoomFactor != zf);
            Loaded += (s, a) =>
            {
                try
                {
                    // EditCore is only scrolled when it is a standard TextBox; otherwise the
                    // initial position is left to the editor.
                    if (textBox.EditCore is System.Windows.Controls.TextBox tb)
                    {
                        tb.ScrollToHome();
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            };
        }

        /// <summary>
        /// Aerugt bei Rechts-Klick auf den Textbereich
        /// 
        /// Ermittelt alle Commands und stellt sie als MenuItems zusammen
        /// </summary>
        private void textBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var menu = textBox.ContextMenu;
            // The menu is rebuilt on every opening, so it always reflects the current Commands and
            // current selection.
            menu.Items.Clear();
            menu.Items.Add(new MenuItem() { Command = ApplicationCommands.Copy });
            foreach (var c in Commands)
            {
                if (c.IsSeparator)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                var item = new MenuItem() { Header = c.DisplayName };
                // Both delegates build a fresh parameter each time, so they see the selection at
                // the moment of execution or query, not when the menu was built.
                item.Command = new DelegateCommand(() => PerformAction(c.PerformAction), () => CanPerformAction(c.CanPerformAction));
                // Binding Visibility to the item's own IsEnabled hides actions that cannot run
                // instead of showing them greyed out.
                var binding = new Binding
                {
                    Source = item,
                    Path = new PropertyPath(nameof(item.IsEnabled)),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new BooleanToVisibilityConverter()
                };
                item.SetBinding(UIElement.VisibilityProperty, binding);

                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// Aktion ausführen falls der Aufrufer Parameter übergeben hat
        /// </summary>
        /// <param name="action">Auszuführende Aktion</param>
        private void PerformAction(Action<IPreviewActionParameter> action)
        {
            if (action != null)
            {
                var param = GetPreviewActionParameter();
                action(param);
            }
        }

        /// <summary>
        /// Prüfung ob Aktion ausgeführt werden kann falls der Aufrufer Parameter übergeben hat
        /// </summary>
        /// <param name="func">Vom Aufrufer übergebene Funktion</param>
        /// <returns>true falls keine Funktion angegeben, das Ergebnis der Funktion ansonsten</returns>
        private bool CanPerformAction(Func<IPreviewActionParameter, bool> func)
        {
            if (func != null)
            {
                var param = GetPreviewActionParameter();
                return func(param);
            }
            // An action without a CanPerformAction function is treated as always available.
            return true;
        }

        /// <summary>
        /// Erstellt ein Parameter-Objekt, mit dem der Aufrufer auf die aktuelle Auswahl zugreifen kann.
        /// </summary>
        /// <returns>Parameter-Objekt für den Aufrufer</returns>
        private IPreviewActionParameter GetPreviewActionParameter()
        {
            var param = new PreviewActionParameter();
            param.SetSelectedText(textBox.SelectedText);
            return param;
        }
    }
}
