/*
 * Pairs a column name with a field and a config string for binding. Setting a property raises no
 * change notification, so code that updates Field must call FieldChanged afterwards for bound
 * views to refresh.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Util;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Ribbon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Windows;
using Window = System.Windows.Window;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class ColumnWithMetaField : INotifyPropertyChanged
	{
		private string m_columnName;
		private string m_field;
		private string m_config;



		public ColumnWithMetaField()
		{
		}

		public string ColumnName
		{
			get { return m_columnName; }
			set { m_columnName = value; }
		}

		public string Field
		{
			get { return m_field; }
			set { m_field = value; }
		}

		public string Config
		{
			get { return m_config; }
			set { m_config = value; }
		}

		/// <summary>
		/// Raises PropertyChanged for Field only. Changes to ColumnName or Config are never
		/// announced to listeners.
		/// </summary>
		public void FieldChanged()
		{
			OnPropertyChanged("Field");
		}

		#region INotifyPropertyChanged implementation
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
	}

}
