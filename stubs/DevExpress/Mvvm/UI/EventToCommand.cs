// Stand-in for DevExpress (DevExpress.Mvvm.UI.EventToCommand): a behavior that runs a command when an event of
// the element it is attached to is raised (the event found by name), with the event's arguments as the command's
// parameter when PassEventArgsToCommand is set.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    public class EventToCommand : Behavior<DependencyObject>
    {
        /// <summary>
        /// EventName defaults to null in this stub, so no event is handled until it is set;
        /// DevExpress's EventToCommand handles Loaded when EventName is left unset.
        /// </summary>
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register("EventName", typeof(string), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => ((EventToCommand)d).Subscribe()));
        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommand));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommand));
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public static readonly DependencyProperty PassEventArgsToCommandProperty = DependencyProperty.Register("PassEventArgsToCommand", typeof(bool), typeof(EventToCommand));
        public bool PassEventArgsToCommand { get => (bool)GetValue(PassEventArgsToCommandProperty); set => SetValue(PassEventArgsToCommandProperty, value); }

        EventInfo subscribedEvent;
        Delegate handler;

        protected override void OnAttached()
        {
            base.OnAttached();
            Subscribe();
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
            base.OnDetaching();
        }

        void Subscribe()
        {
            Unsubscribe();
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName))
                return;
            var info = AssociatedObject.GetType().GetEvent(EventName);
            if (info == null)
                throw new ArgumentException("No event " + EventName + " on " + AssociatedObject.GetType());
            handler = Delegate.CreateDelegate(info.EventHandlerType, this, typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            info.AddEventHandler(AssociatedObject, handler);
            subscribedEvent = info;
        }

        void Unsubscribe()
        {
            if (subscribedEvent != null && AssociatedObject != null)
                subscribedEvent.RemoveEventHandler(AssociatedObject, handler);
            subscribedEvent = null;
            handler = null;
        }

        void OnEvent(object sender, EventArgs e)
        {
            var parameter = PassEventArgsToCommand ? e : CommandParameter;
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
