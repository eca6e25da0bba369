using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MelnoTec.Common;

/// <summary>
/// The shell's icons of file types, by extension, in one size, as WPF images; each extension is asked once.
/// </summary>
internal sealed class SystemIconWrapper
{
    private const uint FileAttributeNormal = 0x80;
    private const uint ShgfiIcon = 0x100;
    private const uint ShgfiSysIconIndex = 0x4000;
    private const uint ShgfiUseFileAttributes = 0x10;
    private const int IldTransparent = 0x1;
    private static readonly Guid IidImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");

    private readonly IconSize m_size;
    private readonly Dictionary<string, ImageSource> m_icons = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

    public SystemIconWrapper(IconSize size = IconSize.Small)
    {
        m_size = size;
    }

    /// <summary>
    /// Icon of a file without extension.
    /// </summary>
    public ImageSource DefaultIcon => getSystemIconForExtension(string.Empty);

    /// <summary>
    /// Icon of the file type with this extension (".pdf"); null where the shell gives none.
    /// </summary>
    public ImageSource getSystemIconForExtension(string extension)
    {
        extension = extension ?? string.Empty;
        lock (m_icons)
        {
            if (!m_icons.TryGetValue(extension, out ImageSource icon))
            {
                icon = LoadIcon("file" + extension);
                m_icons[extension] = icon;
            }
            return icon;
        }
    }

    /// <summary>
    /// The icon of this extension was asked before (so getSystemIconForExtension answers at once).
    /// </summary>
    public bool HasCachedSystemIconForExtension(string extension)
    {
        lock (m_icons)
        {
            return m_icons.ContainsKey(extension ?? string.Empty);
        }
    }

    private ImageSource LoadIcon(string fileName)
    {
        IntPtr hIcon = IntPtr.Zero;
        try
        {
            var info = new NativeMethods.ShFileInfo();
            uint infoSize = (uint)Marshal.SizeOf(info);
            if (m_size == IconSize.XLarge)
            {
                // The extra large icons stand only in the system image list.
                IntPtr imageList = IntPtr.Zero;
                Guid iid = IidImageList;
                if (NativeMethods.SHGetFileInfo(fileName, FileAttributeNormal, ref info, infoSize, ShgfiSysIconIndex | ShgfiUseFileAttributes) != 0
                    && NativeMethods.SHGetImageList((int)m_size, ref iid, ref imageList) == 0)
                {
                    hIcon = NativeMethods.ImageList_GetIcon(imageList, info.IconIndex, IldTransparent);
                }
            }
            else if (NativeMethods.SHGetFileInfo(fileName, FileAttributeNormal, ref info, infoSize, ShgfiIcon | ShgfiUseFileAttributes | (uint)m_size) != 0)
            {
                hIcon = info.IconHandle;
            }

            if (hIcon == IntPtr.Zero)
            {
                return null;
            }
            BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            image.Freeze();
            return image;
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            return null;
        }
        finally
        {
            if (hIcon != IntPtr.Zero)
            {
                NativeMethods.DestroyIcon(hIcon);
            }
        }
    }
}
