/*
 * Shows phone notifications one at a time through a DevExpress NotificationService that uses a
 * template and style looked up by key in a PhoneNotification view's resources. ShowNotification
 * hands its work to the service's dispatcher, hides any notification still visible and waits for
 * it to close before showing the next. A model's Close event hides its own notification, and once
 * showing ends the handler is detached and the model is disposed.
 */
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm.UI;
using System;
using System.Threading.Tasks;

namespace TorroNix
{
    /// <summary>
    /// Verwaltet die Anzeige von Telefon-Benachrichtigungen
    /// </summary>
    internal class PhoneNotifications : Singleton<PhoneNotifications>
    {
        #region VARIABLES

        NotificationService NotificationService;
        /// <summary>
        /// The notification on screen, or null; it is set once showing starts and cleared in the
        /// close continuation.
        /// </summary>
        DevExpress.Mvvm.INotification CurrentNotification;
        /// <summary>
        /// Completes after the current notification has closed and its model has been disposed, so
        /// the next show waits for that cleanup.
        /// </summary>
        System.Threading.Tasks.Task CurrentNotificationCloseTask;

        #endregion

        #region CONSTRUCTOR

        public PhoneNotifications() : base()
        {
            // The view is created only so its resource entries can be read by key.
            PhoneNotification phoneNotification = new PhoneNotification();
            NotificationService = new NotificationService();
            NotificationService.UseWin8NotificationsIfAvailable = false;
            NotificationService.CustomNotificationPosition = NotificationPosition.TopRight;
            NotificationService.CustomNotificationTemplate = (System.Windows.DataTemplate)phoneNotification[$"Notification"];
            NotificationService.CustomNotificationStyle = (System.Windows.Style)phoneNotification[$"DataContextStyle"];
            NotificationService.CustomNotificationVisibleMaxCount = 1;
            // The notification usually goes away through model.Close or a later ShowNotification,
            // not through this one-hour timeout.
            NotificationService.CustomNotificationDuration = TimeSpan.FromHours(1);


        }

        #endregion

        #region METHODS
        internal void ShowNotification(PhoneNotificationModel model)
        {
            // The work is queued on the dispatcher, and the caller does not wait for the
            // notification to appear.
            NotificationService.Dispatcher.InvokeAsync<System.Threading.Tasks.Task>(async delegate
            {
                if (CurrentNotification != null)
                {
                    CurrentNotification.Hide();
                    await CurrentNotificationCloseTask;
                }

                model.BeforeShow();

                DevExpress.Mvvm.INotification notification = NotificationService.CreateCustomNotification(model);
                // Close may be raised off the UI thread, so the hide is sent through the
                // dispatcher.
                EventHandler handler = (o, e) => { NotificationService.Dispatcher.Invoke(() => notification.Hide()); };
                model.Close += handler;
                CurrentNotificationCloseTask = notification.ShowAsync().ContinueWith((t) =>
                {
                    CurrentNotification = null;
                    model.Close -= handler;
                    model.Dispose();
                });

                // Set after showing has started, so a later call finds this notification and hides
                // it first.
                CurrentNotification = notification;
            });
        }

        #endregion

        #region PUBLIC METHODS
        public void NewCall(IPhoneCall call)
        {
            PhoneNotificationModel model = new PhoneNotificationModel(call, false);
        }
        public void Dialing(IPhoneCall call, string number)
        {
            PhoneNotificationModel model = new PhoneNotificationModel(call, true, number);
        }

        #endregion
    }
}
