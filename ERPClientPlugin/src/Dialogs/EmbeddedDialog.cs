/*
 * Shows a DXDialogWindow either as a real window or, when not in dialog mode, as content placed in
 * the adorner layer of an AdornerDecorator over its owner. ShowDialog stores the parent and a
 * TaskCompletionSource, then Show loads the template into an AdornerContainer, fades it in and
 * subscribes to the parent's Closing. Close asks the Closing observers, fades out, and
 * ProcessClose collapses the content, raises the handlers, reactivates the previous visible
 * embedded dialog and completes the task with DialogResult. The inFormClosingField counter is
 * shared by MainWindow_Closing, GetCancelActions and Close, so a close that is already under way
 * does not ask the observers again.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
   /// <summary>
   /// Implementiert einen eingebetteten modalen Dialog in Ergänzung zu DXDialogWindow.
   /// </summary>
   public class EmbeddedDialog : DXDialogWindow, IWindowSurrogate, IEmbeddedWindow
   {
      #region Abhängigkeitseigenschaften

      /// <summary>
      /// Names of the template parts for the title and the content.
      /// </summary>
      internal const string TitleElementName = "PART_Title";
      internal const string ContentElementName = "PART_Content";

      /// <summary>
      /// Style applied to the title; defaults to null.
      /// </summary>
      public static readonly DependencyProperty TitleStyleProperty =
          DependencyProperty.Register("TitleStyle", typeof(Style), typeof(EmbeddedDialog), new PropertyMetadata(null));
      /// <summary>
      /// Stored flag, false by default; this class only reads and writes it through the Maximized
      /// property.
      /// </summary>
      public static readonly DependencyProperty MaximizedProperty =
          DependencyProperty.Register("Maximized", typeof(bool), typeof(EmbeddedDialog), new PropertyMetadata(false));

      public static readonly DependencyProperty ShownProperty =
         DependencyProperty.Register("Shown", typeof(bool), typeof(EmbeddedDialog), new PropertyMetadata(false));

      #endregion
      #region static

      /// <summary>
      /// Sets defaults for every instance: borderless, transparent, manually sized, not resizable,
      /// not in the taskbar, with its own default style key.
      /// </summary>
      static EmbeddedDialog()
      {
         WindowStyleProperty.OverrideMetadata(typeof(EmbeddedDialog), new FrameworkPropertyMetadata(WindowStyle.None));
         AllowsTransparencyProperty.OverrideMetadata(typeof(EmbeddedDialog), new FrameworkPropertyMetadata(true));
         SizeToContentProperty.OverrideMetadata(typeof(EmbeddedDialog), new FrameworkPropertyMetadata(SizeToContent.Manual));
         ResizeModeProperty.OverrideMetadata(typeof(EmbeddedDialog), new FrameworkPropertyMetadata(ResizeMode.NoResize));
         ShowInTaskbarProperty.OverrideMetadata(typeof(EmbeddedDialog), new FrameworkPropertyMetadata(false));
         DefaultStyleKeyProperty.OverrideMetadata(typeof(EmbeddedDialog), new FrameworkPropertyMetadata(typeof(EmbeddedDialog)));
         // Lets a splash screen look for its owner in the visual tree, since an embedded dialog
         // has no window of its own.
         SplashScreenOwner.PreferVisualTreeForOwnerSearchProperty.OverrideMetadata(typeof(EmbeddedDialog), new PropertyMetadata(true));
      }

      #endregion
      #region dev

      /// <summary>
      /// Holds the loaded template in the adorner layer. It is null before the first Show and after
      /// Detach, and Show reuses it when set by making the content visible again.
      /// </summary>
      private AdornerContainer adorner;
      /// <summary>
      /// Root element loaded from the template, and the dialog's own WindowStorage resource is
      /// pointed back at this instance.
      /// </summary>
      private FrameworkElement rootPartField;
      /// <summary>
      /// Border whose opacity is animated on show and close; ProcessClose sets it to null, so a
      /// second close request is ignored.
      /// </summary>
      private FrameworkElement adornedElement;
      /// <summary>
      /// Set while a ShowDialog is pending; ProcessClose completes and clears it, so ShowDialog can
      /// run again only after the dialog has closed.
      /// </summary>
      private TaskCompletionSource<bool?> dialogTcsField;
      /// <summary>
      /// At most one of these two parents is used per ShowDialog; when neither is set,
      /// Owner.Closing is used instead.
      /// </summary>
      private IWindowSurrogate mainWindowField;
      private IParentWindowEx mainWindowExField;
      /// <summary>
      /// Greater than zero while the observers run or while the parent's closing closes the dialog;
      /// Close then goes straight to ProcessClose.
      /// </summary>
      private int inFormClosingField = 0;
      #endregion

      private readonly string id = Guid.NewGuid().ToString();

      /// <summary>
      /// Loads the resource dictionary and takes the "EmbeddedDialog" style from it before any
      /// template is used.
      /// </summary>
      public EmbeddedDialog()
      {
         Resources = new EmbeddedDialogResources();
         Style = Resources["EmbeddedDialog"] as Style;

         this.SetValue(HelperService.IEmbeddedWindowProperty, this);

         // Passes real window activation on to the IWindowSurrogate.Activated subscribers; Do
         // skips the call when none are attached.
         Activated += (a, b) => ActivatedCore.Do(d => d(a, b));
         Deactivated += EmbeddedDialog_Deactivated;
         // In dialog mode, closing the real window also asks the Closing observers, and any of
         // them can cancel.
         Closing += EmbeddedDialog_Closing;
         Closed += EmbeddedDialog_Closed;
      }

      public EmbeddedDialog(string title) : this()
      {
         this.Title = title;
      }

      /// <summary>
      /// Builds the buttons from MessageBoxButton, with optional default and cancel results.
      /// </summary>
      public EmbeddedDialog(string title, MessageBoxButton dialogButtons, MessageBoxResult? defaultButton = null, MessageBoxResult? cancelButton = null)
          : this(title, GenerateUICommands(dialogButtons, defaultButton, cancelButton))
      {
      }

      public EmbeddedDialog(string title, IEnumerable<UICommand> commands) : this()
      {
         this.Title = title;
         this.CommandsSource = commands;
      }

      /// <summary>
      /// Handlers of IWindowSurrogate.Closing. AddFirst puts them in list order newest first, and
      /// GetCancelActions calls them in that order.
      /// </summary>
      private LinkedList<CancelEventHandler> cancelingObservers = new LinkedList<CancelEventHandler>();

      /// <summary>
      /// Raised once the dialog is visible: after the fade-in finishes, or at Render priority when
      /// there is no element to animate.
      /// </summary>
      private EventHandler ShowDialogActivated;
      public event EventHandler Shown
      {
         // Reads the delegate, combines it and swaps it only if the field is unchanged; otherwise
         // it retries, so a handler added at the same time is not lost.
         add
         {
            EventHandler current = ShowDialogActivated;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref ShowDialogActivated, updated, expected);
            }
            while (current != expected);
         }
         // Same compare-and-retry loop as add, using Delegate.Remove.
         remove
         {
            EventHandler current = ShowDialogActivated;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref ShowDialogActivated, updated, expected);
            }
            while (current != expected);
         }
      }

      /// <summary>
      /// Style des Titels.
      /// </summary>
      public Style TitleStyle
      {
         get => (Style)GetValue(TitleStyleProperty);
         set => SetValue(TitleStyleProperty, value);
      }

      /// <summary>
      /// Maximiert den Dialog.
      /// </summary>
      public bool Maximized
      {
         get => (bool)GetValue(MaximizedProperty);
         set => SetValue(MaximizedProperty, value);
      }

      #region ShowDialog

      /// <summary>
      /// Zeigt den Dialog an.
      /// </summary>
      /// <param name="parentWin">Das übergeordnete Fenster.</param>
      /// <param name="parent">Das AdornerDecorator-Element, auf dessen Child-Element der Dialog dargestellt wird.</param>
      /// <returns>Ergebnis des Dialoges.</returns>
      public Task<bool?> ShowDialog(IWindowSurrogate parentWin, AdornerDecorator parent = null)
      {
         // The element that has focus is captured before showing, so focus goes back to it when
         // the task completes.
         var previouslyFocused = Keyboard.FocusedElement;
         // A second call before the dialog closes throws, because only one task can be pending.
         if (dialogTcsField != null)
         {
            throw new InvalidOperationException("ShowDialogCannotBeCalledMoreThanOnce");
         }
         mainWindowField = parentWin;
         dialogTcsField = new TaskCompletionSource<bool?>();
         if (previouslyFocused != null)
         {
            // ExecuteSynchronously runs the focus restore inside SetResult in ProcessClose, which
            // runs on the UI thread.
            dialogTcsField.Task.ContinueWith((tsk) => Keyboard.Focus(previouslyFocused), TaskContinuationOptions.ExecuteSynchronously);
         }
         Show(parent);

         return dialogTcsField.Task;
      }

      /// <summary>
      /// Same flow as the overload above, but the parent's Closing comes from an IParentWindowEx.
      /// </summary>
      public Task<bool?> ShowDialog(IParentWindowEx parentWin, AdornerDecorator parent = null)
      {
         var previouslyFocused = Keyboard.FocusedElement;
         if (dialogTcsField != null)
         {
            throw new InvalidOperationException("ShowDialogCannotBeCalledMoreThanOnce");
         }
         mainWindowExField = parentWin;
         dialogTcsField = new TaskCompletionSource<bool?>();
         if (previouslyFocused != null)
         {
            dialogTcsField.Task.ContinueWith((tsk) => Keyboard.Focus(previouslyFocused), TaskContinuationOptions.ExecuteSynchronously);
         }
         Show(parent);

         return dialogTcsField.Task;
      }

      /// <summary>
      /// Zeigt den Dialog eingebettet an.
      /// </summary>
      /// <param name="parent">Das AdornerDecorator-Element, auf dessen Child-Element der Dialog dargestellt wird.</param>
      public void Show(AdornerDecorator parent = null)
      {
         // BeforeShow calls Initialize, which picks the Owner and sets the size, before the
         // template is loaded.
         this.BeginInit();
         this.BeforeShow();
         this.EndInit();

         if (adorner == null)
         {
            // The first Show builds the visual tree from the template; later calls find the
            // adorner already in place.
            rootPartField = (FrameworkElement)Template.LoadContent();
            ((WindowStorage)rootPartField.Resources["Window"]).Window = this;
            // Without an explicit decorator, the first AdornerDecorator among the Owner's visual
            // children is used; First throws if there is none.
            var parentElement = parent ?? LayoutTreeHelper.GetVisualChildren(Owner).OfType<AdornerDecorator>().First();
            adorner = new AdornerContainer(parentElement, rootPartField);

            // The Tag holds the decorator's child and this dialog. ProcessClose and Detach use
            // index 0 to find the layer, and other dialogs use index 1 to find the previous
            // dialog.
            adorner.Tag = new object[] { parentElement.Child, this };
            AdornerLayer.GetAdornerLayer(parentElement.Child).Add(adorner);
         }
         else
         {
            rootPartField.Visibility = Visibility.Visible;
         }

         // The Border named AdornerElementName starts fully transparent so it can fade in.
         adornedElement = LayoutTreeHelper.GetVisualChildren(rootPartField).OfType<Border>().FirstOrDefault(a => a.Name == AdornerElementName);
         adornedElement.Do(a => a.Opacity = 0);

         // Deferred to Loaded priority so the animation starts after the adorner has been laid
         // out.
         rootPartField.Dispatcher.BeginInvoke(new Action(() => {

            // Opacity-Animation.
            if (adornedElement != null)
            {
               // Fades from 0 to 1 in 200 ms, and Shown is raised when the fade completes.
               var animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(200)));
               animation.Completed += (sender, e) => ShowDialogActivated?.Invoke(this, EventArgs.Empty);
               adornedElement.BeginAnimation(OpacityProperty, animation);
            }
            else
            {
               rootPartField.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => ShowDialogActivated?.Invoke(this, EventArgs.Empty)));
            }

         }), System.Windows.Threading.DispatcherPriority.Loaded, new object[0]);

         // Subscribes to the parent's Closing so that closing the parent first asks this dialog's
         // observers.
         if (mainWindowField != null)
         {
            mainWindowField.Closing += MainWindow_Closing;
         }
         else if (mainWindowExField != null)
         {
            mainWindowExField.Closing += MainWindow_Closing;
         }
         else
         {
            Owner.Closing += MainWindow_Closing;
         }
         // The embedded dialog has no window activation of its own, so the Activated handlers are
         // raised directly.
         ActivatedCore.Do(a => a(this, EventArgs.Empty));
      }

      private void MainWindow_Closing(object sender, CancelEventArgs e)
      {
         // If another handler has already cancelled the parent's close, nothing is asked or
         // closed.
         if (e.Cancel)
            return;

         var arg = new CancelEventArgs();
         GetCancelActions(arg);

         // Any observer that cancels vetoes the parent's close as well.
         if (arg.Cancel)
         {
            e.Cancel = true;
            return;
         }

         // The counter makes Close skip the second round of observer checks and the fade-out, so
         // the dialog closes right away.
         inFormClosingField++;
         try
         {
            this.Close();
         }
         finally
         {
            inFormClosingField--;
         }
      }

      private void GetCancelActions(CancelEventArgs args)
      {
         inFormClosingField++;
         try
         {
            // Iterates over a snapshot so handlers can unsubscribe while it runs, and stops at the
            // first cancel. While the counter is raised, a handler calling Close closes at once.
            foreach (var cancelObserver in cancelingObservers.ToArray())
            {
               cancelObserver(this, args);
               if (args.Cancel)
                  break;
            }
         }
         finally
         {
            inFormClosingField--;
         }
      }
      #endregion

      /// <summary>
      /// Schließt den Dialog.
      /// </summary>
      public void Close()
      {
         // The embedded path runs only when not in dialog mode and the content is attached;
         // otherwise the real window is closed.
         if (!IsDialogMode && adorner != null)
         {
            if (inFormClosingField == 0)
            {
               var args = new CancelEventArgs();
               // A close started directly asks every observer first, and a cancel leaves the
               // dialog open.
               GetCancelActions(args);

               if (args.Cancel)
                  return;

               if (adornedElement != null)
               {
                  // Fades from 1 to 0 in 200 ms before closing. If ProcessClose has already run,
                  // adornedElement is null and the completion does nothing.
                  var animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(200)));
                  animation.Completed += (sender, e) => {
                     if (adornedElement != null)
                        ProcessClose();
                  };
                  adornedElement.BeginAnimation(OpacityProperty, animation);
               }
               else
               {
                  ProcessClose();
               }
            }
            else
            {
               ProcessClose();
            }
         }
         else
         {
            // Real window path: unsubscribes from the same parent chosen in Show, then closes the
            // window.
            if (mainWindowField != null)
            {
               mainWindowField.Closing -= MainWindow_Closing;
            }
            else if (mainWindowExField != null)
            {
               mainWindowExField.Closing -= MainWindow_Closing;
            }
            else
            {
               Owner.Closing -= MainWindow_Closing;
            }
            mainWindowField = null;
            base.Close();
         }
      }

      private void ProcessClose()
      {
         // Deactivated handlers are raised before Closed handlers.
         DeactivatedCore.Do(i => i(this, EventArgs.Empty));
         ClosedCore.Do(i => i(this, EventArgs.Empty));
         AdornerLayer layer = null;
         if (adorner != null)
         {
            // The layer is taken from the decorator's child stored in the Tag. The content is only
            // collapsed, so a later Show can make it visible again.
            layer = AdornerLayer.GetAdornerLayer((FrameworkElement)((object[])adorner.Tag)[0]);
            rootPartField.Visibility = Visibility.Collapsed;
         }
         // Removes the fade animation so the opacity returns to its base value.
         adornedElement?.BeginAnimation(OpacityProperty, null);

         OnClose();

         // The topmost remaining adorner of a visible embedded dialog belongs to the previously
         // opened one, which becomes active again. Tag is null once that dialog is detached.
         EmbeddedDialog previousDialog = LayoutTreeHelper.GetVisualChildren(layer).OfType<AdornerContainer>()
            .Where(a => a != adorner)
            .Select(a => (a.Tag as object[])?[1] as EmbeddedDialog)
            .LastOrDefault(d => d?.rootPartField?.Visibility == Visibility.Visible);
         // Activates the last other dialog in the same layer whose content is still visible, so
         // dialogs stacked on one parent regain activation in turn.
         previousDialog?.Activate();
         adornedElement = null;

         if (mainWindowField != null)
         {
            mainWindowField.Closing -= MainWindow_Closing;
         }
         else if (mainWindowExField != null)
         {
            mainWindowExField.Closing -= MainWindow_Closing;
         }
         else
         {
            Owner.Closing -= MainWindow_Closing;
         }
         mainWindowField = null;

         // Completes the ShowDialog task with DialogResult, which runs the focus restore, then
         // clears it so ShowDialog can be called again.
         if (dialogTcsField != null)
         {
            dialogTcsField.SetResult(DialogResult);
            dialogTcsField = null;
         }
      }

      /// <summary>
      /// Removes the adorner from its layer and clears the Tag so other dialogs no longer find it
      /// as a previous dialog. The next Show loads the template again.
      /// </summary>
      public virtual void Detach()
      {
         if (adorner != null)
         {
            var layer = AdornerLayer.GetAdornerLayer((FrameworkElement)((object[])adorner.Tag)[0]);
            if (layer != null)
               layer.Remove(adorner);
            adorner.Tag = null;
            adorner = null;
            rootPartField = null;
         }
      }

      /// <summary>
      /// When embedded, it only raises the Activated handlers and always returns true.
      /// </summary>
      public bool Activate()
      {
         if (IsDialogMode)
         {
            return base.Activate();
         }
         ActivatedCore.Do(i => i(this, EventArgs.Empty));
         return true;
      }

      protected override void BeforeShow()
      {
         base.BeforeShow();
         this.Initialize();
      }

      /// <summary>
      /// Commands close through the embedded path unless the dialog runs as a real window.
      /// </summary>
      protected override void CloseCore(UICommand command)
      {
         if (!this.IsDialogMode)
         {
            this.Close();
         }
         else
         {
            base.CloseCore(command);
         }
      }

      private void Initialize()
      {
         // Without an owner, the active window is used, but never this dialog itself.
         if (Owner == null)
         {
            var activeWindow = GetActiveWindow();
            Owner = activeWindow != this ? activeWindow : null;
         }

         WindowStyle = WindowStyle.None;
         AllowsTransparency = true;
         SizeToContent = SizeToContent.Manual;
         WindowStartupLocation = WindowStartupLocation.Manual;
         // Covers the rectangle returned by LayoutHelper.GetScreenRect for the owner, or for null
         // when the owner is minimized.
         var rect = (Owner != null && Owner.WindowState == WindowState.Minimized) ? LayoutHelper.GetScreenRect(null) : LayoutHelper.GetScreenRect(Owner);
         Left = rect.Left;
         Top = rect.Top;
         Width = rect.Width;
         Height = rect.Height;
      }

      /// <summary>
      /// Returns null when there is no application or when called off the UI thread. Otherwise it
      /// returns the first active window, or the first window when none is active.
      /// </summary>
      private static Window GetActiveWindow()
      {
         Window activeWindow = null;
         if (Application.Current != null && Application.Current.Dispatcher.CheckAccess())
         {
            foreach (Window window in Application.Current.Windows)
            {
               if (window.IsActive)
               {
                  activeWindow = window;
                  break;
               }
            }
            if (activeWindow == null && Application.Current.Windows.Count > 0)
            {
               activeWindow = Application.Current.Windows[0];
            }
         }
         return activeWindow;
      }

      Window IWindowSurrogate.RealWindow
      {
         get { return this; }
      }

      void IWindowSurrogate.Show()
      {
         // Uses the Owner's first AdornerDecorator, since no decorator is passed.
         this.Show(null);
      }

      void IWindowSurrogate.Close()
      {
         this.Close();
      }

      bool IWindowSurrogate.Activate()
      {
         return this.Activate();
      }

      #region IWindowSurrogate Implementations

      /// <summary>
      /// Same compare-and-retry pattern as Shown, using ActivatedCore.
      /// </summary>
      event EventHandler IWindowSurrogate.Activated
      {
         add
         {
            EventHandler current = ActivatedCore;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref ActivatedCore, updated, expected);
            }
            while (current != expected);
         }
         remove
         {
            EventHandler current = ActivatedCore;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref ActivatedCore, updated, expected);
            }
            while (current != expected);
         }
      }

      event EventHandler IWindowSurrogate.Deactivated
      {
         add
         {
            EventHandler current = DeactivatedCore;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref DeactivatedCore, updated, expected);
            }
            while (current != expected);
         }
         remove
         {
            EventHandler current = DeactivatedCore;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref DeactivatedCore, updated, expected);
            }
            while (current != expected);
         }
      }

      event CancelEventHandler IWindowSurrogate.Closing
      {
         // Newest first, so a handler added later is asked before the earlier ones.
         add { cancelingObservers.AddFirst(value); }
         remove { cancelingObservers.Remove(value); }
      }

      event EventHandler IWindowSurrogate.Closed
      {
         add
         {
            EventHandler current = ClosedCore;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref ClosedCore, updated, expected);
            }
            while (current != expected);
         }
         remove
         {
            EventHandler current = ClosedCore;
            EventHandler expected;
            do
            {
               expected = current;
               EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
               current = Interlocked.CompareExchange<EventHandler>(ref ClosedCore, updated, expected);
            }
            while (current != expected);
         }
      }

      Window IEmbeddedWindow.Owner
      {
         get { return Owner; }
      }

      /// <summary>
      /// Raised both by the real window's events and directly by the embedded Show, Activate and
      /// ProcessClose.
      /// </summary>
      private EventHandler ActivatedCore;
      private EventHandler DeactivatedCore;
      private EventHandler ClosedCore;

      #endregion

      private void EmbeddedDialog_Deactivated(object sender, EventArgs e)
      {
         DeactivatedCore.Do(a => a(sender, e));
      }

      private void EmbeddedDialog_Closing(object sender, CancelEventArgs e)
      {
         // Passes the window's own arguments, so an observer that cancels also stops the real
         // window from closing.
         GetCancelActions(e);
      }

      private void EmbeddedDialog_Closed(object sender, EventArgs e)
      {
         ClosedCore.Do(a => a(sender, e));
      }
   }
}
