/*
 * Implements ICommand over an execute delegate and a can-execute predicate. Handlers added to
 * CanExecuteChanged go both to CommandManager.RequerySuggested, so WPF re-queries them on its own,
 * and into a private delegate list, so RaiseCanExecuteChanged can notify them directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

/// <summary>
/// Command Handling
/// </summary>
internal sealed class RelayCommand : ICommand
{
    private Action<object> _executeDelegate;
    private Predicate<object> _canExecuteDelegate;
    private EventHandler _canExecuteChangedHandler;


    /// <summary>
    /// Uses AlwaysCanExecute, so a command built this way is always enabled.
    /// </summary>
    public RelayCommand(Action<object> execute)
    : this(execute, new Predicate<object>(AlwaysCanExecute))
    {
    }


    public RelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        // Both delegates are required, and passing null throws before any field is set.
        if (execute == null) throw new ArgumentNullException("execute");
        if (canExecute == null) throw new ArgumentNullException("canExecute");

        _executeDelegate = execute;
        _canExecuteDelegate = canExecute;
    }

    private void AddWeakReferenceHandler(EventHandler handler)
    {
        EventHandler original;
        EventHandler computed;
        original = _canExecuteChangedHandler;
        // Compare-and-swap retry: if another thread changed the list between the read and the
        // exchange, the combine is redone on the new value so no handler is lost.
        do
        {
            computed = original;
            EventHandler value = (EventHandler)Delegate.Combine(computed, handler);
            original = System.Threading.Interlocked.CompareExchange(ref _canExecuteChangedHandler, value, computed);
        }
        while (original != computed);
    }
    private void RemoveWeakReferenceHandler(EventHandler handler)
    {
        EventHandler original;
        EventHandler computed;
        original = _canExecuteChangedHandler;

        do
        {
            computed = original;
            EventHandler value = (EventHandler)Delegate.Remove(computed, handler);
            original = System.Threading.Interlocked.CompareExchange(ref _canExecuteChangedHandler, value, computed);
        }
        while (original != computed);
    }

    public event EventHandler CanExecuteChanged
    {
        add
        {
            CommandManager.RequerySuggested += value;
            AddWeakReferenceHandler(value);
        }
        remove
        {
            CommandManager.RequerySuggested -= value;
            RemoveWeakReferenceHandler(value);
        }
    }

    public bool CanExecute(object parameter)
    {
        return _canExecuteDelegate != null && _canExecuteDelegate(parameter);
    }

    public void Execute(object parameter)
    {
        _executeDelegate(parameter);
    }

    public void RaiseCanExecuteChanged()
    {
        EventHandler handler = _canExecuteChangedHandler;
        // Reads the field once into a local so a concurrent remove cannot null it between the
        // check and the call.
        handler?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Turns the command into a disabled no-op where CanExecute returns false and Execute does
    /// nothing; listeners are not told until a raise method is called.
    /// </summary>
    public void UseDefaultDelegates()
    {
        _canExecuteDelegate = _ => false;
        _executeDelegate = _ => { return; };
    }

    private static bool AlwaysCanExecute(object parameter)
    {
        return true;
    }

    public void RaiseIfPredicateSet()
    {
        if (_canExecuteDelegate != null)
        {
            this.RaiseCanExecuteChanged();
        }
    }
}
