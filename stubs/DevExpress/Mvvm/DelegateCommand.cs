// Stand-in for DevExpress (DevExpress.Mvvm): delegate commands with CanExecute.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public interface ICommand<T> : ICommand
    {
        void Execute(T param);
        bool CanExecute(T param);
    }

    public interface IDelegateCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public abstract class CommandBase : BindableBase, IDelegateCommand
    {
        readonly bool useCommandManager;
        EventHandler canExecuteChanged;

        protected CommandBase(bool? useCommandManager)
        {
            // A null setting always means true in this stub, while the library falls back to the
            // settable CommandBase.DefaultUseCommandManager.
            this.useCommandManager = useCommandManager ?? true;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (useCommandManager)
                    CommandManagerHelper.Add(value);
                canExecuteChanged += value;
            }
            remove
            {
                if (useCommandManager)
                    CommandManagerHelper.Remove(value);
                canExecuteChanged -= value;
            }
        }

        public void RaiseCanExecuteChanged()
        {
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        // Kept apart so that the command works where WPF's CommandManager cannot be loaded.
        static class CommandManagerHelper
        {
            public static void Add(EventHandler handler)
            {
                try { AddCore(handler); } catch (Exception) { }
            }

            public static void Remove(EventHandler handler)
            {
                try { RemoveCore(handler); } catch (Exception) { }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static void AddCore(EventHandler handler) => CommandManager.RequerySuggested += handler;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static void RemoveCore(EventHandler handler) => CommandManager.RequerySuggested -= handler;
        }
    }

    public class DelegateCommand<T> : CommandBase, ICommand<T>
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, null) { }
        public DelegateCommand(Action<T> executeMethod, bool useCommandManager) : this(executeMethod, null, useCommandManager) { }
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool? useCommandManager = null) : base(useCommandManager)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod;
        }

        public bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);

        public void Execute(T parameter)
        {
            if (!CanExecute(parameter))
                return;
            execute(parameter);
        }

        public override bool CanExecute(object parameter) => CanExecute(ConvertParameter(parameter));
        public override void Execute(object parameter) => Execute(ConvertParameter(parameter));

        static T ConvertParameter(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T typed)
                return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum && parameter is string s)
                return (T)Enum.Parse(target, s);
            var converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(parameter.GetType()))
                return (T)converter.ConvertFrom(parameter);
            return (T)Convert.ChangeType(parameter, target);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : this(executeMethod, null, null) { }
        public DelegateCommand(Action executeMethod, bool useCommandManager) : this(executeMethod, null, useCommandManager) { }
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool? useCommandManager = null)
            : base(executeMethod == null ? null : new Action<object>(_ => executeMethod()), canExecuteMethod == null ? null : new Func<object, bool>(_ => canExecuteMethod()), useCommandManager) { }
    }
}
