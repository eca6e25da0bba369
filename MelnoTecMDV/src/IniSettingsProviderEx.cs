/*
 * Builds the path of the settings ini file. The folder is per-user roaming, per-user local or
 * machine-wide application data, with company and application name subfolders that are created if
 * missing. A user ini name from Helper replaces the fixed file name, taken as a full path when
 * rooted, unless the root path is requested.
 */
using System;
using System.IO;
using System.Data.Common;
using MelnoTec;
using MelnoTec.Common;

namespace TorroNix
{
	internal class IniSettingsProviderEx : IniSettingsProvider
	{
		public IniSettingsProviderEx()
		{
		}

		/// <summary>
		/// Maps the base's (user, roaming) order onto the overload's (roaming, rootPath, user).
		/// Passing rootPath false lets Helper.UserIniName apply.
		/// </summary>
		public override string GetSettingsPath(bool user, bool roaming) => GetSettingsPath(roaming, false, user);

		/// <summary>
		/// With rootPath the folder's own MelveVo.ini, also when the user's ini is another file
		/// (Helper.UserIniName): settings kept once for all of them.
		/// </summary>
		public string GetSettingsPath(bool loadFromRoaming, bool rootPath, bool user = true)
		{
			bool roaming = loadFromRoaming;
			string path = string.Empty;

			if (user)
			{
				if (roaming)
					path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				else
					path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			}
			else
			{
				path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}

			path += Path.DirectorySeparatorChar + UtilityFunctions.ApplicationCompany;
			path += Path.DirectorySeparatorChar + ApplicationName;
			try
			{
				// If the folder can't be created, the error is ignored and the path is still
				// returned.
				Directory.CreateDirectory(path);
			}
			catch (System.Exception) { }

			if (!rootPath && !string.IsNullOrWhiteSpace(Helper.UserIniName))
			{
				if (Path.IsPathRooted(Helper.UserIniName))
					path = Helper.UserIniName;
				else
					path = UtilityFunctions.PathFileCombine(path, Helper.UserIniName);
			}
			else
				path += Path.DirectorySeparatorChar + "MelveVo.ini";

			return path;
		}
	}
}
