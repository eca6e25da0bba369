/*
 * Builds DevExpress DelegateCommands whose execute and can-execute delegates log any exception to
 * the shared log instead of letting it propagate to the caller.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using DevExpress.Mvvm;
    using System;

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
                    MelnoTec.Common.Logging.WriteException(ex);
                }
            }, canExecute == null ? null : (Func<bool>)(() =>
            {
                try
                {
                    return canExecute();
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                    // A throwing predicate disables the command rather than enabling it.
                    return false;
                }
            }));
        }
    }
}
