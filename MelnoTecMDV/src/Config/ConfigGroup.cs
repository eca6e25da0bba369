/*
 * Base class for a named node in a configuration hierarchy that loads itself from a JSON token.
 * Each group registers itself with its parent when constructed. LoadConfig first reads an optional
 * override of the global configuration type, then hands each child group and value the sub-token
 * stored under that child's Name. A group without a valid override takes its type from its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorroNix.Config
{
    abstract class ConfigGroup
    {
        List<ConfigGroup> m_Groups = new List<ConfigGroup>();
        List<ConfigValueBase> m_Values = new List<ConfigValueBase>();
        GlobalConfigType? m_GlobalConfigType;
        string m_Name;
        IGroupParent m_Parent;

        /// <summary>
        /// The group adds itself to parent.Groups here, so sibling groups load in the order they
        /// were constructed; a null parent makes this line throw.
        /// </summary>
        public ConfigGroup(IGroupParent parent, string name)
        {
            Name = name;
            Parent = parent;
            parent.Groups.Add(this);
        }

        public List<ConfigGroup> Groups
        {
            get
            {
                return m_Groups;
            }
        }

        public List<ConfigValueBase> Values
        {
            get
            {
                return m_Values;
            }
        }

        public GlobalConfigType GlobalConfigType
        {
            get
            {
                return m_GlobalConfigType ?? Parent.GlobalConfigType;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            private set
            {
                m_Name = value;
            }
        }

        public IGroupParent Parent
        {
            get
            {
                return m_Parent;
            }
            private set
            {
                m_Parent = value;
            }

        }

        public virtual void LoadConfig(JToken token)
        {
            // The override is cleared first, so a reload without a valid type falls back to the
            // parent's type.
            m_GlobalConfigType = null;
            try
            {
                int? typeInteger = token?.Value<int?>("General.Type");
                // Only integers defined in GlobalConfigType are accepted. An undefined number, a
                // missing key or a null token leaves the override null.
                if (typeInteger != null && Enum.GetValues(typeof(GlobalConfigType)).Cast<int>().Any(p => p == typeInteger.Value))
                {
                    m_GlobalConfigType = (GlobalConfigType)typeInteger.Value;
                }
            }
            catch (Exception ex)
            {
                // An error while reading the type is logged, and loading still continues with the
                // children.
                Logging.WriteException(ex);
            }

            foreach (var group in Groups)
            {
                // When token is null, every child group and value is also given null.
                group.LoadConfig(token?[group.Name]);
            }
            foreach (var value in Values)
            {
                value.LoadConfig(token?[value.Name]);
            }
        }
    }
}
