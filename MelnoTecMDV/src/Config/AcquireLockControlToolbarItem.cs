using System.ComponentModel;

namespace TorroNix.Config
{
    /// <summary>
    /// Toolbar item whose icon, text and description follow the ConfigModel it was created with.
    /// </summary>
    internal class AcquireLockControlToolbarItem : ConfigControlToolbarItem
    {
        ConfigModel parent;

        public AcquireLockControlToolbarItem(ConfigModel parent) :
            base()
        {
            this.parent = parent;

            // A weak handler lets the parent model's event avoid keeping this item alive. A change
            // to Active is raised as Description, ButtonSize is forwarded unchanged, and the lock
            // text and icon are raised as Name and IconName, so the button follows the lock state.
            System.Windows.WeakEventManager<ConfigModel, PropertyChangedEventArgs>.AddHandler(this.parent, "PropertyChanged",
                (s , e) => {
                    if (e.PropertyName == "Active")
                        RaisePropertyChanged("Description");
                    else if(e.PropertyName == "ButtonSize")
                        RaisePropertyChanged("ButtonSize");
                    else if (e.PropertyName == nameof(ConfigModel.AcquireLockText))
                        RaisePropertyChanged(nameof(Name));
                    else if (e.PropertyName == nameof(ConfigModel.AcquireLockIconName))
                        RaisePropertyChanged(nameof(IconName));
                });
        }

        public override string IconName
        {
            get { return parent.AcquireLockIconName; }
            // The value always comes from the parent, so assignments are ignored.
            set { }
        }
        public override string Name
        {
            get { return parent.AcquireLockText; }
            set { }
        }
    }
}
