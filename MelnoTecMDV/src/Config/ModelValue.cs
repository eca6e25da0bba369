/*
 * Wraps configuration values for editing. ModelValue is the non-generic contract a settings page
 * uses to detect, revert, reset and apply changes. ModelValue<T> keeps a working Value beside its
 * IModelSource<T>, copying through the source's Clone when loading, reverting and applying, and
 * comparing through its Equal.
 */
using System.Linq.Expressions;
using DevExpress.Mvvm;

namespace TorroNix.Config
{
    abstract class ModelValue : ViewModelBase
    {
        public abstract bool HasChanged { get; }
        public abstract bool CanRevertToDefault { get; }
        public abstract void Revert();
        public abstract void RevertToDefault();
        public abstract void Apply();
    }

    class ModelValue<T> : ModelValue
    {
        public ModelValue(IModelSource<T> cfg)
        {
            this.ConfigValue = cfg;
            Value = cfg.Clone(cfg.Value);
        }

        public IModelSource<T> ConfigValue
        {
            get => GetProperty(() => ConfigValue);
            private set => SetProperty(() => ConfigValue, value);
        }

        public T Value
        {
            get => GetProperty(() => Value);
            set => SetProperty(() => Value, value);
        }

        public override bool HasChanged
        {
            get
            {
                // A reference-equality shortcut. Boxed value types never match here, so they are
                // always compared with ConfigValue.Equal.
                if ((object)Value == (object)ConfigValue.Value)
                    return false;

                return !ConfigValue.Equal(Value, ConfigValue.Value);
            }
        }

        public override bool CanRevertToDefault
        {
            get
            {
                // Resetting is offered only for a modifiable source whose working value differs
                // from its default.
                return ConfigValue.CanModify &&
                       !ConfigValue.Equal(Value, ConfigValue.DefaultValue);
            }
        }

        public override void Revert()
        {
            Value = ConfigValue.Clone(ConfigValue.Value);
        }

        public override void RevertToDefault()
        {
            if (CanRevertToDefault)
                Value = ConfigValue.Clone(ConfigValue.DefaultValue);
        }

        public override void Apply()
        {
            // For a source that cannot be modified, Apply does nothing and the edited Value stays
            // unapplied.
            if (ConfigValue.CanModify)
                ConfigValue.Value = ConfigValue.Clone(Value);
        }

        public bool CanModify => ConfigValue.CanModify;
    }
}
