/*
 * Serves as the base for script wrappers of plain layout controls that keep their own read-only,
 * visible, mandatory and colour state in fields rather than in a model. Getters read the fields
 * directly. Setters route through the dispatcher when one exists and the caller is off its thread,
 * queuing the change with BeginInvoke. Each private Set method stores the value and raises
 * PropertyChanged only when it differs, so a repeated write of the same value notifies nothing.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.SME.SharedTypes.Layout;
using Microsoft.ClearScript;
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
	[NoDefaultScriptAccess]
	public abstract class JSSimpleControlWrapper : JSControlWrapperBase, INotifyPropertyChanged
	{
		/// <summary>
		/// New wrappers start editable and visible, not mandatory, with no colours.
		/// </summary>
		internal JSSimpleControlWrapper(IDialogModel model, string type)
			: base(model)
		{ m_isReadOnly = false; m_isVisible = true;
			m_type = type;
		}

		/// <summary>
		/// Restores the constructor defaults for read-only and visibility; mandatory and the
		/// colours keep their current values.
		/// </summary>
		[ScriptMember("reset")]
		public override void Reset()
		{
			base.Reset();
			this.IsReadOnly = false;
			this.IsVisible = true;
		}

		/// <summary>
		/// Null when no dispatcher source is set or it returns null, in which case the setters
		/// apply changes directly on the calling thread.
		/// </summary>
		protected Dispatcher Dispatcher
		{
			get { return GetDispatcher?.Invoke(); }
		}

		#region permanent properties

		[ScriptMember("isReadOnly")]
		public override bool IsReadOnly
		{
			[ScriptMember]
			get { return m_isReadOnly; }

			[ScriptMember]
			set
			{
				var newValue = value;
				// Queued writes land later, so reading IsReadOnly right after setting it from
				// another thread can still return the old value.
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => SetReadonly(newValue)));
				else
					SetReadonly(newValue);
			}
		}
		private void SetReadonly(bool value)
		{
			if (m_isReadOnly != value)
			{
				m_isReadOnly = value;
				RaisePropertyChanged("Readonly");
			}
		}

		[ScriptMember("isVisible")]
		public override bool IsVisible
		{
			[ScriptMember]
			get { return m_isVisible; }

			[ScriptMember]
			set
			{
				var newValue = value;
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => SetIsVisible(newValue)));
				else
					SetIsVisible(newValue);
			}
		}
		private void SetIsVisible(bool value)
		{
			if (m_isVisible != value)
			{
				m_isVisible = value;
				RaisePropertyChanged("IsVisible");
			}
		}

		[ScriptMember("isMandatory")]
		public override bool IsMandatory
		{
			[ScriptMember]
			get { return m_isMandatory; }

			[ScriptMember]
			set
			{
				var newValue = value;
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => SetIsMandatory(newValue)));
				else
					SetIsMandatory(newValue);
			}
		}
		private void SetIsMandatory(bool value)
		{
			if (m_isMandatory != value)
			{
				m_isMandatory = value;
				RaisePropertyChanged("IsMandatory");
			}
		}

		[ScriptMember("background")]
		public override string Background
		{
			[ScriptMember]
			get { return m_background; }

			[ScriptMember]
			set
			{
				var newValue = value;
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => SetBackground(newValue)));
				else
					SetBackground(newValue);
			}
		}
		private void SetBackground(string value)
		{
			if (m_background != value)
			{
				m_background = value;
				RaisePropertyChanged("Background");
			}
		}

		[ScriptMember("foreground")]
		public override string Foreground
		{
			[ScriptMember]
			get { return m_foreground; }

			[ScriptMember]
			set
			{
				var newValue = value;
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => SetForeground(newValue)));
				else
					SetForeground(newValue);
			}
		}
		private void SetForeground(string value)
		{
			if (m_foreground != value)
			{
				m_foreground = value;
				RaisePropertyChanged("Foreground");
			}
		}

		#endregion

		#region notify property changed

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Handlers run on the thread executing the Set method, which is the dispatcher thread
		/// whenever the write was queued.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		/// <summary>
		/// Fixed at construction by the subclass; tab controls, for example, pass "tabcontrol".
		/// </summary>
		[ScriptMember("type")]
		public override string Type
		{
			[ScriptMember]
			get
			{
				return m_type;
			}
		}

		bool m_isReadOnly;

		bool m_isVisible;

		bool m_isMandatory;

		string m_background;

		string m_foreground;
		private readonly string m_type;

		public override bool Equals(object obj) => base.Equals(obj);

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => base.ToString();
	}
}
