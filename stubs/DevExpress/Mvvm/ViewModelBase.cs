// Stand-in for DevExpress (DevExpress.Mvvm): view model base with services, parent view model, parameter and
// commands generated for methods marked [Command] (exposed to bindings as "<Method>Command" properties).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm
{
    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public interface ISupportParameter
    {
        object Parameter { get; set; }
    }

    public abstract class ViewModelBase : BindableBase, ISupportParentViewModel, ISupportServices, ISupportParameter, ICustomTypeDescriptor
    {
        static bool? isInDesignMode;
        IServiceContainer serviceContainer;
        object parentViewModel;
        Dictionary<string, ICommand> generatedCommands;

        public static bool IsInDesignMode
        {
            get
            {
                if (!isInDesignMode.HasValue)
                {
                    try { isInDesignMode = ReadDesignMode(); }
                    catch (Exception) { isInDesignMode = false; }
                }
                return isInDesignMode.Value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static bool ReadDesignMode() => DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());

        protected ViewModelBase()
        {
            if (IsInDesignMode)
                OnInitializeInDesignMode();
            else
                OnInitializeInRuntime();
        }

        protected IServiceContainer ServiceContainer => serviceContainer ?? (serviceContainer = CreateServiceContainer());

        IServiceContainer ISupportServices.ServiceContainer => ServiceContainer;

        protected virtual IServiceContainer CreateServiceContainer() => new ServiceContainer(this);

        public object ParentViewModel
        {
            get => parentViewModel;
            set
            {
                if (parentViewModel == value)
                    return;
                if (value == this)
                    throw new InvalidOperationException("ViewModel cannot be parent of itself.");
                parentViewModel = value;
                OnParentViewModelChanged(value);
                RaisePropertyChanged(nameof(ParentViewModel));
            }
        }

        object parameter;
        public object Parameter
        {
            get => parameter;
            set
            {
                if (Equals(parameter, value))
                    return;
                parameter = value;
                OnParameterChanged(value);
                RaisePropertyChanged(nameof(Parameter));
            }
        }

        protected virtual void OnParentViewModelChanged(object parentViewModel) { }
        protected virtual void OnParameterChanged(object parameter) { }
        protected virtual void OnInitializeInDesignMode() { }
        protected virtual void OnInitializeInRuntime() { }

        protected virtual T GetService<T>() where T : class => GetService<T>(ServiceSearchMode.PreferLocal);
        protected virtual T GetService<T>(ServiceSearchMode searchMode) where T : class => ServiceContainer.GetService<T>(searchMode);
        protected virtual T GetService<T>(string key) where T : class => GetService<T>(key, ServiceSearchMode.PreferLocal);
        protected virtual T GetService<T>(string key, ServiceSearchMode searchMode) where T : class => ServiceContainer.GetService<T>(key, searchMode);
        protected virtual T GetRequiredService<T>() where T : class => GetRequiredService<T>(ServiceSearchMode.PreferLocal);
        protected virtual T GetRequiredService<T>(ServiceSearchMode searchMode) where T : class
            => GetService<T>(searchMode) ?? throw new ServiceNotFoundException();

        // Commands for [Command] methods, created on first use.
        internal ICommand GetGeneratedCommand(CommandMethodInfo info)
        {
            if (generatedCommands == null)
                generatedCommands = new Dictionary<string, ICommand>();
            if (!generatedCommands.TryGetValue(info.CommandName, out var command))
                generatedCommands[info.CommandName] = command = info.CreateCommand(this);
            return command;
        }

        #region ICustomTypeDescriptor
        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(null);
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            var properties = attributes == null ? TypeDescriptor.GetProperties(this, true) : TypeDescriptor.GetProperties(this, attributes, true);
            var commands = CommandMethodInfo.Get(GetType());
            if (commands.Count == 0)
                return properties;
            var all = properties.Cast<PropertyDescriptor>().ToList();
            foreach (var info in commands)
                if (properties.Find(info.CommandName, false) == null)
                    all.Add(new CommandPropertyDescriptor(info));
            return new PropertyDescriptorCollection(all.ToArray());
        }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;
        #endregion

        sealed class CommandPropertyDescriptor : PropertyDescriptor
        {
            readonly CommandMethodInfo info;
            public CommandPropertyDescriptor(CommandMethodInfo info) : base(info.CommandName, null) { this.info = info; }
            public override Type ComponentType => info.Method.DeclaringType;
            public override bool IsReadOnly => true;
            public override Type PropertyType => typeof(ICommand);
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => ((ViewModelBase)component).GetGeneratedCommand(info);
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) => throw new NotSupportedException();
            public override bool ShouldSerializeValue(object component) => false;
        }
    }

    internal sealed class CommandMethodInfo
    {
        static readonly Dictionary<Type, List<CommandMethodInfo>> cache = new Dictionary<Type, List<CommandMethodInfo>>();

        public MethodInfo Method;
        public MethodInfo CanExecuteMethod;
        public string CommandName;
        public bool UseCommandManager;

        public static List<CommandMethodInfo> Get(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var list))
                    return list;
                list = new List<CommandMethodInfo>();
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attr = method.GetCustomAttribute<CommandAttribute>(true);
                    if (attr == null || !attr.IsCommand || method.GetParameters().Length > 1)
                        continue;
                    var name = attr.Name ?? (method.Name.EndsWith("Command") ? method.Name : method.Name + "Command");
                    var canName = attr.CanExecuteMethodName ?? "Can" + method.Name;
                    var can = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == canName && m.ReturnType == typeof(bool) && m.GetParameters().Length == method.GetParameters().Length);
                    list.Add(new CommandMethodInfo { Method = method, CanExecuteMethod = can, CommandName = name, UseCommandManager = attr.UseCommandManager });
                }
                cache[type] = list;
                return list;
            }
        }

        public ICommand CreateCommand(object target)
        {
            var hasParameter = Method.GetParameters().Length == 1;
            Action<object> execute = p => Method.Invoke(target, hasParameter ? new[] { ConvertParameter(p) } : null);
            Func<object, bool> canExecute = null;
            if (CanExecuteMethod != null)
                canExecute = p => (bool)CanExecuteMethod.Invoke(target, hasParameter ? new[] { ConvertParameter(p) } : null);
            return new DelegateCommand<object>(execute, canExecute, UseCommandManager);
        }

        object ConvertParameter(object parameter)
        {
            var type = Method.GetParameters()[0].ParameterType;
            if (parameter == null || type.IsInstanceOfType(parameter))
                return parameter;
            var converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(parameter.GetType()) ? converter.ConvertFrom(parameter) : Convert.ChangeType(parameter, type);
        }
    }
}
