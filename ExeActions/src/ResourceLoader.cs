/*
 * Loads a file from the ExeActions assembly's Toolbar resource folder as a byte array, using a WPF
 * pack URI.
 */
using System.IO;
using System;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

internal static class ResourceLoader
{
	public static IMelveVo DmsApi;

	public static byte[] ReadResourceBytes(string pImgName)
	{
		try
		{
			using (BinaryReader binaryReader = new BinaryReader(Application.GetResourceStream(new Uri("pack://application:,,,/ExeActions;component/Toolbar/" + pImgName, UriKind.RelativeOrAbsolute)).Stream))
			{
				// A missing resource or any read error is logged and yields null.
				return binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
			}
		}
		catch (Exception ex)
		{
			Logging.WriteException(ex);
			return null;
		}
	}
}
