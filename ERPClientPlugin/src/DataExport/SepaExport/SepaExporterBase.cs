/*
 * Turns the loaded ERP entities into one or more SEPA XML documents and writes them to a folder
 * the user picks. DoExport reads and checks each entity's own-account, counterpart and amount
 * fields and builds one SepaGroup and one SepaTransaction per entity. Where the entity flags allow
 * it, transactions are merged or groups are combined, and then all groups either go into one
 * document or are split into one document per equal group. Derived classes convert the
 * SepaDocument into their concrete SepaBase type and add their own group and transaction checks.
 * Export serializes and schema-validates every document in memory before the folder dialog is
 * shown and before any file is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using System.Xml.Schema;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport
{
    /// <summary>
    /// Derived classes supply the target document type through ToExportType, the labels used in
    /// messages (MyType, OtherType), the highest supported config version, the file name suffix and
    /// the extra validation of groups and transactions.
    /// </summary>
    internal abstract class SepaExporterBase : BaseExporter
    {
        #region Abstract

        protected abstract SepaBase ToExportType(SepaDocument sepaDoc);

        protected abstract string MyType { get; }
        protected abstract string OtherType { get; }
        protected abstract int MaxVersion { get; }
        protected abstract string FileNameSuffix { get; }

        /// <summary>
        /// Called once per entity after the merge step, even when the transaction was merged into
        /// an earlier one; false aborts the whole export with the returned message, which gets no
        /// entity prefix.
        /// </summary>
        protected abstract bool ValidateTransaction(SepaTransaction transaction, ref string message);

        /// <summary>
        /// Called once per entity with the fully filled group, before a transaction is attached;
        /// false aborts the whole export and the message gets the entity prefix.
        /// </summary>
        protected abstract bool ValidateGroup(SepaGroup group, ref string message);

        #endregion

        protected override string ExportedAtField => "RW_ZAHLUNG_AUSGEFUEHRT";

        public override bool NeedsScriptContext => true;

        /// <summary>
        /// Any failed check returns false with a message and stops the whole export, so no file is
        /// written unless every entity passes. Messages are prefixed with the entity's RW_KIP text
        /// when it is set, which points the user at the failing record.
        /// </summary>
        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            // Configs newer than MaxVersion are rejected before any entity is read.
            if (Action.ExportConfig.Version > MaxVersion)
            {
                message = tr._("Data exporter supports a maximum version of {0}");
                return false;
            }
            message = null;
            WindowStatus.WaitMessage = tr._("Prepare export data");

            // CheckExportedOrArchived gets no message parameter, so a rejection here returns with
            // message still null.
            if (!CheckExportedOrArchived(editModel)) return false;

            WindowStatus.WaitMessage = tr._("Prepare export data");

            var export = new SepaDocument();

            SepaAdditionalConfig additionalConfig = null;
            // A missing or unparsable JSON config leaves additionalConfig null and the error is
            // only logged. Every later use then falls back through the null-conditional operators:
            // no script runs, no remittance function is passed and, for versions up to 2, the
            // initiator name is empty, so the first entity fails.
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    additionalConfig = JsonConvert.DeserializeObject<SepaAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            if(!string.IsNullOrEmpty(additionalConfig?.Script))
            {
                // The custom script runs once, before any entity value is read in the loop below.
                editModel.ScriptContext.ScriptContext.Execute(tr._("SEPA custom script"), additionalConfig.Script);
            }

            // Groups whose entity allows grouping are deduplicated in this set through
            // SepaGroup.Equals and GetHashCode, so equal groups share one instance and collect all
            // their transactions; the other groups go into groupsNode, one per entity.
            var groupsAllowGrouping = new HashSet<SepaGroup>();
            var groupsNode = new List<SepaGroup>();
            foreach (var entity in ExportEntities)
            {
                string messagePrefix = string.Empty;
                var subject = ExportHelper.GetStringValue(entity, "RW_KIP");
                if (!string.IsNullOrEmpty(subject))
                {
                    messagePrefix = tr._("RW_KIP") + $" '{subject}' : ";
                }

                var group = new SepaGroup();

                var initiatorName = string.Empty;
                // From version 3 on, the initiating party comes from each entity; older versions
                // take a single name from the JSON config for all entities.
                if(Action.ExportConfig.Version > 2)
                {
                    initiatorName = ExportHelper.GetStringValue(entity, "RW_INITIATING_PARTY_MODAL");
                }
                else
                {
                    initiatorName = additionalConfig?.InitiatingParty;
                }
                // The name is transliterated, stripped of characters outside the allowed set and
                // limited to 70 characters before it is checked, so the emptiness check runs on
                // the cleaned value.
                group.InitiatorName = TrimString(initiatorName, 70, TrimMode.TrimEnd);
                if (string.IsNullOrEmpty(group.InitiatorName))
                {
                    message = messagePrefix + tr._("Missing initiator name");
                    return false;
                }

                group.MyName = TrimString(ExportHelper.GetStringValue(entity, "RW_KONTOINHABER"), 70, TrimMode.TrimEnd);
                if (string.IsNullOrEmpty(group.MyName))
                {
                    message = messagePrefix + tr._("Missing {0}", MyType);
                    return false;
                }

                group.MyIBAN = ExportHelper.GetStringValue(entity, "RW_IBANPAY");
                if (string.IsNullOrWhiteSpace(group.MyIBAN))
                {
                    message = messagePrefix + tr._("Missing IBAN of {0}", MyType);
                    return false;
                }
                // Whitespace is removed before the format check, so an IBAN entered in blocks
                // separated by spaces is accepted, while lowercase letters or any other characters
                // fail the 8 to 35 character pattern.
                group.MyIBAN = Regex.Replace(group.MyIBAN, @"\s+", string.Empty);
                if (!Regex.Match(group.MyIBAN, @"^[A-Z0-9]{8,35}$").Success)
                {
                    message = messagePrefix + tr._("The IBAN of the {0} contains invalid characters", MyType);
                    return false;
                }

                var myBic = ExportHelper.GetStringValue(entity, "RW_BICPAY");
                if (string.IsNullOrEmpty(myBic))
                {
                    message = messagePrefix + tr._("Missing BIC of own account", MyType);
                    return false;
                }
                myBic = Regex.Replace(myBic, @"\s+", string.Empty);
                // A BIC must be 8 to 11 uppercase letters or digits once whitespace is removed.
                if (!Regex.Match(myBic, @"^[A-Z0-9]{8,11}$").Success)
                {
                    message = messagePrefix + tr._("The BIC of the own account contains invalid characters", MyType);
                    return false;
                }
                group.MyBIC = myBic;

                group.BatchBooking = ExportHelper.GetValue<bool?>(entity, "RW_SAMMELLAUFT") ?? false;
                group.AllowGrouping = ExportHelper.GetValue<bool?>(entity, "RW_MAY_REMOVE_GROUPING") ?? false;
                // An unset collection date does not fail here and falls back to a fixed date; the
                // date part also takes part in group equality.
                group.ExecutionDate = ExportHelper.GetValue<DateTime?>(entity, "RW_SEPA_COLLECTION_DATE") ?? new DateTime(1999, 1, 1);
                group.UseB2B = ExportHelper.GetValue<bool?>(entity, "RW_SEPA_USE_B2B") ?? false;
                group.CreditorIdentifier = ExportHelper.GetStringValue(entity, "RW_CREDITOR_IDENTIFIER");

                if (!ValidateGroup(group, ref message))
                {
                    message = messagePrefix + message;
                    return false;
                }

                var transaction = new SepaTransaction(editModel, additionalConfig?.GetRemittanceInformationFunction);
                const string edBankNumberProp = @"RW_KREDITORERPID";
                // The entity is looked up by the id stored in RW_KREDITORERPID and, when found,
                // travels with the transaction; Merge moves it to the surviving transaction.
                var bankNumberId = ExportHelper.GetValue<int>(entity, edBankNumberProp);
                var bankNumberEntity = ERPEntities.FirstOrDefault(b => b.Id == bankNumberId);
                if (bankNumberEntity != null)
                {
                    transaction.Entities.Add(bankNumberEntity);
                }

                decimal? amount = ExportHelper.GetValue<decimal>(entity, "RW_BRUTTOGROSS");
                if (amount == null)
                {
                    message = messagePrefix + tr._("The gross sum is not set");
                    return false;
                }
                else if (amount <= 0)
                {
                    message = messagePrefix + tr._("The gross sum must be greater than zero");
                    return false;
                }
                // Amounts are rounded to cents with midpoints away from zero, so 10.005 becomes
                // 10.01 and 10.004 becomes 10.00; the group ControlSum later adds up these rounded
                // values.
                transaction.Amount = decimal.Round(amount.Value, 2, MidpointRounding.AwayFromZero);

                transaction.AllowMerging = ExportHelper.GetValue<bool?>(entity, "RW_MAY_MERGE_TRANSACTION") ?? false;

                var otherBic = ExportHelper.GetStringValue(entity, "RW_BUCHINFOERFORDERLICHBIC");
                // The counterpart BIC is optional. An empty value is stored as is, and only a
                // non-empty one must match the BIC pattern; the error shows the value as it was
                // entered.
                if (!string.IsNullOrEmpty(otherBic))
                {
                    var bankNumberTemp = otherBic;
                    otherBic = Regex.Replace(otherBic, @"\s+", string.Empty);
                    if (!Regex.Match(otherBic, @"^[A-Z0-9]{8,11}$").Success)
                    {
                        message = messagePrefix + tr._("The BIC of the {1} contains invalid characters: {0}", bankNumberTemp, OtherType);
                        return false;
                    }
                }

                transaction.OtherBIC = otherBic;

                transaction.OtherIBAN = ExportHelper.GetStringValue(entity, "RW_BUCHINFOERFORDERLICHIBAN");
                if (string.IsNullOrWhiteSpace(transaction.OtherIBAN))
                {
                    message = messagePrefix + tr._("Missing IBAN of {0}", OtherType);
                    return false;
                }
                transaction.OtherIBAN = Regex.Replace(transaction.OtherIBAN, @"\s+", string.Empty);
                if (!Regex.Match(transaction.OtherIBAN, @"^[A-Z0-9]{8,35}$").Success)
                {
                    message = messagePrefix + tr._("The IBAN of the {0} contains invalid characters", OtherType);
                    return false;
                }

                transaction.MandateId = ExportHelper.GetStringValue(entity, "RW_MANDAT_ID");
                transaction.DateOfSignature = ExportHelper.GetValue<DateTime?>(entity, "RW_DATUM_DER_UNTERSCHRIFT");

                transaction.OtherName = TrimString(ExportHelper.GetStringValue(entity, "RW_EMPFAENGER_ZAHLUNGSPFLICHTIGER"), 70, TrimMode.TrimEnd);
                if (string.IsNullOrEmpty(transaction.OtherName))
                {
                    message = messagePrefix + tr._("Missing {0}", OtherType);
                    return false;
                }
                transaction.PurposeCode = ExportHelper.GetStringValue(entity, "RW_VERWENDUNGSCODE");
                // The remittance text is cleaned and limited to 140 characters, the same limit
                // that TryMergeTransaction applies to combined texts.
                transaction.RemittanceInformation = TrimString(ExportHelper.GetStringValue(entity, "RW_KIP"), 140, TrimMode.TrimEnd);

                //Add transaction to group. Check group for allow merging
                bool addTransactiontoGroup = true;
                // A mergeable transaction is looked for in every earlier group equal to this one,
                // across both collections. When it is merged into one of them,
                // addTransactiontoGroup becomes false and both this transaction and its group are
                // dropped.
                if (transaction.AllowMerging)
                {
                    var groupCollection = new List<SepaGroup>(groupsAllowGrouping);
                    groupCollection.AddRange(groupsNode);
                    addTransactiontoGroup = TryMergeTransaction(transaction, groupCollection.Where(a => a.Equals(group)).SelectMany(i => i.Transactions));
                }

                if (!ValidateTransaction(transaction, ref message))
                {
                    return false;
                }

                //Add tansaction to group, without a group merge.
                if (addTransactiontoGroup)
                {
                    // With grouping allowed, the transaction joins the equal group already stored,
                    // if there is one; otherwise this group is stored. Without grouping, each
                    // entity's group is kept on its own even when it equals another.
                    if (group.AllowGrouping)
                    {
                        if (groupsAllowGrouping.Contains(group))
                        {
                            var findGroup = groupsAllowGrouping.First(a => a.Equals(group));
                            findGroup.Transactions.Add(transaction);
                        }
                        else
                        {
                            group.Transactions.Add(transaction);
                            groupsAllowGrouping.Add(group);
                        }
                    }
                    else
                    {
                        group.Transactions.Add(transaction);
                        groupsNode.Add(group);
                    }
                }
            }
            // All groups end up in one list, with the non-grouping groups first in entity order,
            // followed by the deduplicated ones.
            groupsNode.AddRange(groupsAllowGrouping);
            var groupingIdentifier = groupsNode.FirstOrDefault()?.InitiatorName;
            // Splitting is forced when the groups carry more than one initiator name, for example
            // two groups with initiators "A" and "B". When all names are equal, the SplitByGroup
            // setting decides; an empty list gives a null identifier and no forced split.
            bool splitByGroup = UtilityFunctions.ToBool(additionalConfig?.SplitByGroup) || groupsNode.Any(a => a.InitiatorName != groupingIdentifier);

            var exports = new List<Tuple<SepaBase, string>>();

            if (splitByGroup)
            {
                // Equal groups, including separate non-grouping ones with the same account, date
                // and initiator data, are collected under one key, and each collected list becomes
                // one document.
                var groups = new Dictionary<SepaGroup, List<SepaGroup>>();
                foreach (var group in groupsNode)
                {
                    if (!groups.ContainsKey(group))
                    {
                        groups.Add(group, new List<SepaGroup>());
                    }
                    groups[group].Add(group);
                }

                foreach (var groupByGroupId in groups.Values)
                {
                    // The same SepaDocument is refilled for every document, and ToExportType is
                    // called right after each fill; the first group's MyName later becomes part of
                    // the file name.
                    export.Groups.Clear();
                    export.Groups.AddRange(groupByGroupId);
                    exports.Add(Tuple.Create(ToExportType(export), groupByGroupId.FirstOrDefault()?.MyName));
                }
            }
            else
            {
                export.Groups.AddRange(groupsNode);
                // The empty identifier gives a file name without a group part.
                exports.Add(Tuple.Create(ToExportType(export), string.Empty));
            }


            // Records are marked as exported before any file is written. They are saved only after a
            // successful export (ExportHelper.RunExport), so a cancelled folder dialog or a failed
            // write stores no mark.
            if (!SetExportedDate(editModel, out message, true))
                return false;

            return Export(exports, out message); 
        }

        /// <summary>
        /// Returns false when the transaction was merged into an existing one and must not be
        /// added. Returns true when no candidate matched or when every combined remittance text
        /// would exceed 140 characters. Candidates must allow merging and share the counterpart
        /// BIC, IBAN, name and purpose code, and the first one that fits wins.
        /// </summary>
        private bool TryMergeTransaction(SepaTransaction transactionToCheck, IEnumerable<SepaTransaction> transactionCollection)
        {
            if (transactionToCheck.AllowMerging)
            {
                foreach (var transaction in transactionCollection.Where(a => a.AllowMerging
                                                                           && a.OtherBIC == transactionToCheck.OtherBIC
                                                                           && a.OtherIBAN == transactionToCheck.OtherIBAN
                                                                           && a.OtherName == transactionToCheck.OtherName
                                                                           && a.PurposeCode == transactionToCheck.PurposeCode))
                {
                    string newRemittanceInformation = transactionToCheck.GetRemittanceInformation(transaction);
                    if (newRemittanceInformation.Length <= 140)
                    {
                        Merge(transactionToCheck, transaction, newRemittanceInformation);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the new amount and entities onto the existing transaction and replaces its text
        /// with the combined one; for example, 20.00 merged into 30.00 gives 50.00.
        /// </summary>
        private void Merge(SepaTransaction newTransaction, SepaTransaction existingTransaction, string combinedReferences)
        {
            existingTransaction.Amount += newTransaction.Amount;
            existingTransaction.RemittanceInformation = combinedReferences;
            existingTransaction.Entities.AddRange(newTransaction.Entities);
        }

        private string TrimString(string input, int maxLength, TrimMode mode)
        {
            var outputString = GetCleanedString(input);
            return base.TrimString(outputString, maxLength, mode);
        }

        /// <summary>
        /// Umlauts and sharp s are transliterated and a few accented letters reduced. Then every
        /// character other than letters, digits, space and ' / ? : ( ) . , + - becomes a space, so
        /// "Müller &amp; Söhne" gives "Mueller   Soehne". Null or empty input gives an empty
        /// string.
        /// </summary>
        private string GetCleanedString(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            return Regex.Replace(input.Replace("Ä", "AE").Replace("Ö", "OE").Replace("Ü", "UE")
                                      .Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue")
                                      .Replace("ß", "ss").Replace("é", "e").Replace("õ", "o"),
                @"[^a-zA-Z0-9 '\/\?:\(\)\.,\+-]", @" ");
        }

        /// <summary>
        /// Returns false with the schema error when a document fails validation, or with no message
        /// when the user cancels the folder dialog; in both cases no file has been written.
        /// </summary>
        private bool Export(IEnumerable<Tuple<SepaBase, string>> exports, out string message)
        {
            message = string.Empty;
            string pathToExport = null;
            int exportCount = 0;

            //Before we do anything, create write every part of a set into a memory stream.
            //Only then do actual file operations. In case something fails we haven't
            //written part of a multi-part-document.
            var streamCollection = new List<Tuple<MemoryStream, string>>();
            try
            {
                foreach (var export in exports)
                {
                    var sepaBase = export.Item1;
                    var groupIdentifier = export.Item2;
                    // Each document is serialized with its own runtime type. The writer uses UTF-8
                    // without a byte order mark and leaves the memory stream open when it is
                    // disposed, so the stream can be rewound and read afterwards.
                    var serializer = new XmlSerializer(sepaBase.GetType());
                    var ms = new MemoryStream();
                    streamCollection.Add(Tuple.Create(ms, groupIdentifier));
                    using (var writer = new StreamWriter(ms, new UTF8Encoding(false), 1024, true))
                    {
                        serializer.Serialize(writer, sepaBase);
                    }
                    ms.Seek(0, SeekOrigin.Begin);
                    // Each document is checked against its own namespace and schema bytes; the
                    // first invalid document stops the export before the folder dialog appears.
                    if (!Validate(ms, out message, Tuple.Create(sepaBase.Namespace, sepaBase.Schema)))
                    {
                        return false;
                    }
                    ms.Seek(0, SeekOrigin.Begin);
                }

                // The folder dialog is shown through the thread dispatcher, and the chosen path is
                // both assigned and returned.
                pathToExport = HelperService.ThreadDispatcher.Invoke(() =>
                {
                    return pathToExport = SaveFolder();
                });

                if (string.IsNullOrWhiteSpace(pathToExport))
                {
                    return false;
                }

                if (streamCollection.Count == 0)
                {
                    return false;
                }

                Logging.WriteInfo("main start (exporter: {0} type: {1})", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);
                Logging.WriteInfo("  Documents exported to '{0}'", pathToExport);
                // GetFilesToSave returns null when the directory cannot be created, which leads to
                // the error message below.
                var files = GetFilesToSave(pathToExport, ref streamCollection);
                if (!(files?.Any() ?? false))
                {
                    message = tr._("Export failed. No file prepared for export to directory '{0}'.", pathToExport);
                    return false;
                }

                foreach (var w in files)
                {
                    // Files are written in the ordinal path order of the sorted list, and the
                    // status shows the 1-based position, such as "Create 2 of 3 export files".
                    WindowStatus.WaitMessage = tr.P_("Create {0} export files", "Create {0} of {1} export files", files.Count, files.IndexOfKey(w.Key) + 1, files.Count);
                    using (var fs = new FileStream(w.Key, FileMode.Create))
                    {
                        w.Value.CopyTo(fs);
                        Logging.WriteInfo("  File '{0}' exported", w.Key);
                        exportCount++;
                    }
                }
            }
            finally
            {
                // The memory streams are disposed on every path out of the try block, including
                // early returns and exceptions, and errors during disposal are ignored.
                streamCollection.ForEach(y => { try { y?.Item1?.Dispose(); } catch { } });
            }

            Logging.WriteInfo("  {0} file{1} exported", exportCount, exportCount == 1 ? "" : "s");
            Logging.WriteInfo("main end");

            return true;
        }

        /// <summary>
        /// Schemas are added from byte arrays under their namespaces, and reading the whole stream
        /// drives the validation. Only errors make the result false, while warnings are ignored;
        /// when several errors occur, the message holds the last one.
        /// </summary>
        private bool Validate(Stream xmlStream, out string message, params Tuple<string, byte[]>[] schemaConfig)
        {
            bool result = true;
            string messageInternal = string.Empty;

            XmlReaderSettings settings = new XmlReaderSettings();

            foreach (var schemaInput in schemaConfig)
            {
                var reader = XmlReader.Create(new MemoryStream(schemaInput.Item2));
                settings.Schemas.Add(schemaInput.Item1, reader);
            }

            settings.ValidationType = ValidationType.Schema;
            message = string.Empty;

            ValidationEventHandler eventHandler = (s, e) =>
            {
                if (e.Severity == XmlSeverityType.Error)
                {
                    result = false;
                    messageInternal = e.Message;
                    if (e.Exception != null)
                    {
                        Logging.WriteException(e.Exception);
                    }
                }
            };

            // Add the validation event handler.
            settings.ValidationEventHandler += eventHandler;

            // Create the XmlReader object.
            XmlReader r = XmlReader.Create(xmlStream, settings);

            // Parse the file.
            while (r.Read()) ;

            // Remove the validation event handler.
            settings.ValidationEventHandler -= eventHandler;

            message = messageInternal;
            return result;
        }

        /// <summary>
        /// Creates the directory if needed and maps each document to a unique full path. All paths
        /// share one timestamp prefix and FileNameSuffix, plus the cleaned group name when one is
        /// given. A name already used in this batch (ignoring case) or already present in the
        /// folder gets a counter, so "&lt;stamp&gt;_&lt;suffix&gt;_Name.xml" becomes
        /// "&lt;stamp&gt;_&lt;suffix&gt;_Name_1.xml", then "_2".
        /// </summary>
        private SortedList<string, MemoryStream> GetFilesToSave(string dirPath, ref List<Tuple<MemoryStream, string>> documents)
        {
            DirectoryInfo dir = null;
            try
            {
                dir = Directory.CreateDirectory(dirPath);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Directory '" + dirPath + "' could not be determined.", ex);
                return null;
            }

            var now = DateTime.Now;
            var fileName = now.ToString("yyyyMMdd_HHmmss") + "_" + this.FileNameSuffix;

            var files = new SortedList<string, MemoryStream>(StringComparer.Ordinal);
            var createFilenames = new List<string>();
            foreach (var doc in documents)
            {
                var actualFileName = fileName;
                if (!string.IsNullOrEmpty(doc.Item2))
                {
                    actualFileName = actualFileName + "_" + UtilityFunctions.CreateValidFileSystemName(doc.Item2);
                }
                var fileExtension = ".xml";
                var filenameToAdd = actualFileName + fileExtension;
                var iteration = 0;
                while (createFilenames.Any(a => string.Equals(a, filenameToAdd, StringComparison.OrdinalIgnoreCase)
                    || dir.GetFiles(filenameToAdd).Length > 0))
                {
                    filenameToAdd = string.Format("{0}_{1}{2}", actualFileName, ++iteration, fileExtension);
                }
                createFilenames.Add(filenameToAdd);
                files.Add(UtilityFunctions.PathFileCombine(dirPath, filenameToAdd), doc.Item1);
            }

            return files;
        }

        /// <summary>
        /// Opens at the last folder the user chose, which is kept as a setting, and stores a newly
        /// confirmed folder; returns null on cancel.
        /// </summary>
        private string SaveFolder()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                string setting = GetStringSetting("Last path save folder");
                if (!string.IsNullOrEmpty(setting))
                {
                    dialog.SelectedPath = setting;
                }

                if (dialog.ShowDialog(this.HelperService) == DialogResult.OK)
                {
                    if (dialog.SelectedPath != null)
                    {
                        SaveStringSetting("Last path save folder", dialog.SelectedPath);
                    }

                    return dialog.SelectedPath;
                }


            }

            return null;
        }
    }
}
