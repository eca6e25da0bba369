/*
 * Preview models for entity dialog fields. The abstract base holds a preview controller, the item
 * collection fetched from that controller under the model's name, per-name selection lists and two
 * registered callbacks. Subclasses must call BeginInit first in Init, then add their items, then
 * call EndInit. EndInit hides the collection and adds it to the controller's PreviewItems on the
 * control's dispatcher. Selection lists are created lazily under a lock, so callers on different
 * threads share one list per name. The primitive model shows a field's value as a single URI
 * preview and toggles visibility in Update.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    static class PreviewEnumTranslation
    {
        private static string[] s_previewTypeStrings = new[] { tr._("Nur Hauptdatei"), tr._("Attribut bevorzugen: Nur Attribut vorhanden, wird Attribut angezeigt; Attribut und Hauptdatei vorhanden, wird Attribut angezeigt; Hauptdatei und kein Attribut, wird Hauptdatei angezeigt"), tr._("Nur Attribut") };
        private static string[] s_noPreviewTextStrings = new[] { tr._("Noch nicht angebunden"), tr._("Dokument anbinden"), tr._("Dokument herunterladen"), tr._("leer") };
    }
    internal abstract partial class PreviewModelBase : ViewModelBase
    {
        /// <summary>
        /// The callbacks a script can register on a preview, keyed as the record dialog looks them up: by the type
        /// of its preview actions ("Set" puts the preview's selection into the field, "Search" searches with it).
        /// </summary>
        public const string SaveCallback = "Set";
        public const string ItemSelectedCallback = "Search";

        protected PreviewModelBase(EntityPropertyModelBase propModel, string name, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
        {
            // Both callback keys are present from construction, so lookups by SaveCallback or
            // ItemSelectedCallback find an entry.
            Callbacks = new Dictionary<string, PreviewCallback>();
            Callbacks[SaveCallback] = new PreviewCallback();
            Callbacks[ItemSelectedCallback] = new PreviewCallback();

            this.Name = name;
            // A null argument becomes an empty collection, so FolderPreviewActions is never null.
            this.FolderPreviewActions = folderPreviewActions ?? new ObservableCollection<IFolderPreviewAction>();
            this.PropertyModel = propModel;
        }

        protected String Name { get; }

        protected IPreviewController Controller { get; set; }

        public ObservableCollection<IPreviewAction> PreviewActions { get; private set; }

        public void SetActions(IEnumerable<IPreviewAction> actions)
        {
            // Null actions give an empty list; each call assigns a new collection rather than
            // changing the old one.
            PreviewActions = new ObservableCollection<IPreviewAction>(actions ?? new IPreviewAction[0]);
        }

        public abstract void Init(IPreviewController controller);

        public abstract void Update();

        private Dictionary<String, ObservableCollection<IPreviewSelection>> SelectionDict { get; } = new Dictionary<String, ObservableCollection<IPreviewSelection>>();

        /// <summary>
        /// Locked because Update reads selections from a thread-pool thread. The same name returns
        /// the same list until DropSelections clears the dictionary.
        /// </summary>
        public ObservableCollection<IPreviewSelection> GetSelection(String name)
        {
            lock (this.SelectionDict)
            {
                if (this.SelectionDict.ContainsKey(name))
                    return this.SelectionDict[name];

                var selection = new ObservableCollection<IPreviewSelection>();
                this.SelectionDict[name] = selection;
                return selection;
            }
        }

        /// <summary>
        /// After clearing, the next GetSelection for a name creates a fresh empty list, so lists
        /// handed out earlier are no longer shared.
        /// </summary>
        public void DropSelections()
        {
            lock (SelectionDict)
            {
                SelectionDict.Clear();
            }
        }

        public ObservableCollection<IFolderPreviewAction> FolderPreviewActions { get; }

        public String FieldName => this.PropertyModel?.FieldName;

        public virtual String PreviewName => this.FieldName;

        public EntityPropertyModelBase PropertyModel { get => GetValue<EntityPropertyModelBase>(); private set => SetValue(value); }

        public IPreviewItemCollection PreviewItemCollection { get => GetValue<IPreviewItemCollection>(); private set => SetValue(value); }

        public Dictionary<String, PreviewCallback> Callbacks { get; }

        public virtual bool ReferenceItemSelected => false;

        /// <summary>
        /// With a null controller this returns false and changes nothing, so Controller stays null
        /// and PrimitivePreviewModel.Update returns early.
        /// </summary>
        protected bool BeginInit(IPreviewController controller)
        {
            if (controller == null)
                return false;

            this.Controller = controller;
            this.PreviewItemCollection = this.Controller.GetPreviewCollection(this.Name);
            return true;
        }

        /// <summary>
        /// Depends on BeginInit having set Controller and PreviewItemCollection. Invoke waits until
        /// the collection is added on the control's thread, and the collection stays hidden until
        /// Update finds a value.
        /// </summary>
        protected void EndInit()
        {
            this.PreviewItemCollection.Visible = false;
            this.Controller.Control.Dispatcher.Invoke(() =>
            {
                this.Controller.PreviewItems.Add(this.PreviewItemCollection);
            });
        }

        /// <summary>
        /// Clears the preview of every item in the collection and sets its info text.
        /// </summary>
        public void Reset()
        {
            foreach (var item in this.PreviewItemCollection.Items)
            {
                item.ShowPreview(null);
                item.ItemInfoText = tr._("Keine Vorschau für Datei");
            }
        }
    }

    class PrimitivePreviewModel : PreviewModelBase
    {
        /// <summary>
        /// The field's display name becomes the name under which the controller's preview
        /// collection is fetched.
        /// </summary>
        public PrimitivePreviewModel(EntityDialogPropertyModelBase propModel, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
            : this(propModel, propModel.Field.DisplayName, folderPreviewActions)
        { }

        public PrimitivePreviewModel(EntityPropertyModelBase propModel, String name, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
            : base(propModel, name, folderPreviewActions)
        { }

        public override void Init(IPreviewController controller)
        {
            if (!this.BeginInit(controller))
                return;

            // Only one URI item is created. Its InternalName, the field name, also keys its
            // selection list in Update.
            var item = this.Controller.CreateUriPreview(this.Name);
            item.InternalName = this.PropertyModel.FieldName;
            this.PreviewItemCollection.Items.Add(item);

            this.EndInit();
        }

        public override void Update()
        {
            if (this.Controller == null)
                return;

            // Controller is set only after BeginInit succeeded, so this is the single item added
            // in Init.
            var item = this.PreviewItemCollection.Items.FirstOrDefault();
            
            // Only properties implementing IPrimitiveProperty give a value; any other property, or
            // a null value, takes the else branch.
            var str = (this.PropertyModel as IPrimitiveProperty)?.GetPropertyValue()?.ToString();

            if (!String.IsNullOrEmpty(str))
            {
                this.PreviewItemCollection.Visible = true;
                try
                {
                    // The preview is built on a thread-pool thread from the value string, the
                    // current PreviewActions and the item's selection list.
                    ThreadPool.QueueUserWorkItem(a => item.ShowPreview(new PreviewInformation(str, PreviewActions, GetSelection(item.InternalName), null)));
                }
                catch
                {
                    item.ShowPreview(null);
                    item.ItemInfoText = tr._("Keine Vorschau verfügbar");
                }
            }
            else
            {
                // An empty value hides the collection and clears the item's preview.
                this.PreviewItemCollection.Visible = false;
                item.ShowPreview(null);
                item.ItemInfoText = tr._("Keine Referenz für diesen Link");
            }
        }
    }
}
