/*
 * Adapts delegates to the action interfaces. DelegateAction wraps a parameterless execute delegate
 * and an optional enabling predicate. DelegateAction<T> holds delegates that take a context value
 * and wraps itself with one such value into an IAction.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class DelegateAction : IAction
    {
        public DelegateAction(string name, Action execute = null, Func<bool> canExecute = null)
        {
            Name = name;
            Execute = execute;
            CanExecute = canExecute;
        }


        public string Name { get; set; }
        public Action Execute { get; set; }
        public Func<bool> CanExecute { get; set; }

        /// <summary>
        /// A missing predicate means the action is always enabled.
        /// </summary>
        public bool IsEnabled { get { return CanExecute == null || CanExecute(); } }
        public void PerformAction()
        {
            // Does nothing when no execute delegate is set or the predicate returns false. The
            // predicate is evaluated again here rather than taken from an earlier IsEnabled read.
            if (Execute != null && (CanExecute == null || CanExecute()))
            {
                Execute();
            }
        }

        public bool IsSeparator { get { return false; } }
        public IEnumerable<IAction> ChildActions { get; set; }

        /// <summary>
        /// Reports whether an execute delegate is set, regardless of whether the action is
        /// currently enabled.
        /// </summary>
        public bool HasAction { get { return Execute != null; } }
    }

    public class DelegateAction<T>
    {
        public DelegateAction(string name, Action<T> execute, Func<T, bool> canExecute = null)
        {
            Name = name;
            Execute = execute;
            CanExecute = canExecute;
        }

        public string Name { get; set; }
        public Action<T> Execute { get; set; }
        public Func<T, bool> CanExecute { get; set; }

        private IAction BindToContext(T context)
        {
            return new ContextAction(this, context);
        }
        /// <summary>
        /// Reads Execute and CanExecute from the parent at each call, so later changes to the
        /// parent's delegates take effect in every bound wrapper.
        /// </summary>
        private class ContextAction : IAction
        {
            private DelegateAction<T> m_action;
            private T m_ctx;
            public ContextAction(DelegateAction<T> action, T context)
            {
                m_action = action;
                m_ctx = context;
            }

            public bool IsEnabled { get { return m_action.CanExecute == null || m_action.CanExecute(m_ctx); } }
            public string Name { get { return m_action.Name; } }

            public void PerformAction()
            {
                // Runs Execute only when there is no predicate or the predicate accepts the bound
                // context.
                if (m_action.CanExecute == null || m_action.CanExecute(m_ctx))
                {
                    m_action.Execute(m_ctx);
                }
            }

            public bool IsSeparator { get { return false; } }
            public IEnumerable<IAction> ChildActions { get; set; }

            /// <summary>
            /// True whenever the wrapper has a parent, whether or not the parent's Execute is set.
            /// </summary>
            public bool HasAction { get => m_action != null; }
        }
    }
}
