using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using Microsoft.ClearScript;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {

    /// <summary>
    /// Die Klasse <see cref="JSPreviewWrapper"/> stellt die Konnektorklasse für JS dar.
    /// Sie stellt die API für die JS-Leseransicht bereit.
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSPreviewWrapper {

        private string m_internalName;

        /// <summary>
        /// Each entry in model.Callbacks is exposed to script under its own key in Actions; when
        /// Callbacks is null, the actions bag stays empty.
        /// </summary>
        internal JSPreviewWrapper(PreviewModelBase model, string internalName) {
            m_internalName = internalName;

            PrevModel = model;
            if (model.Callbacks != null) {
                foreach (var item in model.Callbacks) {
                    // SetPropertyNoCheck bypasses the bag's usual checks, so a later callback with
                    // the same key replaces the earlier one.
                    Actions.SetPropertyNoCheck(item.Key, new JSPreviewActionWrapper(item.Value));
                }
            }
        }

        /// <summary>
        /// The bag is created before the constructor body runs, so Actions can be filled from the
        /// callbacks there.
        /// </summary>
        private readonly PropertyBag mui = new PropertyBag(true);

        /// <summary>
        /// Liefert die Aktionsobjekte der Leseransicht.
        /// </summary>
        [ScriptMember("actions")]
        public PropertyBag Actions {
            [ScriptMember]
            get { return mui; }
        }

        /// <summary>
        /// Fügt den Annotationsbereich in der Ansicht hinzu.
        /// </summary>
        /// <param name="name">Name der Anöotation.</param>
        /// <param name="x">x-Position bezogen auf den Ursprung (0,0).</param>
        /// <param name="y">y-Position bezogen auf den Ursprung (0, 0).</param>
        /// <param name="width">Breite der Anotation.</param>
        /// <param name="height">Höhe der Anotation.</param>
        /// <param name="comment">Kommentar der Anotation.</param>
        /// <param name="author">Autor der Anotation.</param>
        /// <param name="color">Farbe der Anootation.</param>
        [ScriptMember("addAnnotation")]
        public void AddAnnotation(string name, double x, double y, double width, double height, string comment, string author, string color) {
            // Red is the fallback color when the script passes a string that ColorConverter cannot
            // parse; the failure is logged and not thrown to the script.
            System.Windows.Media.Color cl = Colors.Red;
            try {
                cl = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
            } catch (Exception ex) {
                Logging.WriteException(ex);
            }
            // The doubles are narrowed to float for RectangleF, so very large or very precise
            // script values lose precision.
            RectangleF rect = new RectangleF((float)x, (float)y, (float)width, (float)height);

            IPreviewSelection sel = new PreviewSelection {
                Name = name,
                Author = author,
                Color = cl,
                Comment = comment,
                Area = rect
            };
            // Annotations are keyed by name, so adding a name that already exists replaces that
            // annotation instead of adding a second one.
            HightlightTextInternal(sel);
        }

        /// <summary>
        /// Fügt den Annotationsbereich in der Ansicht hinzu.
        /// </summary>
        /// <param name="name">Name der Anöotation.</param>
        /// <param name="x">x-Position bezogen auf den Ursprung (0,0).</param>
        /// <param name="y">y-Position bezogen auf den Ursprung (0, 0).</param>
        /// <param name="width">Breite der Anotation.</param>
        /// <param name="height">Höhe der Anotation.</param>
        /// <param name="comment">Kommentar der Anotation.</param>
        /// <param name="color">Farbe der Anootation.</param>
        [ScriptMember("addAnnotation")]
        public void AddAnnotation(string name, double x, double y, double width, double height, string comment, string color) {
            // The author defaults to an empty string when the script does not pass one.
            AddAnnotation(name, x, y, width, height, comment, string.Empty, color);
        }

        /// <summary>
        /// Fügt den Annotationsbereich in der Ansicht hinzu.
        /// </summary>
        /// <param name="name">Name der Anöotation.</param>
        /// <param name="x">x-Position bezogen auf den Ursprung (0,0).</param>
        /// <param name="y">y-Position bezogen auf den Ursprung (0, 0).</param>
        /// <param name="width">Breite der Anotation.</param>
        /// <param name="height">Höhe der Anotation.</param>
        /// <param name="color">Farbe der Anootation.</param>
        [ScriptMember("addAnnotation")]
        public void AddAnnotation(string name, double x, double y, double width, double height, string color) {
            // Comment and author both default to empty strings.
            AddAnnotation(name, x, y, width, height, string.Empty, string.Empty, color);
        }

        /// <summary>
        /// Das PreviewDataModel.
        /// </summary>
        internal PreviewModelBase PrevModel { get; }

        /// <summary>
        /// Hilft beim Hinzufügen beim hervorheben von Text in der Leseransicht.
        /// </summary>
        /// <param name="selection"></param>
        private void HightlightTextInternal(IPreviewSelection selection) {
            // Only the first selection with the same name is considered; lookups compare names
            // with ==, so they are case-sensitive.
            var sel = Selection.FirstOrDefault(a => a.Name == selection.Name);
            if (sel != null) {
                // An equal selection is left in place, so the list is not touched and no
                // replacement happens for an unchanged annotation.
                if (!sel.Equals(selection)) {
                    var index = Selection.IndexOf(sel);
                    if (index >= 0) {
                        // The entry is replaced at the same index so the annotation keeps its
                        // position in the list.
                        Selection[index] = selection;
                    }
                }
            } else {
                Selection.Add(selection);

            }


        }

        /// <summary>
        /// Die aktuelle Auswahl.
        /// </summary>
        private IList<IPreviewSelection> Selection {
            get {
                // The selection list is fetched from the model on every access, keyed by this
                // wrapper's internal name, so each wrapper works on its own list.
                return PrevModel.GetSelection(m_internalName);
            }

        }

        /// <summary>
        /// entfernt den Hervorgehoben Bereich.
        /// </summary>
        /// <param name="name"></param>
        [ScriptMember("removeAnnotation")]
        public void RemoveAnnotation(string name) {
            // The matches are copied with ToList before removing, because removing while
            // enumerating the live list would invalidate the enumerator; every selection with the
            // name is removed.
            foreach (var item in Selection.Where(a => a.Name == name).ToList()) {
                Selection.Remove(item);
            }

        }
    }
}
