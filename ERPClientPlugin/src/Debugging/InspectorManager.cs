/*
 * Runs a small HTTP and WebSocket endpoint on the loopback interface that lets a DevTools client
 * list and attach to script models. The constructor starts the listener, arms the first accept and
 * starts a background loop that calls UpdateState on every registered model every ten seconds.
 * Each accepted socket becomes a WebContext: WebSocket upgrades are handed to the matching model's
 * engine, and other requests are routed by URL to the target list, version info, placeholder pages
 * or embedded resources. Items is the shared list of models; the request handlers and the update
 * loop lock on it while reading it, so writers should take the same lock.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Ink;
using System.Xml.Schema;
using MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models;
using Microsoft.ClearScript.Util.Web;
using Newtonsoft.Json;
using T = MelnoTec.Common.tr;

using static System.Net.Mime.MediaTypeNames;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging
{
	/// <summary>
	/// Owns the listener and the update task; Dispose stops both.
	/// </summary>
	internal class InspectorManager : IDisposable
	{
		public const int DebugPort = 9222;
		
		private TcpListener m_listener;
		/// <summary>
		/// Shared with the callers through Items; used as the lock object for all access in this
		/// class.
		/// </summary>
		private readonly List<DebugScriptModelBase> m_items = new List<DebugScriptModelBase>();
		/// <summary>
		/// Resources served under "/json/&lt;Id&gt;"; looked up by exact, case-sensitive Id.
		/// </summary>
		private readonly List<InspectorData> m_data = new List<InspectorData>();
		private Task m_updateTask;
		/// <summary>
		/// Cancelling this ends UpdateTaskMethod at its next wait.
		/// </summary>
		private CancellationTokenSource m_updateTaskTokenSource = new CancellationTokenSource();

		public InspectorManager()
		{
			m_listener = new TcpListener(IPAddress.Loopback, DebugPort);
			m_listener.Start();
			// Only one accept is pending at a time; BeginCallback arms the next one.
			m_listener.BeginAcceptSocket(BeginCallback, null);

			m_updateTask = Task.Run(UpdateTaskMethod);

			Data.Add(new InspectorData()
			{
				Id = "index",
				MimeType = "text/html",
				Data = Helper.GetResourceBytes("Debugging/inspector/index.html"),
			});

			Data.Add(new InspectorData()
			{
				Id = "scripts/Runtime.js",
				MimeType = "text/javascript",
				Data = Helper.GetResourceBytes("Debugging/inspector/scripts/Runtime.js")
			});

			Data.Add(new InspectorData()
			{
				Id = "scripts/Debugger.js",
				MimeType = "text/javascript",
				Data = Helper.GetResourceBytes("Debugging/inspector/scripts/Debugger.js")
			});

			Data.Add(new InspectorData()
			{
				Id = "scripts/InspectorBackend.js",
				MimeType = "text/javascript",
				Data = Helper.GetResourceBytes("Debugging/inspector/scripts/InspectorBackend.js")
			});

			// Its Id contains a slash, so the "/json/" route only finds it as
			// "/json/json/model?<model id>", where the query part is passed to ProcessData.
			Data.Add(new ModelInpectorData()
			{
				Id = "json/model",
				MimeType = "text/html",
				Data = Helper.GetResourceBytes("Debugging/inspector/model.html"),
			});
		}

		public List<DebugScriptModelBase> Items { get => m_items; }
		public List<InspectorData> Data { get => m_data; }

		/// <summary>
		/// Re-arms the accept only after the current one ended without throwing; once
		/// EndAcceptSocket fails, for example after Stop in Dispose, the exception is logged and no
		/// further connections are accepted.
		/// </summary>
		private void BeginCallback(IAsyncResult ar)
		{
			try
			{
				// Handle runs only after the request has been read; a faulted task makes
				// task.Result in Handle throw.
				WebContext.CreateAsync(m_listener.EndAcceptSocket(ar)).ContinueWith(Handle);
				m_listener.BeginAcceptSocket(BeginCallback, null);
			}
			catch(Exception ex)
			{
				Logging.WriteException(ex);
			}
		}

		private void Handle(Task<WebContext> task)
		{
			WebContext webContext = task.Result;

			if (!webContext.Request.IsWebSocketRequest)
			{
				HandleHttpRequest(webContext);
				return;
			}

			DebugScriptModelBase model;
			lock (Items)
			{
				// The URL must be exactly "/" plus the Id, compared case-insensitively, and the
				// model must be ready; e.g. Id "abc" matches "/ABC" but not "/abc?x".
				model = Items.FirstOrDefault(n => n.IsReadyForDebug && webContext.Request.RawUrl.Equals("/" + n.Id, StringComparison.OrdinalIgnoreCase));
			}

			if (model == null)
			{
				webContext.Response.Close(404);
				return;
			}

			// The header lines were already read from the socket, so they are rebuilt with CRLF
			// separators and the blank terminating line, letting the engine process the handshake
			// as if it read it itself.
			byte[] socketData = Encoding.UTF8.GetBytes(string.Join("\r\n", webContext.RawRequest) + "\r\n\r\n");
			model.AttachSocketToEngine(webContext.Response.TakeOver(), socketData);
		}

		private void HandleHttpRequest(WebContext context)
		{
			// Held for the whole request, including the resource write and any ProcessData call,
			// which reads Items without locking.
			lock (Items)
			{
				// Target list in the DevTools "/json" format; only ready models are listed.
				if (context.Request.RawUrl.Equals("/json/", StringComparison.OrdinalIgnoreCase) || context.Request.RawUrl.Equals("/json", StringComparison.OrdinalIgnoreCase))
				{
					List<InspectorTarget> targets = new List<InspectorTarget>();

					foreach (DebugScriptModelBase item in Items.Where(i => i.IsReadyForDebug))
					{
						InspectorTarget target = new InspectorTarget();
						target.Id = item.Id;
						target.Type = "node";
						target.Title = item.Title;
						if (!String.IsNullOrEmpty(item.IconFile))
						{
							// IconFile is appended verbatim after the port, with no separator
							// added.
							target.FaviconUrl = $"http://localhost:{DebugPort}" + item.IconFile;
						}
						target.DevtoolsFrontendUrl = $"devtools://devtools/bundled/inspector.html?ws=localhost:{DebugPort}/{item.Id}";
						target.WebSocketDebuggerUrl = $"ws://localhost:{DebugPort}/{item.Id}";

						targets.Add(target);
					}

					var json = JsonConvert.SerializeObject(targets.ToArray());

					WriteTextResponse(context, json, "application/json");
				}
				else if (context.Request.RawUrl.Equals("/json/version", StringComparison.OrdinalIgnoreCase))
				{
					WriteTextResponse(context, $@"{{""Browser"": ""DMS-Enterprise-ERP-Framework Debugger/{Common.UtilityFunctions.ApplicationVersion} "", ""Protocol-Version"": ""1.2"",""WebKit-Version"": ""Microsoft Edge""}}", "application/json");
				}
				else if (context.Request.RawUrl.StartsWith("/devtools/inspector.html?", StringComparison.OrdinalIgnoreCase))
				{
					string modelId = context.Request.RawUrl.Substring("/devtools/inspector.html?".Length);
					if (Items.Any(m => modelId.Equals(m.Id, StringComparison.OrdinalIgnoreCase)))
					{
						WriteTextResponse(context, @"<html><head><title>Debugger running...</title></head><body><p>Debugger connecting...</p></body></html>", "text/html");
					}
					else
					{
						WriteTextResponse(context, @"<html><head><title>Not found</title></head><body><p>The requested model does not exists: " + WebUtility.HtmlEncode(modelId), "text/html", 404);
					}
				}
				else if (context.Request.RawUrl.StartsWith("/devtools/inspector.json?", StringComparison.OrdinalIgnoreCase))
				{
					string modelId = context.Request.RawUrl.Substring("/devtools/inspector.json?".Length);
					if (Items.Any(o => modelId.Equals(o.Id, StringComparison.OrdinalIgnoreCase)))
					{
						WriteTextResponse(context, @"<html><head><title>Debugger running...</title></head><body><p>Debugger connecting...</p></body></html>", "text/html");
					}
					else
					{
						WriteTextResponse(context, @"<html><head><title>Not found</title></head><body><p>The requested model does not exists: " + WebUtility.HtmlEncode(modelId), "text/html", 404);
					}
				}
				else if (context.Request.RawUrl.StartsWith("/devtools/page/", StringComparison.OrdinalIgnoreCase) || context.Request.RawUrl.Equals("/json/protocol", StringComparison.OrdinalIgnoreCase))
				{
					context.Response.Close(501);
				}
				else if (context.Request.RawUrl.StartsWith("/json/", StringComparison.OrdinalIgnoreCase))
				{
					// Drops "/json/" and splits at the first '?'; e.g.
					// "/json/scripts/Runtime.js?x" gives Id "scripts/Runtime.js" and parameter
					// "x".
					string modelId = context.Request.RawUrl.Substring(6);
					string parameter = null;

					if(modelId.Contains('?'))
					{
						parameter = modelId.Substring(modelId.IndexOf('?') + 1);
						modelId = modelId.Substring(0, modelId.IndexOf('?'));
					}

					InspectorData iData = Data.FirstOrDefault(d => d.Id == modelId);
					if (iData != null)
					{
						using (context.Response)
						{
							context.Response.ContentType = iData.MimeType;
							// Processed data may be empty, for instance when ModelInpectorData
							// finds no model; the status is still set to 200.
							if (iData.NeedsProcessing)
							{
								byte[] data = iData.ProcessData(this, parameter);
								context.Response.OutputStream.Write(data, 0, data.Length);
							}
							else
							{
								context.Response.OutputStream.Write(iData.Data, 0, iData.Data.Length);
							}
							context.Response.StatusCode = 200;
						}
					}
					else
					{
						WriteTextResponse(context, @"<html><head><title>Not found</title></head><body><p>The requested file was not found: " + WebUtility.HtmlEncode(modelId), "text/html", 404);
					}
				}
				else
				{
					context.Response.Close(404);
				}
			}
		}

		/// <summary>
		/// Disposing the response ends the request; the charset is appended because the body is
		/// always UTF-8.
		/// </summary>
		private static void WriteTextResponse(WebContext context, string text, string mimeType, int code = 200)
		{
			using (context.Response)
			{
				byte[] data = Encoding.UTF8.GetBytes(text);
				context.Response.ContentType = mimeType + "; charset=utf-8";
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.StatusCode = code;
			}
		}

		/// <summary>
		/// Errors during shutdown are ignored.
		/// </summary>
		public void Dispose()
		{
			try
			{
				m_updateTaskTokenSource.Cancel();
				m_listener?.Stop();
			}
			catch { }
		}

		private void UpdateTaskMethod()
		{
			// WaitOne returns false on its ten-second timeout and true once the token is
			// cancelled, so the loop runs every ten seconds until Dispose.
			while (!m_updateTaskTokenSource.Token.WaitHandle.WaitOne(10000))
			{
				DebugScriptModelBase[] items;
				lock (Items)
				{
					// Snapshot so that UpdateState runs without holding the lock that request
					// handling needs.
					items = Items.ToArray();
				}

				foreach (var item in items)
				{
					item.UpdateState();
				}
			}
		}
	}

	/// <summary>
	/// Opt-in serialization writes only the attributed properties, with DevTools field names;
	/// Description and Url are never set here and serialize as null.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class InspectorTarget
	{
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("type")]
		public string Type { get; set; }
		[JsonProperty("description")]
		public string Description { get; set; }
		[JsonProperty("title")]
		public string Title { get; set; }
		[JsonProperty("url")]
		public string Url { get; set; }
		[JsonProperty("faviconUrl")]
		public string FaviconUrl { get; set; }
		[JsonProperty("devtoolsFrontendUrl")]
		public string DevtoolsFrontendUrl { get; set; }
		[JsonProperty("webSocketDebuggerUrl")]
		public string WebSocketDebuggerUrl { get; set; }
	}

	internal class ModelInpectorData : InspectorData
	{
		public override bool NeedsProcessing => true;

		/// <summary>
		/// Fills the "[Title]", "[DebugPort]" and "[ScriptId]" placeholders in the stored template
		/// for the model whose Id equals param exactly; an unknown or null param yields an empty
		/// array.
		/// </summary>
		public override byte[] ProcessData(InspectorManager mgr, string param)
		{
			StringBuilder st = new StringBuilder(Encoding.UTF8.GetString(Data));

			DebugScriptModelBase model = mgr.Items.FirstOrDefault(m => m.Id == param);
			if (model == null)
			{
				return new byte[0];
			}

			st.Replace("[Title]", model.Title);
			st.Replace("[DebugPort]", $"{InspectorManager.DebugPort}");
			st.Replace("[ScriptId]", model.Id);

			return Encoding.UTF8.GetBytes(st.ToString());
		}
	}
}
