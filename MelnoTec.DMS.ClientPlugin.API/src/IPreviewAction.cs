/*
 * A preview command: a name pair, a delegate to run and a predicate saying whether it may run,
 * both given an IPreviewActionParameter.
 */
using System;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewAction : INotifyPropertyChanged
    {
        string InternalName { get; }

        string DisplayName { get; }

        Action<IPreviewActionParameter> PerformAction { get; }

        Func<IPreviewActionParameter, bool> CanPerformAction { get; }

        bool IsSeparator { get; }
    }
}
