/*
 * Group node of the configuration tree. Its children live in an observable collection whose change
 * handler re-parents every child and gives each one a copy of the group's mail profiles.
 * ExtractParameters builds the tree recursively from an ERPConfigurationTemplate, and
 * GetValuesFromConfig overlays saved values from a dictionary. Check validates the tree.
 * AddToResult writes it back either as a nested template, optionally creating missing internal
 * names through the container, or as a flat name-to-value dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Configuration;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    public class ApplicationConfigParameterGroup : ApplicationConfigItem
    {
        /// <summary>
        /// The root group has no parent of its own, so Check skips its own name validation.
        /// </summary>
        private readonly bool m_IsRootGroup;
        
        internal ApplicationConfigParameterGroup(bool isRootGroup)
        {
            m_IsRootGroup = isRootGroup;
            var result = new ObservableCollection<ApplicationConfigItem>();
            // The handler is attached before the collection is exposed, so every later add or
            // remove passes through it.
            result.CollectionChanged += SubItems_CollectionChanged;            
            this.SubItems = result;
        }

        public override bool IsGroup { get { return true; } }

        public override Collection<ApplicationConfigItem> SubItems { get; }
        
        public bool IsRootGroup
        {
            get
            {
                return m_IsRootGroup;
            }
        }

        public bool ProtectionEditable
        {
            get
            {
                return Parent?.ProtectionEnabled != true;
            }
        }

        public override string IconName
        {
            get
            {
                return ApplicationImageNames.Folder_16x16;
            }
        }

        /// <summary>
        /// On every change, all children are updated, not only new ones. Each child gets its own
        /// new copy of the profile list as it is at that moment, so later edits to the group's list
        /// reach children only on the next collection change.
        /// </summary>
        private void SubItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in this.SubItems)
            {
                item.Parent = this;
                item.MailProfiles = this.MailProfiles != null ? new ObservableCollection<IMailConfiguration>(this.MailProfiles) : null;
            }
        }

        /// <summary>
        /// Depth-first and in collection order, returning only leaf parameters from every level.
        /// </summary>
        internal IEnumerable<ApplicationConfigParameter> EnumerateAllParameters()
        {
            foreach (var item in SubItems)
            {
                if (item is ApplicationConfigParameter parameter)
                {
                    yield return parameter;
                }
                else if (item is ApplicationConfigParameterGroup group)
                {
                    foreach (var subItem in group.EnumerateAllParameters())
                    {
                        yield return subItem;
                    }
                }
            }
        }

        /// <summary>
        /// Children are pruned first, so a group holding only empty groups becomes empty and is
        /// removed by its own parent. For example, with A containing only an empty B, B is removed,
        /// and then A is removed one level up.
        /// </summary>
        internal void RemoveEmptySubGroups()
        {
            foreach (var subGroup in this.SubItems.OfType<ApplicationConfigParameterGroup>())
            {
                subGroup.RemoveEmptySubGroups();
            }
            // The groups are copied to an array and walked backwards so that removing items does
            // not disturb the enumeration.
            var toRemove = this.SubItems.OfType<ApplicationConfigParameterGroup>().ToArray();
            for (int i = toRemove.Length-1; i >= 0; i--)
            {
                if (toRemove[i].SubItems.Count == 0)
                {
                    this.SubItems.Remove(toRemove[i]);
                }
            }
        }

        internal void AddToResult(ERPConfigurationTemplate result, ApplicationParameterContainer container, bool generateNames)
        {            
            foreach (var item in this.SubItems)
            {
                // Names generated here are stored on the item itself, so they stay in place for
                // later saves.
                if(generateNames &&  string.IsNullOrEmpty(item.Name))
                {
                    item.Name = container.GetNewInternalName(this, item.DisplayName);
                }
               ApplicationConfigParameter applicationParam = item as ApplicationConfigParameter;
               if (applicationParam != null)
               {
                    result.Items.Add(new ERPConfigurationTemplateItem
                    {
                        Name = applicationParam.Name,
                        DisplayName = applicationParam.DisplayName,
                        Description = applicationParam.Description,
                        ItemType = applicationParam.ItemType,
                        ProtectedEdit = applicationParam.ProtectionEnabled,
                        Value = applicationParam.GetERPConfigItemplateItemValue(),                        
                        Parameters = applicationParam.Parameters
                    });
                }
                else
                {
                    ApplicationConfigParameterGroup group = item as ApplicationConfigParameterGroup;
                    if (group != null)
                    {
                        ERPConfigurationTemplate template = new ERPConfigurationTemplate();
                        // A group becomes a SubItem entry whose value is a new nested template,
                        // filled by the recursive call below; groups carry no Parameters.
                        result.Items.Add(new ERPConfigurationTemplateItem
                        {
                            Name = group.Name,
                            DisplayName = group.DisplayName,
                            Description = group.Description,
                            ItemType = ERPConfigurationItemType.SubItem,
                            ProtectedEdit = group.ProtectionEnabled,
                            Value = template
                        });
                        group.AddToResult(template, container, generateNames);
                    }
                }
            }
        }

        /// <summary>
        /// Children are checked in order, and the first failure throws and stops the walk.
        /// </summary>
        internal override void Check()
        {
            if (!m_IsRootGroup)
            {
                base.Check();
            }
            foreach (var item in this.SubItems)
            {
                item.Check();
            }
        }

        /// <summary>
        /// Flattens every level into one dictionary keyed by internal name. IDictionary.Add throws
        /// ArgumentException on a duplicate key, so equal names in different groups fail here.
        /// </summary>
        internal void AddToResult(IDictionary<string, object> result)
        {
            foreach (var item in this.SubItems)
            {
                var param = item as ApplicationConfigParameter;
                if (param != null)
                {
                    result.Add(param.Name, param.GetERPConfigItemplateItemValue());
                }
                else
                {
                    var group = item as ApplicationConfigParameterGroup;
                    if (group != null)
                    {
                        group.AddToResult(result);
                    }
                }
            }
        }

        /// <summary>
        /// A null source, such as a SubItem whose value is not a template, adds nothing.
        /// </summary>
        internal void ExtractParameters(ERPConfigurationTemplate source)
        {
            if (source == null)
            {
                return;
            }
            foreach (var item in source.Items)
            {
                if (item.ItemType == ERPConfigurationItemType.SubItem)
                {
                    var group = new ApplicationConfigParameterGroup(false)
                    {
                        Name = item.Name,
                        DisplayName = item.DisplayName,
                        Description = item.Description,
                        ProtectionEnabled = item.ProtectedEdit
                    };
                    // The group is added before it is filled, so it already has its parent and
                    // mail profiles when its own children are created and copy them.
                    this.SubItems.Add(group);
                    group.ExtractParameters(item.Value as ERPConfigurationTemplate);
                }
                else
                {
                    var param = new ApplicationConfigParameter()
                    {
                        Name = item.Name,
                        DisplayName = item.DisplayName,
                        Description = item.Description,
                        ItemType = item.ItemType,
                        ProtectionEnabled = item.ProtectedEdit,
                        Parameters = item.Parameters        
                    };

                    // The value is checked and applied before the item is added, setting both
                    // Value and DefaultValue from the template.
                    param.CheckAndUpdateFromConfigValue(item.Value, true);
                    this.SubItems.Add(param);
                }
            }
        }
       
        /// <summary>
        /// Only parameters whose name is a key in config are overwritten; the others keep their
        /// current values, and DefaultValue is left unchanged.
        /// </summary>
        internal void GetValuesFromConfig(IDictionary<string, object> config)
        {
            if (config == null)
            {
                return;
            }

            foreach(var param in this.SubItems.OfType<ApplicationConfigParameter>())
            {
                if (config.ContainsKey(param.Name))
                {
                    param.CheckAndUpdateFromConfigValue(config[param.Name], false);
                }
            }

            foreach (var subgroup in this.SubItems.OfType<ApplicationConfigParameterGroup>())
            {
                subgroup.GetValuesFromConfig(config);
            }
        }

        /// <summary>
        /// Covers direct children only, not nested groups.
        /// </summary>
        internal string[] GetCurrentDisplayNames()
        {
            return this.SubItems.Select(a => { return a.DisplayName; }).ToArray();
        }

        internal void Remove(ApplicationConfigItem item)
        {
            if (item != null)
            {
                this.SubItems.Remove(item);
            }
        }

        /// <summary>
        /// The item itself is skipped by reference, so only another child with an equal display
        /// name counts. string.Compare is culture-sensitive and case-sensitive.
        /// </summary>
        internal bool CheckDisplayNameExists(ApplicationConfigItem item)
        {
            foreach (var findItem in this.SubItems)            
            {
                if (string.Compare(findItem.DisplayName, item.DisplayName) == 0)
                {
                    if (item != findItem)
                    {
                        return true;
                    }
                } 
            }            
            return false;
        }

        /// <summary>
        /// Pre-order: each child's name comes before the names inside it, and empty or null names
        /// are included as they are.
        /// </summary>
        internal IEnumerable<string> GetExistingNames()
        {
            foreach (var item in this.SubItems)
            {
                yield return item.Name;
                var itemGroup = item as ApplicationConfigParameterGroup;
                if (itemGroup != null)
                {
                    foreach (var inner in itemGroup.GetExistingNames())
                    {
                        yield return inner;
                    }
                }
            }
        }

        /// <summary>
        /// Applies to all descendants but not to this group's own IsEditable.
        /// </summary>
        internal void SetGroupIsEditable(bool isEditable)
        {
            foreach (var item in this.SubItems)
            {
                item.IsEditable = isEditable;
                var subgroup = item as ApplicationConfigParameterGroup;
                if (subgroup != null)
                {
                    subgroup.SetGroupIsEditable(isEditable);
                }
            }
        }       
    }
}
