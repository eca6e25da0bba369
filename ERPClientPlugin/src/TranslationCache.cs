/*
 * Keeps NGettext catalogs for server-supplied translations, keyed by translation id, and a cache
 * of CultureInfo objects keyed by culture code. GetTranslationCatalog looks up the TranslationInfo
 * recorded for the server URI and id. If there is none, if its hash differs from the server's, or
 * if its file is gone, it downloads the file into a temp subfolder, records a new entry and drops
 * any cached catalog. It then builds a catalog from the file, parsed with the culture from
 * GetCulture, and caches it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class TranslationCache
	{
		private ConnectionAddon _addon;
		/// <summary>
		/// Parsed catalogs per translation id. This is also the lock that serializes the whole
		/// check, download and load sequence, so concurrent callers on one instance don't fetch or
		/// write the same file at once.
		/// </summary>
		private Dictionary<string, NGettext.ICatalog> _catalogs = new Dictionary<string, NGettext.ICatalog>();
		public TranslationCache(ConnectionAddon addon)
		{
			this._addon = addon;
		}

		private static CultureInfo DefaultCulture = new CultureInfo(w.bcm(-643512451));
		private static Dictionary<string, CultureInfo> _cultures = new Dictionary<string, CultureInfo>();

		public NGettext.ICatalog GetTranslationCatalog(MelnoTec.ERP.Connection.ERPTranslationInfo translationInfo)
		{
			NGettext.ICatalog catalog = null;
			// A null or empty id returns null without contacting the server.
			if (!string.IsNullOrEmpty(translationInfo.TranslationId)) {
				string serverUri = this._addon.Connection.URI.ToString();
				TranslationInfo info = ConfigHelper.GetTranslationInfo(serverUri, translationInfo.TranslationId);
				lock (this._catalogs) {
					if (info == null || info.Hash != translationInfo.Hash || !File.Exists(info.File)) {
						Stream stream;
						string hash;
						stream = this._addon.ERPConnection.GetTranslationFile(translationInfo.TranslationId, out hash);
						try {
							if ((object)stream != (object)Stream.Null) {
								string directory = UtilityFunctions.PathCombine(Path.GetTempPath(), w.bcm(-643490523));
								if (!Directory.Exists(directory)) {
									Directory.CreateDirectory(directory);
								}
								string fileName = UtilityFunctions.PathFileCombine(directory, this._addon.Connection.ServerUserId + w.bcm(-643498379) + translationInfo.TranslationId + w.bcm(-643490530));
								using (FileStream fileStream = File.Create(fileName)) {
									stream.CopyTo(fileStream);
								}
								info = new TranslationInfo() { File = fileName, Hash = hash, TranslationId = translationInfo.TranslationId };
								ConfigHelper.AddTranslationInfo(serverUri, info);
							}
							// Dropping the cached catalog forces the load below to rebuild it from
							// the file recorded in info; this also runs when the server sent
							// Stream.Null.
							this._catalogs.Remove(translationInfo.TranslationId);
						} finally {
							if (stream != null) {
								((IDisposable)stream).Dispose();
							}
						}
					}
					// With no entry recorded and nothing sent by the server there is no file, and no
					// catalog is returned.
					if (info != null && !this._catalogs.ContainsKey(translationInfo.TranslationId)) {
						using (FileStream fileStream = File.OpenRead(info.File)) {
							catalog = new NGettext.Catalog(fileStream, TranslationCache.GetCulture(translationInfo.CultureCode));
						}
						this._catalogs[translationInfo.TranslationId] = catalog;
					} else {
						this._catalogs.TryGetValue(translationInfo.TranslationId, out catalog);
					}
				}
			}
			return catalog;
		}

		public static CultureInfo GetCulture(string cultureCode)
		{
			{
				if (string.IsNullOrEmpty(cultureCode)) {
					return TranslationCache.DefaultCulture;
				}
				lock (TranslationCache._cultures) {
					CultureInfo ret;
					if (TranslationCache._cultures.TryGetValue(cultureCode, out ret)) {
						return ret;
					}
					try {
						// An unparseable code is logged and mapped to the default culture. That
						// mapping is cached too, so a second call with the same code returns the
						// default without logging again.
						ret = new CultureInfo(cultureCode);
					} catch (System.Exception exMissed) {
						Logging.WriteException(exMissed);
						ret = TranslationCache.DefaultCulture;
					}
					TranslationCache._cultures[cultureCode] = ret;
					return ret;
				}
			}
		}
	}
}
