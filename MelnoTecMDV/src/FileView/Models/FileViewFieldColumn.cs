/*
 * Column view models for a DevExpress grid that lists files and versions. The base class holds
 * layout and sort state, and every property raises change notifications through ViewModelBase. The
 * field column binds to one metadata field. Update reads the field's type and, for selection and
 * boolean fields, parses the field's XML config to choose icon or text display and to build a
 * value-to-image map. GetValue reads the item's raw string for the field and converts it according
 * to the lowered type. GetImageName looks up the display value in the map that Update built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Data;
using DevExpress.Xpf.Grid;

namespace TorroNix.FileView.Models
{
  public abstract class FileViewColumnBase : DevExpress.Mvvm.ViewModelBase
  {
    /// <summary>
    /// New columns start 80 wide with a minimum of 50, visible, with SortOrder None and SortIndex
    /// -1.
    /// </summary>
    public FileViewColumnBase (string id)
    {
      Id        = id;
      Width     = 80;
      MinWidth  = 50;
      Visible   = true;
      SortOrder = MelnoTec.DMS.ColumnSortOrder.None;
      SortIndex = -1;
    }

    /// <summary>
    /// InternalSortOrder is assigned after SortOrder because the SortOrder setter overwrites
    /// InternalSortOrder when its value changes. Assigning it last keeps the source's
    /// InternalSortOrder even when it differs from the source's SortOrder.
    /// </summary>
    public FileViewColumnBase (FileViewColumnBase src)
    {
      Id              = src.Id;
      Index           = src.Index;
      Width           = src.Width;
      MinWidth        = src.MinWidth;
      Visible         = src.Visible;
      SortOrder       = src.SortOrder;
      SortIndex       = src.SortIndex;
      InternalSortOrder = src.InternalSortOrder;
    }

    #region Properties

    public string Id { get; }

    /// <summary>
    /// Values are stored by ViewModelBase under the calling property's name, so each setter raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public bool Visible
    {
      get { return GetValue<bool> (); }
      set { SetValue (value); }
    }

    public int Width
    {
      get { return GetValue<int> (); }
      set { SetValue (value); }
    }

    public int MinWidth
    {
      get { return GetValue<int>(); }
      set { SetValue(value); }
    }

    public int Index
    {
      get { return GetValue<int> (); }
      set { SetValue (value); }
    }

    public MelnoTec.DMS.ColumnSortOrder InternalSortOrder
    {
      get { return GetValue<MelnoTec.DMS.ColumnSortOrder>(); }
      set { SetValue(value); }
    }

    public MelnoTec.DMS.ColumnSortOrder SortOrder
    {
      get { return GetValue<MelnoTec.DMS.ColumnSortOrder>(); }
      // SetValue returns true only on a real change, so InternalSortOrder follows SortOrder only
      // then. InternalSortOrder can also be set on its own and pushed back later through
      // SyncSortInfo.
      set { if( SetValue (value)) InternalSortOrder = value; }
    }

    public int SortIndex
    {
      get { return GetValue<int>(); }
      set { SetValue (value);  }
    }

    /// <summary>
    /// Copies InternalSortOrder into SortOrder. If the two differ, the setter raises a notification
    /// and writes the same value back into InternalSortOrder.
    /// </summary>
    public void SyncSortInfo ()
    {
      SortOrder = InternalSortOrder;
    }
    #endregion

    #region Internal Properties

    internal abstract FileViewComparer.SortBy? SortBy                 { get; }
    internal abstract MetaField         SortMetaField          { get; }
    #endregion
  }

  public abstract class FileViewCustomColumn : FileViewColumnBase
  {
    public FileViewCustomColumn (string id) : base (id)
    {
      
    }
    /// <summary>
    /// Returns the cell value that this column shows for one grid item.
    /// </summary>
    internal abstract object GetValue (BaseItem item);
    
  }

  public class FileViewFieldColumn : FileViewCustomColumn
  {
    /// <summary>
    /// Maps field values to image names. It stays null when the field has no image config or
    /// parsing fails, and every Update call rebuilds it.
    /// </summary>
    private Dictionary<string, string> m_imageMap;

    /// <summary>
    /// The width and visibility set here override the base defaults. Update then fills in the
    /// header, type and display flags, and each of its branches overwrites FilterPopupMode.
    /// </summary>
    public FileViewFieldColumn (MelnoTec.DMS.Connection.Types.MetaField field) : base (field.Id)
    {
      Width            = 100;
      Visible          = false;
      FilterPopupMode  = FilterPopupMode.Default;
      Update (field);
    }

    public MelnoTec.DMS.Connection.Types.MetaField Field
    {
      get { return GetValue<MelnoTec.DMS.Connection.Types.MetaField>(); }
      set { SetValue (value); }
    }

    public string FieldType
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    public void Update (MetaField field)
    {
      // Display flags and the image map are reset before branching, so applying a field of a
      // different type does not keep icons or images from the previous one.
      Field            = field;
      Header           = field.Name;
      ShowText         = true;
      ShowIcon         = false;
      m_imageMap       = null;
      // The lowered type is used for the branch choice below and by GetValue.
      FieldType        = field.Type.ToLowerInvariant();

      // Comparisons use the lowered type, so "Date" and "DATE" both take this branch.
      if (FieldType == "date")
      {
        DataType         = UnboundColumnType.DateTime;
        FilterPopupMode = FilterPopupMode.Excel;
      }
      else if (FieldType == "image")
      {
        DataType         = UnboundColumnType.DateTime;
        FilterPopupMode = FilterPopupMode.Excel;
      }
      else if (FieldType == "selection")
      {
        DataType        = UnboundColumnType.String;
        FilterPopupMode = FilterPopupMode.Default;
       
        // Any failure is swallowed, whether a null Config makes StringReader throw or the XML does
        // not match. The column then stays text-only with no image map.
        try
        {
          var xmlSerizalizer = new XmlSerializer(typeof(FieldManagement.Models.SelectionConfiguration));
          using (var reader = new StringReader (field.Config))
          {
            var config = (TorroNix.FieldManagement.Models.SelectionConfiguration) xmlSerizalizer.Deserialize(reader);
            if (config != null)
            {
              // ImageOnly hides the text, ImageAndText keeps the text set earlier, and any other
              // mode stays text-only.
              if (config.DisplayMode == TorroNix.FieldManagement.Models.DisplayMode.ImageOnly)
              {
                ShowIcon = true;
                ShowText = false;
              }
              else if (config.DisplayMode == TorroNix.FieldManagement.Models.DisplayMode.ImageAndText)
              {
                ShowIcon = true;
              }

              if (config.Images != null)
              {
                m_imageMap = new Dictionary<string, string>();
                // Values and images are paired by index, and the first occurrence of a repeated
                // value wins. For example, Values {A,B,A,C} with Images {a,b,x} gives A→a and B→b;
                // C gets no entry because no image exists at index 3.
                for (int i = 0; i < config.Values.Length; i++)
                {
                  if (m_imageMap.ContainsKey(config.Values[i]) == false && (config.Images.Length > i))
                  {
                    m_imageMap.Add(config.Values[i], config.Images[i]);
                  }
                }
              }
            }
          }
        }
        catch { }       
      }
      else if (FieldType == "boolean")
      {
        DataType        = UnboundColumnType.String;
        FilterPopupMode = FilterPopupMode.Default;
        // Boolean columns always show only an icon; their config is read solely to build the image
        // map.
        ShowText        = false;
        ShowIcon        = true;

        try
        {
          var xmlSerizalizer = new XmlSerializer(typeof(FieldManagement.Models.SelectionConfiguration));
          using (var reader = new StringReader(field.Config))
          {
            var config = (TorroNix.FieldManagement.Models.SelectionConfiguration)xmlSerizalizer.Deserialize(reader);
            if (config != null && config.Images != null)
            {
              m_imageMap = new Dictionary<string, string>();
              for (int i = 0; i < config.Values.Length; i++)
              {
                if (m_imageMap.ContainsKey(config.Values[i]) == false && (config.Images.Length > i))
                {
                  m_imageMap.Add(config.Values[i], config.Images[i]);
                }
              }
            }
          }
        }
        catch { }
      }
      else
      {
        // Every other type is shown as plain text with the default filter popup.
        DataType        = UnboundColumnType.String;
        FilterPopupMode = FilterPopupMode.Default;
      }
    }

    public string Header
    {
      get { return GetValue<string>(); }
      set { SetValue (value); }
    }

    public UnboundColumnType DataType
    {
      get { return GetValue<UnboundColumnType>(); }
      set { SetValue(value); }
    }

    public FilterPopupMode FilterPopupMode
    {
      get { return GetValue<FilterPopupMode>(); }
      set { SetValue(value); }
    }

    public bool ShowText
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }

    public bool ShowIcon
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }
    
    #region Custom Column

    internal override object GetValue (BaseItem item)
    {
      object value = null;
      TorroNix.SystemItems.FileItem file = FileLinkItem.AsFileItem(item);

      if (file != null)
      {
        // When file info is not loaded yet, an update is requested and this call returns null.
        if (file.HasInfo == false)
        {
          file.UpdateInfo (true);
          return value;
        }

        var strValue = file.GetFieldValue (Id);
        if (FieldType == "date")
        {
          DateTime dateValue;
          // The parse is exact and culture-invariant, with a two-digit day and month and a
          // four-digit year. Any other form, or a missing value, leaves the result null instead of
          // the raw string.
          if (DateTime.TryParseExact(strValue, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
          {
            value = dateValue;
          }
        }
        else if (FieldType == "image")
        {
          DateTime dateValue;
          if (DateTime.TryParseExact(strValue, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
          {
            value = dateValue;
          }
        }
        else
        {
          value = strValue;
        }
      }

      // This branch runs after the file branch and replaces its result whenever the item is a
      // readable VersionItem.
      var verItem = item as VersionItem;
      if( verItem != null && verItem.CanReadInfo)
      {
        // The result is null when DataInfo, FieldData or a matching entry is missing. The first
        // entry whose FieldId equals this column's Id is used.
        string strValue = verItem.DataInfo?.FieldData?.FirstOrDefault (fd => fd.FieldId == Id)?.Data;
        if (FieldType == "date")
        {
          DateTime dateValue;
          if (DateTime.TryParseExact(strValue, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
          {
            value = dateValue;
          }
        }
        else if (FieldType == "image")
        {
          DateTime dateValue;
          if (DateTime.TryParseExact(strValue, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
          {
            value = dateValue;
          }
        }
        else
        {
          value = strValue;
        }
      }
      return value;
    }
    
    public string GetImageName (object value)
    {
      // Non-string values, such as the DateTime from a date column, and a null map both give null.
      // The lookup uses the dictionary's default case-sensitive string comparison.
      var strValue = value as string;
      if( strValue != null)
      {
        if (m_imageMap?.ContainsKey(strValue) == true)
        {
          return m_imageMap[strValue];
        }
      }

      return null;
    }

    #endregion
    
    #region Internal Properties

    /// <summary>
    /// Field columns sort by field data, and the comparer receives this column's MetaField.
    /// </summary>
    internal override FileViewComparer.SortBy? SortBy => FileViewComparer.SortBy.Field;
    internal override MetaField SortMetaField => Field;
    #endregion
  }
}
