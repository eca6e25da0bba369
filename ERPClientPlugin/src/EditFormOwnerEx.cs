/*
 * Extends the grid's EditFormOwner so the inline edit form reports opening and closing through
 * events, and so a listener can cancel the close. CloseAndPerformAction runs an optional action
 * and raises EditFormClosing. Only if the close is not cancelled does it call the base close and
 * then raise EditFormClosed. A flag blocks closes that start while one is already running. Opening
 * is signalled when CreateEditFormColumnSource is called: it raises EditFormOpened, then calls the
 * base class's non-public method of the same name through reflection, looked up once per process.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Grid.EditForm;

    using MelnoTec.Common;

    internal class EditFormOwnerEx : EditFormOwner, IEditFormOwner
    {
        /// <summary>
        /// Re-entry guard: a close requested by the action, by an event handler or by the base
        /// close while one is in progress returns immediately. The finally block clears it on every
        /// exit path.
        /// </summary>
        private bool m_inClosing;

        /// <summary>
        /// Static, so the reflection lookup is shared by all instances. It is set before the
        /// lookup, so a failed lookup is not retried and null stays cached.
        /// </summary>
        private static bool m_baseMethodDiscoveryPerformed;
        private static MethodInfo m_baseCreateEditFormColumnSourceMethod;

        public EditFormOwnerEx(ITableView view) : base(view)
        {
        }

        public event EventHandler EditFormOpened;
        public event EventHandler<ExtCancelEventArgs> EditFormClosing;
        public event EventHandler EditFormClosed;

        /// <summary>
        /// Raises the <see cref="EditFormClosed">EditFormClosed</see> event.
        /// </summary>
        private void OnEditFormClosed(bool? canCancel)
        {
            // Routes through CloseAndPerformAction with no action, so this path also gets the
            // closing event and the re-entry guard.
            CloseAndPerformAction(null, canCancel);
        }

        /// <summary>
        /// canCancel controls what the base close receives. With null, the base gets null whatever
        /// HasSaved says. With true or false, the base gets HasSaved as left by the EditFormClosing
        /// handlers. Example: canCancel true and a handler sets HasSaved, so
        /// base.OnEditFormClosed(true) runs.
        /// </summary>
        public void CloseAndPerformAction(Action action = null, bool? canCancel = false)
        {
            if (m_inClosing) return;
            try
            {
                m_inClosing = true;
                // The action runs before EditFormClosing. If it throws, neither event fires, and
                // the finally still resets the guard.
                if (action != null) action();
                var args = new ExtCancelEventArgs() { CanCancel = canCancel ?? false };
                EditFormClosing?.Invoke(this, args);
                // A cancelled close skips both the base close and EditFormClosed.
                if (args.Cancel) return;

                base.OnEditFormClosed(canCancel == null ? (bool?)null : args.HasSaved);

                EditFormClosed?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                m_inClosing = false;
            }
        }

        private static MethodInfo BaseCreateEditFormColumnSourceMethod
        {
            get
            {
                if (!m_baseMethodDiscoveryPerformed)
                {
                    m_baseMethodDiscoveryPerformed = true;
                    var methodName = "CreateEditFormColumnSource";

                    try
                    {
                        // GetMethod can throw, for example on ambiguous overloads. The catch logs
                        // the exception and leaves the field null, and the debug message below
                        // then records the miss.
                        m_baseCreateEditFormColumnSourceMethod = typeof(EditFormOwner).GetMethod(
                            methodName,
                            BindingFlags.NonPublic | BindingFlags.Instance);
                    }
                    catch (Exception e)
                    {
                        Logging.WriteWarnException(e);
                    }

                    if (m_baseCreateEditFormColumnSourceMethod == null)
                    {
                        Logging.WriteDebug("Unable to get method \"CreateEditFormColumnSource\" of base class \"{0}\"", typeof(EditFormOwner).Name);
                    }
                }

                return m_baseCreateEditFormColumnSourceMethod;
            }
        }

        /// <summary>
        /// Performs the functionality of the CreateEditFormColumnSource method.
        /// </summary>
        /// <returns>A list of <see cref="EditFormColumnSource"/> objects.</returns>
        private IEnumerable<EditFormColumnSource> BaseCreateEditFormColumnSource()
        {
            // If the method was not found, the null-conditional yields null and ?? turns that into
            // an empty sequence. A null return from the invoked method is also turned into an
            // empty sequence.
            return (IEnumerable<EditFormColumnSource>)
                BaseCreateEditFormColumnSourceMethod?.Invoke(this, new object[] { })
                ?? Enumerable.Empty<EditFormColumnSource>();
        }

        internal IEnumerable<EditFormColumnSource> CreateEditFormColumnSource()
        {
            // EditFormOpened fires before the base columns are built.
            EditFormOpened?.Invoke(this, new System.EventArgs());
            return BaseCreateEditFormColumnSource();
        }
    }
}
