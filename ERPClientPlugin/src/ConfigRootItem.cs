/*
 * Acts as the root of a configuration tree whose children are ApplicationConfigurationItem nodes
 * built from ConfApplication objects. Each child receives the ConfigurationManager and ConfCache
 * given to this root.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ConfigRootItem : ConfigurationItem<ConfApplication, ApplicationConfigurationItem>
    {
        private ConfigurationManager _mgr;
        private ConfCache _cache;

        public ConfigRootItem(ConfigurationManager mgr, ConfCache cache)
        {
            _mgr = mgr;
            _cache = cache;
        }

        protected override LinkedCollectionConfigItem<ConfApplication, ApplicationConfigurationItem> GetCollection()
        {
            // The collection starts from an empty array. A child's id is the w.bcm(-643501594)
            // value followed by the application's Id. New children come from
            // _InternalCreateApplicationConfigItem, and existing ones are refreshed through
            // Update.
            return new LinkedCollectionConfigItem<ConfApplication, ApplicationConfigurationItem>(new ConfApplication[0],

                a => { return w.bcm(-643501594) + a.Id.ToString(); },
                a => { return _InternalCreateApplicationConfigItem(a); },
                (a, b) => { b.Update(a); }
            );
        }

        private ApplicationConfigurationItem _InternalCreateApplicationConfigItem(ConfApplication application)
        {
            return new ApplicationConfigurationItem(_mgr, _cache, application);
        }
    }
}
