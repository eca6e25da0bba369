/*
 * Base view model for one debuggable script entry, shown in the window model that created it and
 * served by InspectorManager. Subclasses supply the Id, title, readiness and connection state; the
 * manager lists ready entries, hands matching WebSocket connections to AttachSocketToEngine and
 * calls UpdateState from its background loop. Commands let the user remove the entry, copy its
 * DevTools link or open Chrome on it.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Mvvm;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Principal;
using System.Windows;
using Microsoft.ClearScript;
using T = MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models
{
	abstract class DebugScriptModelBase : ViewModelBase, IDisposable
	{
		private DebugWindowModel m_parent;

		public DebugScriptModelBase(DebugWindowModel parent, string ident)
		{
			m_parent = parent;
			Ident = ident;

			// Removal is delegated to the parent, which owns the list of entries.
			RemoveCommand = new DelegateCommand(() => { m_parent.RemoveScriptDebug(this); });
			// Copy and Chrome commands can only execute while the entry is ready for debugging.
			CopyLinkCommand = new DelegateCommand(PerformCopyLink, () => IsReadyForDebug);
			DebugChromeCommand = new DelegateCommand(StartChromeDebugger, () => IsReadyForDebug);
		}

		public string Ident { get; private set; }
		public abstract string Id { get; }
		public virtual string IconFile { get => null; }
		public string Name { get => GetValue<string>(); set => SetValue(value); }
		public string Type { get => GetValue<string>(); set => SetValue(value); }
		public string IconName { get => GetValue<string>(); set => SetValue(value); }
		public abstract bool IsReadyForDebug { get; }
		public abstract bool IsConnected { get; }
		/// <summary>
		/// Connected takes precedence over ready; e.g. an entry that is both shows the connected
		/// text.
		/// </summary>
		public string StatusText
		{
			get
			{
				if (IsConnected)
				{
					return T._("Verbunden");
				}
				else if (IsReadyForDebug)
				{
					return T._("Bereit");
				}
				else
				{
					return T._("Inaktiv");
				}
			}
		}
		public DelegateCommand RemoveCommand { get; }
		public DelegateCommand CopyLinkCommand { get; }
		public DelegateCommand DebugChromeCommand { get; }
		public abstract string Title { get; }

		/// <summary>
		/// Default provides no engine; subclasses that debug an engine override this.
		/// </summary>
		public virtual DebugEngine AcquireDebugEngine(EntityEditModel model)
		{
			return null;
		}

		/// <summary>
		/// Called by InspectorManager outside its lock with the taken-over socket and the rebuilt
		/// handshake bytes; the default ignores both.
		/// </summary>
		public virtual void AttachSocketToEngine(Socket socket, byte[] initialData)
		{
		}

		public virtual void UpdateState()
		{
		}

		private void PerformCopyLink()
		{
			// Same link that the "/json" target list reports as devtoolsFrontendUrl.
			Clipboard.SetText($"devtools://devtools/bundled/inspector.html?ws=localhost:{InspectorManager.DebugPort}/{Id}");
		}

		private void StartChromeDebugger()
		{
			try
			{
				// Any failure to start the process, such as Chrome not being found, is silently
				// ignored.
				Process.Start("chrome.exe", $"https://localhost:{InspectorManager.DebugPort}/devtools/inspector.html?{Id}");
			}
			catch (Exception)
			{
			}
		}

		#region IDisposable Support
		private bool disposedValue = false;

		/// <summary>
		/// Only marks the instance disposed; subclasses release their own resources by overriding
		/// this.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}
}
