/*
 * Connects a configuration application to its ApplicationControl. Each CreateControl builds a
 * fresh ApplicationControlModel, and only a weak reference to the control is kept. Editability
 * changes and cache updates are forwarded to the model. A named lock on the ERP connection, keyed
 * by the application's configuration Id, is taken and released through the commands given to the
 * base wrapper, and Dispose releases it.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
	internal class ApplicationControlWrapper : BaseControlWrapper, IDisposable
	{
		private ConfigurationManager m_manager;
		private ConfCache m_cache;
		private ConfApplication m_app;
		private ApplicationControlModel m_model;
		/// <summary>
		/// Weak, so the wrapper does not keep the control alive; if it was collected,
		/// DisposeControlIfAvailable does nothing.
		/// </summary>
		private WeakReference<Control> m_control;
		private EntryLock m_lock;

		public ApplicationControlWrapper(ConfigurationManager mgr, ConfCache cache, ConfApplication app) : base(cache.Addon.ERPConnection)
		{
			m_manager = mgr;
			m_cache = cache;
			m_app = app;
			LockId = app.ConfigurationId;
			AcquireLockCommand = AcquireLock;
			ReleaseLockCommand = ReleaseLock;
		}

		public override FrameworkElement CreateControl()
		{
			// Clears the DataContext of any earlier control before a new model replaces it.
			DisposeControlIfAvailable();
			m_model = new ApplicationControlModel(m_manager, m_cache, m_app);
			m_model.IsEditable = IsEditable;
			var control = new ApplicationControl()
			{
				DataContext = m_model
			};
			m_control = new WeakReference<Control>(control);
			return control;
		}

		public override void DisposeControl()
		{
			DisposeControlIfAvailable();
			// m_model is detached but not cleared, so later IsEditable sets and Update calls still
			// reach it.
			m_model?.Detach();
			base.DisposeControl();
		}

		private void DisposeControlIfAvailable()
		{
			Control control = null;
			if (m_control?.TryGetTarget(out control) == true)
			{
				control.DataContext = null;
				m_control = null;
			}
		}

		public override bool IsEditable
		{
			set
			{
				base.IsEditable = value;
				// m_model stays null until the first CreateControl.
				if (m_model != null)
					m_model.IsEditable = IsEditable;
			}
		}

		public override void Update()
		{
			if (m_app != null)
			{
				// Picks the cached application with the same Id; if none exists, the previous
				// instance is kept.
				m_app = m_cache.Applications.FirstOrDefault(a => a.Id == m_app.Id) ?? m_app;
			}
			if (m_model != null && m_app != null)
			{
				m_model.Update(m_app);
			}
		}

		void AcquireLock()
		{
			// Any held lock is released first, so re-acquiring never drops a reference to a lock
			// that is still held.
			ReleaseLock();
			if (!string.IsNullOrEmpty(LockId))
			{
				try
				{
					m_lock = m_Connection.AcquireNamedLock(LockId, true);
				}
				catch (ERPException exc) when (exc.Type == RequestResultType.ENTRY_LOCKED)
				{
					// A lock held elsewhere becomes a general exception carrying the server's
					// SubMessage, with the original as inner exception. Other ERP errors propagate
					// unchanged.
					throw new Exception(tr._("Die Konfiguration wird von einem anderen Benutzer bearbeitet.\r\n[{0}]", exc.SubMessage), exc);
				}
			}
		}

		private void ReleaseLock()
		{
			if (m_lock != null)
			{
				m_lock.Release();
				m_lock = null;
			}
		}

		public void Dispose()
		{
			ReleaseLock();
		}
	}
}
