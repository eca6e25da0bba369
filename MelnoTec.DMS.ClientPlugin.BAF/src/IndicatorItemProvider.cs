/*
 * Declares internal contracts for menu item view models with refreshable indicators and for hosted
 * view models that carry an application id.
 */
using System.Collections.Concurrent;

using MelnoTec.BAF.Connection;

using MelnoTec.Common.Base;

using DevExpress.Mvvm;



internal interface IMenuItemViewModel
{
    IIndicatorItem Item { get; }

    void UpdateIndicator(int sourceIndex);
}

internal interface IHostedViewModel
{
    string ApplicationId { get; }
}
