/*
 * Presents one configuration application as a tree item beneath the controller's root, backed by a
 * virtual-groups editor. The editor's lock commands come from a ConfigurationPresenter built for
 * the same application. The constructor wires the editor and then calls ApplyConfApplication.
 * ApplyConfApplication stores the data, picks the icon from the permission flag and refreshes the
 * editor.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;

using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class ApplicationConfigurationItem : ConfigurationItem
    {
        private MelnoTec.BAF.Connection.ConfApplication configApplication;

        private ConfigTree _controller = null;

        internal ApplicationConfigurationItem(ConfigTree controller, ConfApplication application)
        {            
            // Id joins the root item's id and the application id, e.g. root "R" and id 5 give
            // "R.5".
            Id = controller.GetRootItem().Id + "." + application.Id.ToString();
            Name = application.DisplayName;
            ImageName = "PluginImage.png";

            var model = new ConfigurationPresenter(controller, application);
            var wrapper = new ApplicationVirtualGroupsEditor(controller.GetConfCache(), application)
            {
                LockId = application.Id.ToString(),
            };
            wrapper.SetAcquireLockCommand(model.AcquireLockCommand);
            wrapper.SetReleaseLockCommand(model.ReleaseLockCommand);
            // Each call yields a new empty collection, so the editor shows no context menu
            // entries.
            wrapper.SetContextMenuFactory(() => new ObservableCollection<IContextMenuItemModel>());
            this.ControlWrapper = wrapper;
            _controller = controller;            
            // Must come after ControlWrapper is assigned, because ApplyConfApplication calls
            // ControlWrapper.Update.
            ApplyConfApplication(application);
        }

        internal void ApplyConfApplication(ConfApplication confApplication)
        {
            configApplication = confApplication;

            if(confApplication.PermissionDenied)
            {
                ImageName = "PluginImageDisable.png";
            }
            else
            {
                ImageName = "PluginImage.png";
            }

            ControlWrapper.Update();

            // If the editor has no lock id, it takes the first child item whose editor has a
            // non-empty one.
            if (string.IsNullOrEmpty(ControlWrapper.LockId) && ChildItems.Any(x => !string.IsNullOrEmpty(x.ControlWrapper?.LockId)))
            {
                ControlWrapper.LockId = ChildItems.First(x => !string.IsNullOrEmpty(x.ControlWrapper?.LockId)).ControlWrapper.LockId;
            }
        }

        public MelnoTec.BAF.Connection.ConfApplication ConfApplication
        {
            get { return configApplication; }
        }
    }
}
