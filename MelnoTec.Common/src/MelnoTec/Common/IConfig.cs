/*
 * Declares the settings contract and its optional extensions for comments, enumeration and root
 * attributes, plus the default-setting record and value flags that XmlSection implements and
 * reads. Defaults passed to SetDefaultSettings also register per-name flags that later saves use
 * to decide whether to encrypt.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.Common
{
    /// <summary>
    /// Each alias shares its target's value, so Md5 and MD5 compare equal and ToString may return
    /// either name.
    /// </summary>
    public enum HashType { CRC32, MD5, SHA1, SHA256, SHA384, SHA512, Md5 = MD5, Sha256 = SHA256, SHA2_256 = SHA256 }
    public enum FrameworkVersion { Net20, Net30, Net35, Net35Sp1, Net40, Net45, Net451, Net452, Net46, Net461, Net462, Net47, Net471, Net472, Net48, Net481 }
    public interface IConfig
    {
        // extended settings for default
        void SetDefaultSettings(IEnumerable<ConfigDefaultSetting> defSettings);
        bool HasSetting(string name);
        bool HasSection(string name);
        string GetStringSetting(string name);
        int GetIntSetting(string name, int def);
        void SaveStringSetting(string name, string value);
        void SaveIntSetting(string name, int value);
        IConfig[] GetListSetting(string section, string name);
        void PerformConfigUpdate();
        IConfig GetSection(string group);
    }

    /// <summary>
    /// One entry for SetDefaultSettings: Value is written only when the setting is absent or
    /// RemoveExisting is set, and a non-empty Comment is written as an XML comment before the
    /// setting.
    /// </summary>
    public struct ConfigDefaultSetting
    {
        public string Name;
        public string Value;
        public ConfigValueFlag Flags;
        public string Comment;
    }

    /// <summary>
    /// Bits combine with OR, and Secret is the same bit as Encrypted, so testing either one tests
    /// both.
    /// </summary>
    [Flags]
    public enum ConfigValueFlag
    {
        None = 0,
        Encrypted = 1,
        Secret = Encrypted,
        RemoveExisting = 2 // a stored value of the setting gives way to the default
    }

    public interface IConfigComments
    {
        // Comment Extensions
        bool HasSectionComment(string name);
        bool HasSettingComment(string name);
        string GetSectionComment(string name);
        string GetSettingComment(string name);
    }

    public interface IConfigEnumerate : IConfig
    {
        string[] EnumerateAllSettings();
        string[] EnumerateAllSections();
    }

    public interface IConfigAttributes : IConfig
    {
        IDictionary<string, string> GetAttributes();
    }
}
