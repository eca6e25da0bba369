/*
 * WPF one-way converter that turns a credential type value into the pack URI of an icon in this
 * assembly's resources. It accepts three separate enum types. Each maps its Unknown,
 * UsernamePasswordCredentials, Custom and Certificate members to the same four icons. Values
 * outside those members, and inputs of any other type, yield null, so the bound image shows
 * nothing. ConvertBack is not supported in practice and returns null.
 */
using System;
using System.Globalization;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API.Credentials;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class CredObjectTypeIconConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The pattern matches are tried in order, and each enum type is a distinct CLR type. A
            // boxed value therefore matches exactly one branch.
            if (value is CredObjectType objectType)
            {
                switch(objectType)
                {
                    case CredObjectType.Unknown:
                        // The "/Assembly;component/path" form is a WPF pack URI that resolves to a
                        // resource compiled into the named assembly.
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/1C1BHXxG90aCkBruteceqw.ico";
                    case CredObjectType.UsernamePasswordCredentials:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/NUIAndHaDk-nVAEBgvXIEA.ico";
                    case CredObjectType.Custom:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/BnFk8X3uWUav4KZphejXQQ.ico";
                    case CredObjectType.Certificate:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/bdaMNWXgRkyUPt4TevMIew.ico";
                    default:
                        // An integer cast to this enum that isn't one of the four named members
                        // lands here and gets no icon.
                        return null;
                }
            }
            // This type is written out in full so it isn't confused with the CredObjectType from
            // the imported namespaces. It still maps to the same four icons.
            if (value is MelnoTec.BAF.Connection.CredObjectType credType)
            {
                switch(credType)
                {
                    case MelnoTec.BAF.Connection.CredObjectType.Unknown:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/1C1BHXxG90aCkBruteceqw.ico";
                    case MelnoTec.BAF.Connection.CredObjectType.UsernamePasswordCredentials:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/NUIAndHaDk-nVAEBgvXIEA.ico";
                    case MelnoTec.BAF.Connection.CredObjectType.Custom:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/BnFk8X3uWUav4KZphejXQQ.ico";
                    case MelnoTec.BAF.Connection.CredObjectType.Certificate:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/bdaMNWXgRkyUPt4TevMIew.ico";
                    default:
                        return null;
                }
            }
            // This is the third enum accepted. Its member names mirror the other two and use the
            // same icon files.
            if (value is CredentialObjectType bafCredType)
            {
                switch (bafCredType)
                {
                    case CredentialObjectType.Unknown:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/1C1BHXxG90aCkBruteceqw.ico";
                    case CredentialObjectType.UsernamePasswordCredentials:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/NUIAndHaDk-nVAEBgvXIEA.ico";
                    case CredentialObjectType.Custom:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/BnFk8X3uWUav4KZphejXQQ.ico";
                    case CredentialObjectType.Certificate:
                        return "/MelnoTec.DMS.ClientPlugin.BAF;component/Assets/Images/bdaMNWXgRkyUPt4TevMIew.ico";
                    default:
                        return null;
                }
            }
            // Neither a null value nor a non-enum value gets an icon.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null means a two-way binding writes null back to the source.
            return null;
        }
    }
}
