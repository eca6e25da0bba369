/*
 * Builds DevExpress DelegateCommands whose execute and can-execute delegates catch and log every
 * exception instead of letting it reach the caller. A throwing can-execute counts as false, so the
 * command is disabled, and a missing one counts as true. The generic overload does the same with a
 * command parameter.
 */
using DevExpress.Mvvm;
using MelnoTec.Common;
using System;

namespace MelnoTec.DMS.ClientPlugin.Preview
{
    /// <summary>
    /// Implementation of DelegateCommands which catches all exceptions to avoid program crashes
    /// </summary>
    public static class SaveCommand
    {
        public static DelegateCommand Create(Action execute, Func<bool> canExecute = null)
        {
            return new DelegateCommand(() =>
            {
                try
                {
                    execute();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }, () =>
            {
                // No canExecute given means the command is always enabled.
                if (canExecute == null)
                {
                    return true;
                }

                try
                {
                    return canExecute();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Same wrapping as above, passing the command parameter of type T to both delegates.
        /// </summary>
        public static DelegateCommand<T> Create<T>(Action<T> execute, Func<T, bool> canExecute = null)
        {
            return new DelegateCommand<T>((T arg) =>
            {
                try
                {
                    execute(arg);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }, (T arg) =>
            {
                if (canExecute == null)
                {
                    return true;
                }

                try
                {
                    return canExecute(arg);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return false;
                }
            });
        }
    }
}
