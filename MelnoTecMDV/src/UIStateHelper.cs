/*
 * Caches small JSON user-interface states, such as search view and column layouts, per instance id
 * and persists them to an INI file whose name includes that id. All reads and writes go through
 * m_Values; the INI file is reloaded when its write time is newer than the last read or save. Each
 * change restarts a half-second one-shot timer, and the timer writes all values into INI sections,
 * which batches bursts of changes into one save. A ReaderWriterLockSlim orders reloads, which take
 * the write lock, against callers and the save, which take upgradeable or read locks. InSave keeps
 * a reload from running during a save.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using MelnoTec.Common;
using MelnoTec.DMS;
using TorroNix.FileView.Models;
using Newtonsoft.Json;

namespace TorroNix
{
	[Serializable]
	public class UIState
	{
		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			// Both dictionaries are recreated if a deserializer that honours OnDeserialized left
			// them null, so callers can rely on them being non-null.
			if (IntParameters == null)
			{
				IntParameters = new SerializableDictionary<string, int>();
			}

			if (StringParameters == null)
			{
				StringParameters = new SerializableDictionary<string, string>();
			}
		}

		public SerializableDictionary<string, int> IntParameters = new SerializableDictionary<string, int>();
		public SerializableDictionary<string, string> StringParameters = new SerializableDictionary<string, string>();
	}

	internal class UIStateHelper
	{
		private IniConfig m_Config;
		/// <summary>
		/// Section name to JSON text; a null value marks a section that the next save deletes from
		/// the INI file.
		/// </summary>
		private ConcurrentDictionary<string, string> m_Values;
		/// <summary>
		/// Write time of the INI file as last read or saved; a newer file time triggers a reload.
		/// </summary>
		private DateTime m_LastReadTime;
		private System.Timers.Timer m_Timer;
		private ReaderWriterLockSlim m_Mtx;
		/// <summary>
		/// 1 while the timer handler is saving, 0 otherwise; accessed only through Interlocked in
		/// InSave.
		/// </summary>
		private int m_InSave;
		private UIStateHelper(string id)
		{
			m_Mtx = new ReaderWriterLockSlim();

			// One-shot timer; restarting it on each change delays the save until 500 ms after the
			// last change.
			m_Timer = new System.Timers.Timer(500); // 0,5 Seconds
			m_Timer.AutoReset = false; // Don't use timer as repeating
			m_Timer.Elapsed += (o, e) =>
			{
				// If a save is still running, the timer is re-armed instead of writing in
				// parallel.
				if(InSave)
				{
					m_RestartSaveTimer();
					return;
				}

				InSave = true;

				m_Mtx.EnterReadLock();
				try {
					foreach (var v in m_Values)
					{
						if (v.Value == null)
						{
							// Remove value
							if (m_Config.Sections.HasSection(v.Key))
							{
								m_Config.Sections.Remove(v.Key);
							}
						}
						else
						{
							IniConfig.ConfigSection section;

							if (m_Config.Sections.HasSection(v.Key))
							{
								section = m_Config.Sections[v.Key];
							}
							else
							{
								section = new IniConfig.ConfigSection(v.Key);
								m_Config.Sections.Add(v.Key, section);
							}

							// The main explorer section stores its value under its own key; all
							// other sections use the UI state key.
							string key = (v.Key == FileView.Resources.FileViewStrings.IniSectionDMSExplorerMain) ? FileView.Resources.FileViewStrings.IniKeyDMSExplorerMain : FileView.Resources.FileViewStrings.IniKeyUIState;
							section[key].Value = v.Value;
						}
					}

					m_Config.Save();
					// Taking the file time right after saving keeps this client's own write from
					// looking like an outside change and causing a reload.
					m_LastReadTime = File.GetLastWriteTime(m_Config.Filename);
				}
				finally
				{
					InSave = false;

					m_Mtx.ExitReadLock();
				}
			};

			m_Config = new IniConfig(MelnoTec.DMS.Globals.ConfigFilePath + Path.DirectorySeparatorChar + FileView.Resources.FileViewStrings.IniFileDMSExplorer + '_' + id + ".ini");
			m_Values = new ConcurrentDictionary<string, string>();

			// Load inital values
			_updateConfiguration(false, true);
			// Set to the current time so a file written before this point is not reloaded at once.
			m_LastReadTime = DateTime.Now;
		}

		#region Factory

		/// <summary>
		/// One helper per id, so all callers with the same id share one cache, timer and INI file.
		/// </summary>
		private static Dictionary<string, UIStateHelper> m_Instances = new Dictionary<string, UIStateHelper>();
		private static object m_InstancesLock = new object();

		public static UIStateHelper GetState(string id)
		{
			lock (m_InstancesLock)
			{
				if (m_Instances.TryGetValue(id, out var existing))
				{
					return existing;
				}

				return m_Instances[id] = new UIStateHelper(id);
			}
		}

		#endregion

		/// <summary>
		/// This updates the values of the config
		/// If fixConfiguration is true it will fix a wrong configuration
		/// </summary>
		/// <param name="updateExisting">True if the existing values should be updated</param>
		/// <param name="fixConfiguration">Fix invalid configuration</param>
		private void _updateConfiguration(bool updateExisting, bool fixConfiguration)
		{
			if (updateExisting)
			{
				Logging.WriteDebug("Updating the ui state from the config file");
				m_Config.Load();
			}

			m_Mtx.EnterWriteLock();
			try
			{
				_updateExistingConfiguration(fixConfiguration);
			}
			finally
			{
				m_Mtx.ExitWriteLock();
			}
		}

		private void _updateExistingConfiguration(bool allowFix)
		{
			// The cache is rebuilt from scratch, so values not yet saved are lost on reload.
			m_Values.Clear();
			bool resetConfig = false;

			foreach (var s in m_Config.Sections)
			{
				if (s.HasValue(FileView.Resources.FileViewStrings.IniKeyUIState))
				{
					// A UI state entry in a column-state section is taken as the old format; with
					// fixing allowed, reading stops and the file is rewritten.
					if (allowFix && s.Name.StartsWith(FileView.Resources.FileViewStrings.IniSectionDMSExplorerColumnStates))
					{
						resetConfig = true;
						break;
					}

					m_Values[s.Name] = s[FileView.Resources.FileViewStrings.IniKeyUIState].Value;
				}
				else if (s.HasValue(FileView.Resources.FileViewStrings.IniKeyDMSExplorerMain))
				{
					m_Values[s.Name] = s[FileView.Resources.FileViewStrings.IniKeyDMSExplorerMain].Value;
				}
			}

			if (resetConfig)
			{
				_fixConfig();
			}
		}

		/// <summary>
		/// Renames the INI file to a free ".old", ".old.old"... name, copies it back while dropping
		/// damaged sections, then reloads with fixing disabled so the rewrite cannot repeat.
		/// </summary>
		private void _fixConfig()
		{
			try
			{
				Logging.WriteInfo("Updating config to new format");

				var name = m_Config.Filename;
				var oldName = name + ".old";

				while (File.Exists(oldName))
				{
					oldName += ".old";
				}

				File.Move(name, oldName);

				Logging.WriteInfo("Old config saved to " + oldName);

				// Matches a line holding only a small number, such as "42", "-3" or "110.5".
				var numericLine = new Regex("^-?(110|11\\d|11|1\\d|\\d|\\d.\\d)(.\\d+)?$");
				var sectionHeader = new Regex("^\\[(.+)\\]$");

				using (StreamReader rd = new StreamReader(oldName, Encoding.Default))
				{
					bool inExcempt = false;

					using (StreamWriter wr = new StreamWriter(name, false, Encoding.Default))
					{
						string line;
						while ((line = rd.ReadLine()) != null)
						{
							// After a section header, lines are dropped until a numeric line; that
							// line is written again, e.g. "[Cols]", "x=1", "12" keeps only "12"
							// and the lines after it.
							if (inExcempt)
							{
								if (numericLine.IsMatch(line))
								{
									inExcempt = false;
								}
							}
							else if (sectionHeader.IsMatch(line))
							{
								// The header line itself is already dropped, since the state is
								// set before the write check.
								inExcempt = true;
							}

							if (!inExcempt)
							{
								wr.WriteLine(line);
							}
						}
					}
				}

				m_Config.Load();

				_updateExistingConfiguration(false);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}
		}

		private void _checkForConfigurationUpdate()
		{
			// Reloads are skipped during a save; a change made meanwhile is picked up by the next
			// check because its file time stays newer.
			if (!InSave)
			{
				var time = File.GetLastWriteTime(m_Config.Filename);
				if (time > m_LastReadTime)
				{
					// Called under an upgradeable read lock, so _updateConfiguration can take the
					// write lock as an upgrade.
					_updateConfiguration(true, true);
					m_LastReadTime = time;
				}
			}
		}

		public void CopyUIState(string from, string to)
		{
			m_Mtx.EnterUpgradeableReadLock();
			try
			{
				_checkForConfigurationUpdate();
				if (m_Values.TryGetValue(from, out var value))
				{
					// If the source section is unknown, nothing is copied, but the save timer is
					// still restarted.
					m_Values[to] = value;
				}
				m_RestartSaveTimer();
			}
			finally
			{
				m_Mtx.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Get the last view state for the search view
		/// </summary>
		/// <returns>Return the stored view state or null</returns>
		public SearchViewState GetSearchState()
		{
			m_Mtx.EnterUpgradeableReadLock();
			try
			{
				_checkForConfigurationUpdate();
				// Get main state
				if (m_Values.TryGetValue(FileView.Resources.FileViewStrings.IniSectionDMSExplorerMain, out var uiState))
				{
					if (!string.IsNullOrEmpty(uiState))
					{
						try {
							return JsonConvert.DeserializeObject<SearchViewState>(uiState);
						} catch (Exception ex) {
							Logging.WriteException(ex);
						}
					}
				}
			}
			finally
			{
				m_Mtx.ExitUpgradeableReadLock();
			}

			return null;
		}

		/// <summary>
		/// Get the last state of the columns
		/// </summary>
		/// <param name="sectionName">The name of the section containing the state</param>
		/// <returns>Return the stored ui state or null</returns>
		public ColumnStates GetColumnStates(string sectionName)
		{
			m_Mtx.EnterUpgradeableReadLock();
			try
			{
				_checkForConfigurationUpdate();
				if (m_Values.TryGetValue(sectionName, out var uiState))
				{
					try {
						return JsonConvert.DeserializeObject<ColumnStates> (uiState);
					} catch (Exception ex) {
						Logging.WriteException(ex);
					}
				}
			}
			finally
			{
				m_Mtx.ExitUpgradeableReadLock();
			}

			return null;
		}

		/// <summary>
		/// Remove the column state from the internal value list (The save would create unneccessary data when just removed)
		/// </summary>
		/// <param name="sectionName">The name of the section containing the state</param>
		public void RemoveColumnState(string sectionName)
		{
			m_Mtx.EnterUpgradeableReadLock();
			try
			{
				_checkForConfigurationUpdate();
				// Only known sections are marked; setting null instead of removing keeps the key
				// so the next save deletes the INI section.
				if (m_Values.ContainsKey(sectionName))
				{
					m_Values[sectionName] = null;
				}
			}
			finally
			{
				m_Mtx.ExitUpgradeableReadLock();
			}

		}

		/// <summary>
		/// Set UI state of window probably non-serialized GUI elements are saved by setting this ui state
		/// </summary>
		/// <param name="svs">The search view state</param>
		public void SaveSearchState(SearchViewState svs)
		{
			m_Mtx.EnterUpgradeableReadLock();
			try
			{
				_checkForConfigurationUpdate();

				string json = null;

				try
				{
					json = JsonConvert.SerializeObject(svs);
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
					return;
				}

				m_Values[FileView.Resources.FileViewStrings.IniSectionDMSExplorerMain] = json;
				m_RestartSaveTimer();
			}
			finally
			{
				m_Mtx.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Set the last state of the columns
		/// </summary>
		/// <param name="sectionName">The section name of the state</param>
		/// <param name="state">The column state</param>
		public void SaveColumnState(string sectionName, ColumnStates state, bool allowCreateSection)
		{
			m_Mtx.EnterUpgradeableReadLock();
			try
			{
				_checkForConfigurationUpdate();

				if (state != null)
				{
					string json = null;

					try
					{
						json = JsonConvert.SerializeObject(state);
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
						return;
					}

					// A section unknown to the cache is created only when allowed; otherwise the
					// JSON becomes the application-wide default columns in the settings instead of
					// the INI file.
					if (m_Values.ContainsKey(sectionName) || allowCreateSection)
					{
						m_Values[sectionName] = json;
						m_RestartSaveTimer();
					}
					else
					{
						Properties.Settings.Default.DefaultColumns = json;
						Properties.Settings.Default.Save();
					}
				}
			}
			finally
			{
				m_Mtx.ExitUpgradeableReadLock();
			}
		}

		private void m_RestartSaveTimer()
		{
			m_Timer.Stop();
			m_Timer.Start();
		}

		public bool InSave
		{
			get
			{
				// Comparing with 1 and writing 1 leaves the value unchanged, so this is an atomic
				// read.
				return Interlocked.CompareExchange(ref m_InSave, 1, 1) == 1;
			}
			set
			{
				if (value)
				{
					// Each transition happens only from the opposite state: 0 to 1 when setting, 1
					// to 0 when clearing.
					Interlocked.CompareExchange(ref m_InSave, 1, 0);
				}
				else
				{
					Interlocked.CompareExchange(ref m_InSave, 0, 1);
				}
			}
		}
	}
}
