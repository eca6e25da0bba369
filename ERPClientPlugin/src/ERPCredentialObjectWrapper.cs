/*
 * Supplies the credential screens with display helpers: CredHelper holds the ordered folder and
 * file right lists with translated labels and a GetName extension, three WPF value converters turn
 * credential objects or their type enums into a description, a display name and an icon key, and
 * CredentialObjectWrapperBase is the abstract base that presents an ERPCredObject as the plugin's
 * CredentialObject. The built-in ROOT user gets the same special case in GetName and in both text
 * converters, so its name and description always match. Every converter here is one-way:
 * ConvertBack returns null.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.Base.Credentials;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The right arrays are static fields, so they are built once, when the class is first used,
    /// and tr._ translates each label at that moment.
    /// </summary>
    static class CredHelper
    {
        /// <summary>
        /// Shown as the list of folder rights, in this order; the file rights below are a subset of
        /// these.
        /// </summary>
        public static KeyValuePair<DMSCredential, string>[] FolderCredentials = new[]
        {
            new KeyValuePair<DMSCredential, string>(DMSCredential.CreateFolder, tr._("Ordner anlegen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.UploadFile, tr._("Datei hochladen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.DeleteFolder, tr._("Ordner löschen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.MoveFolder, tr._("Ordner verschieben")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.DeleteFile, tr._("Datei löschen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.UpdateFile, tr._("Beschreibung, Status und sonstige Eigenschaften der Datei ändern")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.UploadNewVersion, tr._("Neue Version hochladen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.AddReference, tr._("Referenz hinzufügen")),
            new KeyValuePair<DMSCredential, string>(DMSCredential.BindFile, tr._("Datei verknüpfen")),
            new KeyValuePair<DMSCredential, string>(DMSCredential.UnbindFile, tr._("Datei lösen")),
		};
		/// <summary>
		/// These labels repeat the matching entries of FolderCredentials word for word, so a label
		/// change has to be made in both lists to keep them matched.
		/// </summary>
		public static KeyValuePair<DMSCredential, string>[] FileCredentials = new[]
		{
			new KeyValuePair<DMSCredential, string>(DMSCredential.DeleteFile, tr._("Datei löschen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.UpdateFile, tr._("Beschreibung, Status und sonstige Eigenschaften der Datei ändern")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.UploadNewVersion, tr._("Neue Version hochladen")),
			new KeyValuePair<DMSCredential, string>(DMSCredential.AddReference, tr._("Referenz hinzufügen")),
		};
		/// <summary>
		/// The built-in ROOT user, matched in any letter case, is shown under a translated
		/// administrator label instead of its stored name.
		/// </summary>
		public static string GetName(this ERPCredObject o)
		{
            // Only the User type is checked, so a group or role that happens to be named ROOT
            // keeps its stored name.
            if(o.Type == CredObjectType.User && String.Equals(o.Name, "ROOT", StringComparison.OrdinalIgnoreCase))
            {
                return tr._("Administrator");
            }
            return o.Name;
		}
	}

    /// <summary>
    /// ERPCredObject is tested before ICredentialObject, so an ERP object always takes the branch
    /// with the ROOT special case.
    /// </summary>
    public class CredObjectDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ERPCredObject o)
            {
                // Same ROOT check as in GetName, so the description stays consistent with the
                // display name.
                if(o.Type == CredObjectType.User && String.Equals(o.Name, "ROOT", StringComparison.OrdinalIgnoreCase))
                {
                    return tr._("Der Administrator verfügt über die Berechtigung alle Aktionen durchzuführen.");
                }
                return o.Description;
            }
            // Credential objects that are not ERP objects show their own Description, with no ROOT
            // handling.
            if (value is ICredentialObject c)
            {
                return c.Description;
            }
            // Any other value falls back to its string form, and null stays null.
            return value?.ToString();
        }
    
        /// <summary>
        /// One-way converter; writing back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// For an ERPCredObject this gives the same result as CredHelper.GetName, but it repeats the
    /// ROOT check inline rather than calling it, so the two must be changed together.
    /// </summary>
    public class CredObjectDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ERPCredObject o)
            {
                if (o.Type == CredObjectType.User && String.Equals(o.Name, "ROOT", StringComparison.OrdinalIgnoreCase))
                {
                    return tr._("Administrator");
                }
                return o.Name;
            }
            if (value is ICredentialObject c)
            {
                // Non-ERP credential objects show DisplayName rather than Name.
                return c.DisplayName;
            }
            return value?.ToString();
        }

        /// <summary>
        /// One-way, like the description converter; writing back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Yields an icon key string, not an image. For example, CredObjectType.UserGroup gives
    /// "credentialUserGroup16x16", and so does CredentialObjectType.UserGroup.
    /// </summary>
    public class CredObjectTypeIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Three unrelated enums describe the same kinds of holders, so each is mapped to the
            // same icon keys.
            if(value is App.Connect.CredObjectType v)
            {
                switch (v)
                {
                    case App.Connect.CredObjectType.User:
                        return "credentialUser16x16";
                    case App.Connect.CredObjectType.UserGroup:
                        return "credentialUserGroup16x16";
                    case App.Connect.CredObjectType.Definition:
                        return "mModuleList_16x16";
                    case App.Connect.CredObjectType.Authority:
                        return "credentialAuthority16x16";
                    default:
                        break;
                }
            }
            if (value is CredObjectType v2)
            {
                // LogonDefinition and OperatingRole have no case here, so they take the default
                // branch and end with a null icon.
                switch (v2)
                {
                    case CredObjectType.User:
                        return "credentialUser16x16";
                    case CredObjectType.UserGroup:
                        return "credentialUserGroup16x16";
                    case CredObjectType.Definition:
                        return "mModuleList_16x16";
                    case CredObjectType.Authority:
                        return "credentialAuthority16x16";
                    default:
                        break;
                }
            }
            if (value is CredentialObjectType v3)
            {
                switch (v3)
                {
                    case CredentialObjectType.User:
                        return "credentialUser16x16";
                    case CredentialObjectType.UserGroup:
                        return "credentialUserGroup16x16";
                    // This enum names the member ERPDefinition; ERPCredentialObjectWrapper.Type
                    // maps CredObjectType.Definition to it, so a wrapped definition and a raw one
                    // get the same module list icon.
                    case CredentialObjectType.ERPDefinition:
                        return "mModuleList_16x16";
                    case CredentialObjectType.Authority:
                        return "credentialAuthority16x16";
                    default:
                        break;
                }
            }
            // Unknown types and unlisted enum members get no icon.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Each subclass supplies GetObject and the read-side properties, such as Id, Type and Name,
    /// from the ERP object it wraps.
    /// </summary>
    abstract class CredentialObjectWrapperBase : CredentialObject
    {
        /// <summary>
        /// Subclasses decide which instance is handed out; ERPCredentialObjectWrapper returns the
        /// result of MapTo instead of its field.
        /// </summary>
        public abstract ERPCredObject GetObject();

        /// <summary>
        /// The wrapped objects are shown, not renamed: the wrappers give the name only.
        /// </summary>
        public override string Name { set => throw new NotSupportedException(); }

		/// <summary>
		/// Protected, so only subclasses can create it; it does no setup of its own.
		/// </summary>
		protected CredentialObjectWrapperBase()
		{
		}
	}
}
