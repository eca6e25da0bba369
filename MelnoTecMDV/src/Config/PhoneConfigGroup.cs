/*
 * Exposes the phone settings of the INI section PhoneConfiguration as config values that can fall
 * back to an application-wide file. The constructor first reads that global file into private
 * fields; the file sits in the executable's directory and carries the executable's name with a
 * .config extension. It then creates one IniConfigValue per key and attaches delegates that report
 * whether the global section exists and return the matching field. The delegates read the fields
 * when called, so they return whatever _ExistsGlobalConfig loaded.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Config
{
    internal class PhoneConfigGroup : ConfigGroup
    {
	  /// <summary>
	  /// True when the global file has a PhoneConfiguration section; every HasGlobalValue delegate
	  /// returns it.
	  /// </summary>
	  bool m_gConfigExists;
	  bool m_gEnabled;
	  string? m_gLine;
	  string? m_gExtPrefix;
	  string? m_gCountryCode;
	  string? m_gAreaCode;
	  string? m_gIntPhonePrefix;
	  bool m_gShowNotifications;

	  public PhoneConfigGroup(IGroupParent? parent, string name, IniConfig config) : base(parent, name)
	  {
	      // Must run before the delegates below are used, since they read the fields this call
	      // fills.
	      m_gConfigExists = _ExistsGlobalConfig();

	      // Local defaults are: enabled true, country code "-", international prefix "00" and
	      // notifications off; the other values get no default here.
	      Enabled = new IniConfigValue<bool>(this, "IsEnabled", config, "PhoneConfiguration", "isEnabled", defaultValue: true);
	      this.Line = new IniConfigValue<string>(this, "Line", config, "PhoneConfiguration", "line");
	      ExtPrefix = new IniConfigValue<string>(this, "ExtPrefix", config, "PhoneConfiguration", "ext_prefix");
	      CountryCode = new IniConfigValue<string>(this, "CountryCode", config, "PhoneConfiguration", "country_code", "-");
	      AreaCode = new IniConfigValue<string>(this, "AreaCode", config, "PhoneConfiguration", "area_code");
	      IntPhonePrefix = new IniConfigValue<string>(this, "IntPhonePrefix", config, "PhoneConfiguration", "int_phone_prefix", "00");
	      ShowNotifications = new IniConfigValue<bool>(this, "ShowNotifications", config, "PhoneConfiguration", "ShowNotifications", false);

	      // Once the global section exists, every value reports a global value, even for keys
	      // missing from that section; those return null or false.
	      Enabled.HasGlobalValue = () => m_gConfigExists;
	      Enabled.GetGlobalValue = () => m_gEnabled;

	      this.Line.HasGlobalValue = () => m_gConfigExists;
	      this.Line.GetGlobalValue = () => m_gLine;

	      ExtPrefix.HasGlobalValue = () => m_gConfigExists;
	      ExtPrefix.GetGlobalValue = () => m_gExtPrefix;

	      CountryCode.HasGlobalValue = () => m_gConfigExists;
	      CountryCode.GetGlobalValue = () => m_gCountryCode;

	      AreaCode.HasGlobalValue = () => m_gConfigExists;
	      AreaCode.GetGlobalValue = () => m_gAreaCode;

	      IntPhonePrefix.HasGlobalValue = () => m_gConfigExists;
	      IntPhonePrefix.GetGlobalValue = () => m_gIntPhonePrefix;

	      ShowNotifications.HasGlobalValue = () => m_gConfigExists;
	      ShowNotifications.GetGlobalValue = () => m_gShowNotifications;
	  }

	  public IniConfigValue<bool> Enabled { get; }

	  public IniConfigValue<string> Line { get; }

	  public IniConfigValue<string> ExtPrefix { get; }

	  public IniConfigValue<string> CountryCode { get; }

	  public IniConfigValue<string> AreaCode { get; }

	  public IniConfigValue<string> IntPhonePrefix { get; }

	  public IniConfigValue<bool> ShowNotifications { get; }

	  bool _ExistsGlobalConfig()
	  {
	      bool   exists = false;
	      // For an executable Foo.exe this opens Foo.config in the same directory.
	      var	config = new IniConfig(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) +
	          System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) +
              ".config");
	      if (config.Sections.HasSection("PhoneConfiguration"))
	      {
	          exists = true;
	          var	section = config.Sections["PhoneConfiguration"];
	          if (section.HasValue("isEnabled"))
	              m_gEnabled = section["isEnabled"].Value.ToBool();
	          if (section.HasValue("line"))
	              m_gLine = section["line"].Value;
	          if (section.HasValue("ext_prefix"))
	              m_gExtPrefix = section["ext_prefix"].Value;
	          if (section.HasValue("int_phone_prefix"))
	              m_gIntPhonePrefix = section["int_phone_prefix"].Value;
	          if (section.HasValue("area_code"))
	              m_gAreaCode = section["area_code"].Value;
	          if (section.HasValue("country_code"))
	              m_gCountryCode = section["country_code"].Value;
	          if (section.HasValue("ShowNotifications"))
	              m_gShowNotifications = section["ShowNotifications"].Value.ToBool();
	      }
	      return exists;
	  }
    }
}
