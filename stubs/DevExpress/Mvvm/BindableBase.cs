// Stand-in for DevExpress (DevExpress.Mvvm): property store with change notification by caller name and by expression.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        Dictionary<string, object> propertyBag;

        public event PropertyChangedEventHandler PropertyChanged;

        Dictionary<string, object> PropertyBag => propertyBag ?? (propertyBag = new Dictionary<string, object>());

        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return GetPropertyNameFast(expression);
        }

        internal static string GetPropertyNameFast(LambdaExpression expression)
        {
            var body = expression.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is MemberExpression member)
                return member.Member.Name;
            if (body is MethodCallExpression call)
                return call.Method.Name;
            throw new ArgumentException("MemberExpression is expected in expression.Body", nameof(expression));
        }

        protected T GetProperty<T>(Expression<Func<T>> expression)
        {
            return GetValue<T>(GetPropertyName(expression));
        }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            return PropertyBag.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value)
        {
            return SetValue(value, null, GetPropertyName(expression));
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value, Action changedCallback)
        {
            return SetValue(value, changedCallback, GetPropertyName(expression));
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression)
        {
            return SetProperty(ref storage, value, GetPropertyName(expression), null);
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression, Action changedCallback)
        {
            return SetProperty(ref storage, value, GetPropertyName(expression), changedCallback);
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, propertyName, null);
        }

        protected bool SetProperty<T>(ref T storage, T value, string propertyName, Action changedCallback)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke();
            return true;
        }

        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            return SetValue(value, null, propertyName);
        }

        protected bool SetValue<T>(T value, Action changedCallback, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(GetValue<T>(propertyName), value))
                return false;
            PropertyBag[propertyName] = value;
            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke();
            return true;
        }

        protected bool SetValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, propertyName, null);
        }

        protected bool SetValue<T>(ref T storage, T value, Action changedCallback, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, propertyName, changedCallback);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            RaisePropertyChanged(GetPropertyName(expression));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
            {
                RaisePropertyChanged(string.Empty);
                return;
            }
            foreach (var name in propertyNames)
                RaisePropertyChanged(name);
        }

        protected void RaisePropertiesChanged<T1, T2>(Expression<Func<T1>> e1, Expression<Func<T2>> e2)
        {
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2));
        }

        protected void RaisePropertiesChanged<T1, T2, T3>(Expression<Func<T1>> e1, Expression<Func<T2>> e2, Expression<Func<T3>> e3)
        {
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2), GetPropertyName(e3));
        }

        protected void RaisePropertiesChanged<T1, T2, T3, T4>(Expression<Func<T1>> e1, Expression<Func<T2>> e2, Expression<Func<T3>> e3, Expression<Func<T4>> e4)
        {
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2), GetPropertyName(e3), GetPropertyName(e4));
        }

        protected void RaisePropertiesChanged<T1, T2, T3, T4, T5>(Expression<Func<T1>> e1, Expression<Func<T2>> e2, Expression<Func<T3>> e3, Expression<Func<T4>> e4, Expression<Func<T5>> e5)
        {
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2), GetPropertyName(e3), GetPropertyName(e4), GetPropertyName(e5));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
