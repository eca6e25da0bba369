/*
 * Builds a PAC container of import entities with their attached documents, and reads such a
 * container back. To write, use the parameterless constructor, call AddEntities once per
 * transaction, then call SaveTo. AddEntities first stores each document as a file and sets FileId
 * on its action, then writes the entity array as JSON. SaveTo adds the description file, commits
 * the transaction and saves. To read, use the stream constructor and enumerate EnumerateEntities;
 * it checks the description version, finds the folders, and reads every entry through
 * ReadFileVerified, which checks its hash. The two folder IDs are shared state: created lazily
 * while writing, looked up while reading.
 */
using MelnoTec.Common.ResXImport;
using MelnoTec.DMS.PAC;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelnoTec.Common.ResXImport
{
    public class ResXImportFile : IDisposable
    {
        private PACFile m_pacFile;
        /// <summary>
        /// Only the parameterless constructor opens a transaction; SaveTo commits it.
        /// </summary>
        private PACTransaction m_transaction;
        /// <summary>
        /// Progress sink passed to every PAC call that takes a status; it is the dummy singleton
        /// instance.
        /// </summary>
        private IProgressStatus m_status = Singleton<DummyProgressStatus, DummyProgressStatus>.Instance;

        /// <summary>
        /// ID of the folder that holds one JSON entity file per transaction; set by
        /// EnumerateEntities when reading, or created on the first AddEntitiesInternal call.
        /// </summary>
        private string m_cfgFileFolderId;

        /// <summary>
        /// ID of the folder for document bytes; EnumerateEntities sets it to an empty string when a
        /// container has none, and AddFile creates the folder on first use.
        /// </summary>
        private string m_cfgDocsFolderId;

        /// <summary>
        /// Settings for entity arrays in both directions: Auto type names through the binder keep
        /// derived action types across a round trip, and null and default values are left out; the
        /// description file does not use these settings.
        /// </summary>
        private JsonSerializerSettings jSettings = new JsonSerializerSettings()
        {
            SerializationBinder = new DisplayNameSerializationBinder(),
            TypeNameHandling = TypeNameHandling.Auto,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            ContractResolver = new CollectionNotEmptyResolver(),
            Formatting = Formatting.Indented
        };

        public ResXImportFile(Stream stream)
        {
            // Opens an existing container for reading; no transaction is created on this path.
            m_pacFile = new PACFile(m_status, stream, string.Empty, PACFile.OpenType.Load);
        }

        public ResXImportFile()
        {
            // New container with AutoSave off, so nothing reaches disk until SaveTo.
            m_pacFile = PACFile.NewPac(m_status, string.Empty, true);
            m_pacFile.AutoSave = false;
            m_pacFile.Project = "ResXImport";
            m_transaction = new PACTransaction(m_pacFile);
        }

        /// <summary>
        /// Does nothing when entities is null. Documents are stored before the JSON because
        /// AddEntityDocs writes FileId into the actions, and those IDs must be in place when the
        /// entities are serialized.
        /// </summary>
        public void AddEntities(string transactionId, ResXImportEntity[] entities, IDictionary<ResXImportAction, byte[]> data)
        {
            if (entities != null)
            {
                // One counter for the whole call keeps document names distinct: with transaction
                // "T1" and three documents, the files are "T1_1", "T1_2" and "T1_3".
                int fileNameCnt = 0;
                // files of entities
                foreach (var entity in entities)
                {
                    AddEntityDocs(transactionId, entity, data, ref fileNameCnt);
                }
                // entities itself
                AddEntitiesInternal(transactionId, entities);
            }
        }

        /// <summary>
        /// Iterator, so the version and folder checks run only when enumeration starts. Each pair
        /// holds the file name, which is the transaction ID used on write, and the deserialized
        /// array; files whose JSON yields null are skipped.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, ResXImportEntity[]>> EnumerateEntities()
        {
            var version = GetDescriptionValue();

            // Only description version 1 is accepted.
            if (version != 1)
            {
                throw new Exception("Unbekannte Version!\r\n Datei kann nicht verarbeitet werden.");
            }

            var folders = m_pacFile.GetEntries(ResXImportConstants.PAC_CFG_FOLDER_NAME, PacFSEntryType.Folder);
            // The files folder is required, so a container without it is rejected.
            var folder = folders.FirstOrDefault(s => s.Name == ResXImportConstants.PAC_CFG_FILES_FOLDER_NAME);
            if (folder == null)
            {
                throw new Exception("Datei kann nicht verarbeitet werden. Datenordner fehlt.");
            }
            m_cfgFileFolderId = folder.Id;
            m_pacFile.GetFolder(m_cfgFileFolderId);

            // The docs folder is optional; an empty ID marks it as absent.
            folder = folders.FirstOrDefault(s => s.Name == ResXImportConstants.PAC_CFG_DOCS_FOLDER_NAME);
            if (folder != null)
            {
                m_cfgDocsFolderId = folder.Id;
                m_pacFile.GetFolder(m_cfgDocsFolderId);
            }
            else
            {
                m_cfgDocsFolderId = string.Empty;
            }

            var entities = m_pacFile.GetEntries(m_cfgFileFolderId, PacFSEntryType.File);
            foreach (var entity in entities)
            {
                var entityJson = GetEntityjSon(entity);
                var entityObj = JsonConvert.DeserializeObject<ResXImportEntity[]>(entityJson, jSettings);

                if (entityObj == null)
                    continue;

                yield return new KeyValuePair<string, ResXImportEntity[]>(entity.Name, entityObj);
            }
        }

        /// <summary>
        /// Writes a new ResXImportDescription, serialized with default settings, as the description
        /// file in the config folder, addressed by folder name rather than ID; GetDescriptionValue
        /// reads its Version back.
        /// </summary>
        private void CreateFolder()
        {
            ResXImportDescription desc = new ResXImportDescription();

            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(desc));
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(data, 0, data.Length);
                ms.Seek(0, SeekOrigin.Begin);

                m_pacFile.CreateFile(
                    m_status,
                    ResXImportConstants.PAC_CFG_FOLDER_NAME,
                    ResXImportConstants.PAC_DESCRIPTION_FILENAME,
                    ms);
            }
        }
        /// <summary>
        /// Finds the description file by name in the config folder and returns its Version. A
        /// missing file throws; unreadable or malformed JSON, or a null result whose Version access
        /// throws inside the try, is rethrown wrapped with the original as inner exception.
        /// </summary>
        private int GetDescriptionValue()
        {
            var descFile = m_pacFile.GetEntries(ResXImportConstants.PAC_CFG_FOLDER_NAME, PacFSEntryType.File)
                                    .FirstOrDefault(s => s.Name.Equals(ResXImportConstants.PAC_DESCRIPTION_FILENAME));

            int version;
            if (descFile != null)
            {
                try
                {
                    version = JsonConvert.DeserializeObject<ResXImportDescription>(GetEntityjSon(descFile)).Version;
                }
                catch (Exception ex)
                {
                    throw new Exception("Unbekanntes Austauschformat!\r\n Datei kann nicht verarbeitet werden.", ex);
                }
            }
            else
            {
                throw new Exception("Datei kann nicht verarbeitet werden. Versionsinformation fehlt.");
            }
            return version;
        }


        /// <summary>
        /// Producer and consumer: a pool task extracts the entry into a 512 KiB circular buffer
        /// while this thread copies from the buffer into a MemoryStream, then waits for the task.
        /// After extraction the task compares the hash with the one stored on the entry. On any
        /// failure it logs the error, closes the buffer and records the exception, which is
        /// rethrown here after the wait. The caller owns the returned stream, which is positioned
        /// at 0.
        /// </summary>
        internal Stream ReadFileVerified(string fileId)
        {
            var file = m_pacFile.GetFile(fileId, PacGetFilesFlag.None);
            if (file == null)
            {
                throw new Exception("Datei konnte nicht aus dem pac-Container geladen werden.");
            }

            Exception threadException = null;
            var memStream = new MemoryStream();
            var fileStream = new CircularBufferStream(524288);
            try
            {
                var extraction = Task.Run(() =>
                {
                    try
                    {
                        m_pacFile.ExtractToStream(m_status, file.Id, null, fileStream, out var hash);

                        if (!UtilityFunctions.HashsEqual(hash, UtilityFunctions.FromHexString(file.Hash)))
                        {
                            throw new Exception("Fehlerhafte Datei: Hash stimmt nicht überein.");
                        }
                    } catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        fileStream.Close();
                        threadException = ex;
                    }
                });

                fileStream.Seek(0, SeekOrigin.Begin);
                fileStream.CopyTo(memStream);
                // Waiting after the copy ensures the hash check has finished before the result or
                // the recorded exception is used.
                extraction.Wait();
            }
            finally
            {
                fileStream?.Dispose();
            }

            if (threadException != null)
                throw threadException;

            memStream.Seek(0, SeekOrigin.Begin);

            return memStream;
        }

        /// <summary>
        /// Reads a verified entry completely and decodes it as UTF-8; used for both the entity
        /// files and the description file.
        /// </summary>
        private string GetEntityjSon(PacFSEntry entity)
        {
            byte[] buffer;
            using (Stream stream = ReadFileVerified(entity.Id))
            {
                buffer = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);
            }
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// For assign-document and add-to-directory actions that have bytes in data, keyed by the
        /// action object itself, stores the bytes and writes the new file ID into FileId; actions
        /// without bytes stay unchanged. External-reference actions recurse into their nested
        /// entities, sharing the same counter.
        /// </summary>
        private void AddEntityDocs(string transactionId, ResXImportEntity entity, IDictionary<ResXImportAction, byte[]> data, ref int fileNameCnt)
        {
            if (entity.Actions != null)
            {
                foreach (var action in entity.Actions)
                {
                    // document action
                    if (action is ResXImportAssignDocumentAction)
                    {
                        var assignDocAction = action as ResXImportAssignDocumentAction;
                        if (assignDocAction != null && data.TryGetValue(action, out var value))
                        {
                            fileNameCnt++;
                            assignDocAction.FileId = AddFile(transactionId + "_" + fileNameCnt, value);
                        }
                    }
                    // document to directory action
                    else if (action is ResXImportAddDocumentToDirectoryAction)
                    {
                        var assignDiAction = action as ResXImportAddDocumentToDirectoryAction;
                        if (assignDiAction != null && data.TryGetValue(action, out var value))
                        {
                            fileNameCnt++;
                            assignDiAction.FileId = AddFile(transactionId + "_" + fileNameCnt, value);
                        }

                    }
                    // recursively add actions of ref entities
                    else if (action is ResXImportAssignExtReferenceAction)
                    {
                        var extRefAction = action as ResXImportAssignExtReferenceAction;

                        foreach (var refEntity in extRefAction.Entities)
                        {
                            AddEntityDocs(transactionId, refEntity, data, ref fileNameCnt);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the ID that CreateFile gives the new document in the docs folder, creating that
        /// folder on the first call.
        /// </summary>
        private string AddFile(string fileName, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(data, 0, data.Length);
                ms.Seek(0, SeekOrigin.Begin);

                // create folder if not existing
                if (string.IsNullOrEmpty(m_cfgDocsFolderId))
                {
                    m_cfgDocsFolderId = m_pacFile.CreateFolder(
                        ResXImportConstants.PAC_CFG_FOLDER_NAME,
                        ResXImportConstants.PAC_CFG_DOCS_FOLDER_NAME);
                }

                return m_pacFile.CreateFile(
                    m_status,
                    m_cfgDocsFolderId,
                    fileName,
                    ms);
            }
        }

        /// <summary>
        /// The name is the transaction ID; the array is serialized with jSettings, and the files
        /// folder is created on first use.
        /// </summary>
        private void AddEntitiesInternal(string name, ResXImportEntity[] entities)
        {
            string json = JsonConvert.SerializeObject(entities, jSettings);
            byte[] data = Encoding.UTF8.GetBytes(json);
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(data, 0, data.Length);
                ms.Seek(0, SeekOrigin.Begin);

                if (string.IsNullOrEmpty(m_cfgFileFolderId))
                {
                    m_cfgFileFolderId = m_pacFile.CreateFolder(
                    ResXImportConstants.PAC_CFG_FOLDER_NAME,
                    ResXImportConstants.PAC_CFG_FILES_FOLDER_NAME);
                }

                m_pacFile.CreateFile(
                    m_status,
                    m_cfgFileFolderId,
                    name,
                    ms);
            }
        }
        /// <summary>
        /// The description is written only here, so it goes into the container once per save,
        /// before the commit and the write to disk.
        /// </summary>
        public void SaveTo(string pacFileName)
        {
            CreateFolder();

            m_transaction.CommitTransaction();
            m_pacFile.SaveTo(m_status, pacFileName);
            m_pacFile.AutoSave = false;
        }

        /// <summary>
        /// Disposes the container once; later calls find it null and do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_pacFile != null)
            {
                m_pacFile.Dispose();
                m_pacFile = null;
            }
        }
    }
}
