/*
 * Edits a document property through a filename text box that serves as both drag source and drop
 * target. The current EntityDocumentPropertymodel is taken from the DataContext, either directly
 * or wrapped in a PropertyChangeProxy. It is resolved again when the DataContext changes or when
 * the proxy reports an EditDocument or whole-object change. Drag-enter, drag-over and drop on the
 * inner TextBox, and drags started by a left-button press followed by a mouse move, are passed to
 * that model together with a key unique to this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    /// <summary>
    /// Interaction logic for DocumentEdit.xaml
    /// </summary>
    internal partial class DocumentEdit : UserControl
    {
        /// <summary>
        /// A new GUID string per control instance, passed on every DragEnter and StartDrag call to
        /// the model.
        /// </summary>
        readonly string dragKey;
        Point startPoint;
        /// <summary>
        /// Set on left-button press and cleared on mouse up, mouse leave or once a drag starts, so
        /// one press starts at most one drag.
        /// </summary>
        bool dragStarted;

        public DocumentEdit()
        {
            InitializeComponent();
            dragKey = CreateDragKey();
        }

        public void ClosePopup()
        {
            ddButton.IsPopupOpen = false;
        }

        string CreateDragKey()
        {
            return Guid.NewGuid().ToString();
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The handler moves from the old proxy to the new one, so only the current proxy's
            // changes refresh the drag model.
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                if (e.OldValue is PropertyChangeProxy)
                {
                    ((PropertyChangeProxy)e.OldValue).PropertyChanged -= DocumentEdit_PropertyChanged;
                }
                if (e.NewValue is PropertyChangeProxy)
                {
                    ((PropertyChangeProxy)e.NewValue).PropertyChanged += DocumentEdit_PropertyChanged;
                }
                Dispatcher.Invoke(() => SetDragObject(GetDocument(DataContext)));
            }
            base.OnPropertyChanged(e);
        }

        void DocumentEdit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An empty property name means all properties changed, so the document is looked up
            // again just as for EditDocument.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "EditDocument")
            {
                Dispatcher.Invoke(() => SetDragObject(GetDocument(DataContext)));
            }
        }

        void TextEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Writes the filename text box value into its bound source immediately. This runs when
            // the model raises its send-to-client-filename event.
            BindingExpressionBase bindingExpression = filenameEdit.GetBindingExpression(TextEdit.TextProperty);

            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }

        private void filenameEdit_DragEnter(object sender, DragEventArgs e)
        {
            dragObject?.DragEnter(e, dragKey);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The right button must not be pressed at the same time; the flag is cleared before
            // any drag starts, even when no model is set.
            if (dragStarted && ((e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed)))
            {
                dragStarted = false;
                if (dragObject == null)
                    return;
                dragObject.StartDrag(dragKey);
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            dragStarted = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            dragStarted = false;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
            dragStarted = true;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// The model that drags and drops are forwarded to; SetDragObject keeps it in step with the
        /// DataContext.
        /// </summary>
        EntityDocumentPropertymodel dragObject;

        void SetDragObject(EntityDocumentPropertymodel editDocument)
        {
            // Assigning the same model again changes nothing. Otherwise the event handler moves
            // from the old model to the new one. The weak event manager lets the model hold the
            // handler without keeping this control alive.
            if (dragObject != editDocument)
            {
                if (dragObject != null)
                {
                    WeakEventManager<EntityDocumentPropertymodel, EventArgs>.RemoveHandler(dragObject,
                        Constants.SEND_TO_CLIENT_FILENAME, TextEdit_EditValueChanged);
                }
                dragObject = editDocument;
                if (dragObject != null)
                {
                    WeakEventManager<EntityDocumentPropertymodel, EventArgs>.AddHandler(dragObject,
                        Constants.SEND_TO_CLIENT_FILENAME, TextEdit_EditValueChanged);
                }
            }
        }

        EntityDocumentPropertymodel GetDocument(object dataContext)
        {
            // Returns the model itself or the one wrapped by a proxy; any other DataContext gives
            // null, which turns off drag and drop forwarding.
            if (dataContext is EntityDocumentPropertymodel)
                return (EntityDocumentPropertymodel)dataContext;
            if (dataContext is PropertyChangeProxy)
            {
                if (((PropertyChangeProxy)dataContext).Object is EntityDocumentPropertymodel)
                    return (EntityDocumentPropertymodel)((PropertyChangeProxy)dataContext).Object;
            }
            return null;
        }

        void filename_PreviewDrop(object sender, DragEventArgs e)
        {
            // Wired to both PreviewDragEnter and PreviewDragOver, so the model can set drag
            // effects throughout the drag. Marking the event handled stops the text box's own
            // text-drop handling.
            dragObject?.DragEnter(e, dragKey);
            e.Handled = true;
        }

        void PreviewDrop(object sender, DragEventArgs e)
        {
            dragObject?.Drop(e);
            e.Handled = true;
        }

        void ApplyDropHandlerOnVisualTextBox(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement)
            {
                // The drop handlers are attached to the TextBox found inside the editor's
                // template, not to the editor itself.
                TextBox tb = LayoutHelper.FindElement(frameworkElement, element => element is TextBox) as TextBox;
                if (tb != null)
                {
                    // Removing the handlers before adding them stops repeat calls from attaching
                    // them twice.
                    tb.PreviewDragEnter -= filename_PreviewDrop;
                    tb.PreviewDragOver -= filename_PreviewDrop;
                    tb.PreviewDrop -= PreviewDrop;
                    tb.PreviewDragEnter += filename_PreviewDrop;
                    tb.PreviewDragOver += filename_PreviewDrop;
                    tb.PreviewDrop += PreviewDrop;
                    tb.AllowDrop = true;

                    TextChangedEventHandler handler = new TextChangedEventHandler((teb, tex) =>
                    {
                        try
                        {
                            // After each text change, a queued dispatcher callback sets AllowDrop
                            // back to true if it has been turned off, so the box keeps accepting
                            // drops.
                            tb.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (!tb.AllowDrop)
                                    tb.AllowDrop = true;
                            }));
                        }
                        catch (Exception ex)
                        {
                            Common.Logging.WriteException(ex);
                        }
                    });
                    tb.TextChanged -= handler;
                    tb.TextChanged += handler;
                }
            }
        }
    }
}
