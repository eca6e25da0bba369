/*
 * Combines two configurations, a main layer and a sub layer, into one IConfig in which the main
 * layer wins. Reads try main first and fall back to sub. Writes go only to main. GetSection wraps
 * the two layers' sections in a new MergedConfig, so nested sections keep the same precedence.
 * Default settings are split so that each default reaches the layer that will be read for that
 * name. List settings come from a single layer unless the main section sets a combineValueList
 * attribute, in which case both layers are concatenated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.Common
{
    public class MergedConfig : IConfig, IConfigComments
    {
        IConfig m_subConfig;
        IConfig m_mainConfig;
        /// <summary>
        /// Every member uses both layers without a null check, so both arguments must be non-null.
        /// </summary>
        public MergedConfig(IConfig mainConf, IConfig subConf)
        {
            m_mainConfig = mainConf;
            m_subConfig = subConf;
        }

        public IConfig SubConfig { get { return m_subConfig; } }
        public IConfig MainConfig { get { return m_mainConfig; } }
        /// <summary>
        /// A default goes to main when main already has the name or sub lacks it, and it goes to
        /// sub only when sub has it. For a name found only in sub, only sub gets the default; found
        /// in both, both get it; found in neither, only main gets it.
        /// </summary>
        public void SetDefaultSettings(IEnumerable<ConfigDefaultSetting> defSettings)
        {
            m_mainConfig.SetDefaultSettings(defSettings.Where(x => m_mainConfig.HasSetting(x.Name) || !m_subConfig.HasSetting(x.Name)));
            m_subConfig.SetDefaultSettings(defSettings.Where(x => m_subConfig.HasSetting(x.Name)));
        }

        public bool HasSetting(string name)
        {
            return m_mainConfig.HasSetting(name) || m_subConfig.HasSetting(name);
        }

        public bool HasSection(string name)
        {
            return m_mainConfig.HasSection(name) || m_subConfig.HasSection(name);
        }

        /// <summary>
        /// When main lacks the name, sub's answer is returned as is, even if sub lacks it too.
        /// </summary>
        public string GetStringSetting(string name)
        {
            if (m_mainConfig.HasSetting(name))
                return m_mainConfig.GetStringSetting(name);

            return m_subConfig.GetStringSetting(name);
        }

        /// <summary>
        /// The fallback value def is handed to whichever layer is read, so an absent setting yields
        /// def from sub.
        /// </summary>
        public int GetIntSetting(string name, int def)
        {
            if (m_mainConfig.HasSetting(name))
                return m_mainConfig.GetIntSetting(name, def);

            return m_subConfig.GetIntSetting(name, def);
        }

        /// <summary>
        /// Saving only to main means main now has the name, so later reads shadow any sub value.
        /// </summary>
        public void SaveStringSetting(string name, string value)
        {
            m_mainConfig.SaveStringSetting(name, value);
        }

        public void SaveIntSetting(string name, int value)
        {
            m_mainConfig.SaveIntSetting(name, value);
        }

        /// <summary>
        /// The layer is chosen by whether main has the section, not the setting. Sub is consulted
        /// only when main lacks the section entirely.
        /// </summary>
        public IConfig[] GetListSetting(string section, string name)
        {
            if (m_mainConfig.HasSection(section))
            {
                var conf = m_mainConfig.GetSection(section) as IConfigAttributes;
                if (conf != null)
                {
                    // The combine flag is honoured only if the main section exposes attributes and
                    // its combineValueList value converts to true. In every other case main's list
                    // is returned on its own.
                    if (conf.GetAttributes()?.ContainsKey("combineValueList") == true && UtilityFunctions.ToBool(conf.GetAttributes()["combineValueList"]))
                    {
                        //Combine settings
                        return GetMergedListSetting(section, name);
                    }
                }
                return m_mainConfig.GetListSetting(section, name);
            }

            return m_subConfig.GetListSetting(section, name);
        }

        /// <summary>
        /// Always concatenates both layers, main first, regardless of the combine attribute. As in
        /// GetListSetting, a null list from either layer counts as empty.
        /// </summary>
        public IConfig[] GetMergedListSetting(string section, string name)
        {
            var l = new List<IConfig>();
            l.AddRange(m_mainConfig.GetListSetting(section, name) ?? Array.Empty<IConfig>());
            l.AddRange(m_subConfig.GetListSetting(section, name) ?? Array.Empty<IConfig>());
            return l.ToArray();
        }

        /// <summary>
        /// Both layers are updated, main first.
        /// </summary>
        public void PerformConfigUpdate()
        {
            m_mainConfig.PerformConfigUpdate();
            m_subConfig.PerformConfigUpdate();
        }

        public IConfig GetSection(string group)
        {
            // Wrapping the two sub-sections recursively keeps main-over-sub precedence at every
            // nesting depth.
            return new MergedConfig(m_mainConfig.GetSection(group), m_subConfig.GetSection(group));
        }
        public bool HasSectionComment(string name)
        {
            // A layer that does not implement IConfigComments is treated as having no comments.
            return (m_subConfig is IConfigComments && ((IConfigComments)m_subConfig).HasSectionComment(name)) || (m_mainConfig is IConfigComments && ((IConfigComments)m_mainConfig).HasSectionComment(name));
        }

        public bool HasSettingComment(string name)
        {
            return (m_subConfig is IConfigComments && ((IConfigComments)m_subConfig).HasSettingComment(name)) || (m_mainConfig is IConfigComments && ((IConfigComments)m_mainConfig).HasSettingComment(name));
        }

        public string GetSectionComment(string name)
        {
            // Main's comment is preferred. Null is returned when neither layer has one.
            if ((m_mainConfig is IConfigComments && ((IConfigComments)m_mainConfig).HasSectionComment(name)))
                return ((IConfigComments)m_mainConfig).GetSectionComment(name);

            if ((m_subConfig is IConfigComments && ((IConfigComments)m_subConfig).HasSectionComment(name)))
                return ((IConfigComments)m_subConfig).GetSectionComment(name);

            return null;
        }

        public string GetSettingComment(string name)
        {
            // As for section comments: main first, then sub, otherwise null.
            if ((m_mainConfig is IConfigComments && ((IConfigComments)m_mainConfig).HasSettingComment(name)))
                return ((IConfigComments)m_mainConfig).GetSettingComment(name);

            if ((m_subConfig is IConfigComments && ((IConfigComments)m_subConfig).HasSettingComment(name)))
                return ((IConfigComments)m_subConfig).GetSettingComment(name);

            return null;
        }
    }
}
