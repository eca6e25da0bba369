/*
 * Turns the rows of an ERP export into vCard contacts and writes them to disk, either as one
 * combined .vcf file or as one .vcf file per contact in a chosen folder. DoExport reads an
 * optional JSON config to pick the mode, maps every row in ExportEntities to a VCard through
 * ParseERPExportEntity, and then hands the list to DoExportAsFile or DoExportAsFilesInDir. Both
 * writers ask the user for a target through a dialog run on HelperService.ThreadDispatcher and
 * remember the chosen folder under the "LastExportFolder" setting. CreateNextFileName adds " (n)"
 * suffixes when names clash, both between cards and with files already in the folder.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util.vCard;
using MelnoTec.SME.GUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.vCardExport
{
    internal class vCardExporter : BaseExporter
    {
        public vCardExporter()
        {
        }

        protected override string ExportedAtField
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// True only when the export config has a post operation; the null-conditional chain yields
        /// false when Action or ExportConfig is null.
        /// </summary>
        public override bool ShouldSave
        {
            get { return Action?.ExportConfig?.HasPostOperation ?? false; }
        }

        public override bool DoExport(EntityEdit.Models.EntityEditModel editModel, out string message)
        {
            message = string.Empty;
            vCardAdditionalConfig addCfg = null;
            // JSON that cannot be parsed is only logged, which leaves addCfg null, just as when no
            // config text is present; singleFile then comes from ToBool of a null value.
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    addCfg = JsonConvert.DeserializeObject<vCardAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            var singleFile = UtilityFunctions.ToBool(addCfg?.SingleFile);
            var cards = new List<VCard>();
            // Every row is converted before any dialog is shown. A row without any usable name
            // throws inside ParseERPExportEntity here, outside the try below, so that exception
            // leaves DoExport instead of becoming a false result.
            foreach (var dataRow in ExportEntities)
            {
                cards.Add(ParseERPExportEntity(dataRow));
            }

            try
            {
                // Exceptions from either writer, such as file access errors, are logged and
                // returned as false, with the exception text as the message.
                if (singleFile)
                    return DoExportAsFile(cards, out message);
                else
                    return DoExportAsFilesInDir(cards, out message);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies the placeholder tags of one row into a VCard, adds the mail addresses, phone
        /// numbers and addresses that are not empty, and then makes sure the card has a display
        /// name.
        /// </summary>
        private VCard ParseERPExportEntity(ERPExportEntity row)
        {
            var card = new VCard {
                DisplayName = ExportHelper.GetStringValue(row, "{@@DESCRIPTION@@}", false),
                Forename = ExportHelper.GetStringValue(row, "{@@FIRSTNAME@@}", false),
                Surname = ExportHelper.GetStringValue(row, "{@@LASTNAME@@}", false),
                Title = ExportHelper.GetStringValue(row, "{@@TITLE@@}", false),
                Position = ExportHelper.GetStringValue(row, "{@@POSITION@@}", false),
                Organisation = ExportHelper.GetStringValue(row, "{@@ORGANIZATION@@}", false),
                Url = ExportHelper.GetStringValue(row, "{@@WEBSITE@@}", false),
                Birthday = ExportHelper.GetValue<DateTime?>(row, "{@@BIRTHDATE@@}")
            };
            // The order of these calls sets the order of the entries in Mails and Telephone;
            // EMAIL1 is typed private, EMAIL2 work and EMAIL3 other.
            AddMailAdress(card, row, "{@@EMAIL1@@}", VSCType.Private);
            AddMailAdress(card, row, "{@@EMAIL2@@}", VSCType.Work);
            AddMailAdress(card, row, "{@@EMAIL3@@}", VSCType.Other);
            // Phones and faxes go into the same Telephone list and differ only in the IsFax flag.
            AddPhone(card, row, "{@@PHONEPRIVATE@@}", VSCType.Private, false);
            AddPhone(card, row, "{@@PHONEOFFICE@@}", VSCType.Work, false);
            AddPhone(card, row, "{@@PHONEMOBILE@@}", VSCType.Mobile, false);
            AddPhone(card, row, "{@@PHONEOTHER@@}", VSCType.Other, false);
            AddPhone(card, row, "{@@FAXPRIVATE@@}", VSCType.Private, true);
            AddPhone(card, row, "{@@FAXOFFICE@@}", VSCType.Work, true);
            AddPhone(card, row, "{@@FAXOTHER@@}", VSCType.Other, true);
            var adrPrivate = new Adress {
                Type = VSCType.Private,
                Street = ExportHelper.GetStringValue(row, "{@@ADDRESSLINE1@@}", false),
                PostalCode = ExportHelper.GetStringValue(row, "{@@ZIPCODE@@}", false),
                City = ExportHelper.GetStringValue(row, "{@@CITY@@}", false),
                Region = ExportHelper.GetStringValue(row, "{@@STATE@@}", false),
                Country = ExportHelper.GetStringValue(row, "{@@COUNTRY@@}", false)
            };
            // The address is added only if at least one of its five parts has text, so a contact
            // without address data gets no empty address entry.
            if (!string.IsNullOrEmpty(adrPrivate.Street)
                || !string.IsNullOrEmpty(adrPrivate.PostalCode)
                || !string.IsNullOrEmpty(adrPrivate.City)
                || !string.IsNullOrEmpty(adrPrivate.Region)
                || !string.IsNullOrEmpty(adrPrivate.Country))
            {
                card.Adresses.Add(adrPrivate);
            }
            // The work address takes its street from ADDRESSLINE2, and its city comes from the tag
            // spelled CITYOFFIC.
            var adrWork = new Adress {
                Type = VSCType.Work,
                Street = ExportHelper.GetStringValue(row, "{@@ADDRESSLINE2@@}", false),
                PostalCode = ExportHelper.GetStringValue(row, "{@@ZIPCODEOFFICE@@}", false),
                City = ExportHelper.GetStringValue(row, "{@@CITYOFFIC@@}", false),
                Region = ExportHelper.GetStringValue(row, "{@@STATEOFFICE@@}", false),
                Country = ExportHelper.GetStringValue(row, "{@@COUNTRYOFFICE@@}", false)
            };
            if (!string.IsNullOrEmpty(adrWork.Street)
                || !string.IsNullOrEmpty(adrWork.PostalCode)
                || !string.IsNullOrEmpty(adrWork.City)
                || !string.IsNullOrEmpty(adrWork.Region)
                || !string.IsNullOrEmpty(adrWork.Country))
            {
                card.Adresses.Add(adrWork);
            }

            // Fallback for a blank display name: Forename "Anna" and Surname "Berg" give "Anna
            // Berg", a surname alone gives "Berg", and a forename alone gives "Anna". If both are
            // empty, the result is an empty string and the organisation is tried next.
            if (string.IsNullOrWhiteSpace(card.DisplayName))
            {
                card.DisplayName = card.Forename ?? string.Empty;
                if (!string.IsNullOrEmpty(card.Surname))
                {
                    if (!string.IsNullOrEmpty(card.DisplayName))
                        card.DisplayName += " ";
                    card.DisplayName += card.Surname;
                }
            }
            if (string.IsNullOrWhiteSpace(card.DisplayName))
                card.DisplayName = card.Organisation;
            // Thrown during the conversion loop in DoExport, so a single contact without a name
            // stops the whole export before any file is written.
            if (string.IsNullOrWhiteSpace(card.DisplayName))
                throw new Exception(_("No name found"));
            return card;
        }

        /// <summary>
        /// Adds nothing for an empty tag value; every address is marked as not preferred.
        /// </summary>
        private void AddMailAdress(VCard card, ERPExportEntity row, string tag, VSCType adrType)
        {
            var adr = ExportHelper.GetStringValue(row, tag, false);
            if (!string.IsNullOrEmpty(adr))
            {
                var mailAdr = new MailAdress {
                    Adress = adr,
                    IsPreferred = false,
                    Type = adrType
                };
                card.Mails.Add(mailAdr);
            }
        }

        /// <summary>
        /// Works like AddMailAdress, but also stores whether the number is a fax.
        /// </summary>
        private void AddPhone(VCard card, ERPExportEntity row, string tag, VSCType adrType, bool isFax)
        {
            var nr = ExportHelper.GetStringValue(row, tag, false);
            if (!string.IsNullOrEmpty(nr))
            {
                var phonemail = new PhoneNumber {
                    Number = nr,
                    IsPreferred = false,
                    Type = adrType,
                    IsFax = isFax
                };
                card.Telephone.Add(phonemail);
            }
        }

        private bool DoExportAsFilesInDir(IEnumerable<VCard> cards, out string message)
        {
            // Cards are keyed by their cleaned file name. If two contacts end up with the same
            // name, the later card gets a numbered name, so a file is written for each card.
            // Renaming also protects against files that already exist on disk.
            var vcfs = new Dictionary<string, string>();
            foreach (var card in cards)
            {
                // The display name is never blank here because ParseERPExportEntity throws
                // otherwise. The extension is added before the name is cleaned, so the cleaning is
                // applied to the whole file name.
                var name = card.DisplayName.ToString() + ".vcf";
                name = UtilityFunctions.CreateValidFileSystemName(name);
                // Example: a second "Anna Berg.vcf" becomes "Anna Berg (2).vcf", and a third
                // becomes "Anna Berg (3).vcf" because "(2)" is already a key.
                if (vcfs.ContainsKey(name))
                    name = CreateNextFileName(name, vcfs.Keys);
                vcfs[name] = card.ToVcf();
            }

            string foldername = null;
            // The folder dialog runs through the dispatcher, and its result comes back through the
            // captured foldername variable; all vcf texts are already built at this point.
            HelperService.ThreadDispatcher.Invoke(() => { return foldername = SelectExportFolder(); });

            message = null;
            // If the dialog is cancelled or no folder is chosen, the method returns false with no
            // message and writes no files. DoExport then reports failure as well.
            if (string.IsNullOrEmpty(foldername))
                return false;
            Logging.WriteInfo(@"### Begin export {0}: {1}", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);
            Logging.WriteInfo(@"### Target directory: {0}", new object[] { foldername });

            WindowStatus.WaitMessage = _("Writing export files...");

            int cntWritten = 0;
            foreach (var vcf in vcfs)
            {
                var path = UtilityFunctions.PathFileCombine(foldername, vcf.Key);
                // CreateNextFileName gets the full path but uses only its file name and extension,
                // so it returns a bare name that is combined with the folder again. It checks that
                // name against the files now in the folder, including files already written by
                // this loop.
                if (File.Exists(path))
                {
                    path = UtilityFunctions.PathFileCombine(foldername, CreateNextFileName(path, Directory.GetFiles(foldername).Select(p => Path.GetFileName(p))));
                }
                using (var stream = File.Open(path, FileMode.Create))
                {
                    // The text is written in the platform's default encoding; FileMode.Create
                    // replaces a file that is found at the path at open time.
                    using (var sw = new StreamWriter(stream, Encoding.Default))
                    {
                        sw.Write(vcf.Value);
                        Logging.WriteInfo(@"### Export File: {0}", path);
                        cntWritten++;
                    }
                }
            }
            // Adds an "s" to the word "file" unless exactly one file was written.
            Logging.WriteInfo(@"### {0} file{1} exported", cntWritten, cntWritten == 1 ? "" : "s");
            Logging.WriteInfo(@"### End export");
            return true;
        }

        /// <summary>
        /// Finds the first name of the form "name (n).ext" that is not in existingDestinations,
        /// compared case-insensitively in the current culture. A trailing "(n)" is split off and
        /// counting goes on from n+1; for example, "Report (4).vcf" yields "Report (5).vcf".
        /// Otherwise counting starts at 2, and "Report.vcf" gives "Report (2).vcf".
        /// </summary>
        private static string CreateNextFileName(string destination, IEnumerable<string> existingDestinations)
        {
            var rx = new System.Text.RegularExpressions.Regex(@"^(?<reststring>.*?)\s*\((?<count>\d+)\)$");
            string newDestination = string.Empty;
            string destName = Path.GetFileNameWithoutExtension(destination);
            string destExt = Path.GetExtension(destination);
            int nextCount = 2;
            var rxMatch = rx.Match(destName);
            if (rxMatch.Success)
            {
                // A digit run too large for an int makes Convert.ToInt32 throw an
                // OverflowException.
                nextCount = Convert.ToInt32(rxMatch.Groups["count"].Value);
                destName = rxMatch.Groups["reststring"].Value;
                nextCount++;
            }
            int currCount;
            // Each collision raises the count and restarts the scan; the loop ends after a full
            // pass with no match. When existingDestinations is null, the first candidate is
            // returned.
            do
            {
                currCount = nextCount;
                newDestination = destName + " (" + nextCount.ToString() + ")" + destExt;
                if (existingDestinations != null)
                {
                    foreach (var destItem in existingDestinations)
                    {
                        if (newDestination.Equals(destItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            nextCount++;
                            break;
                        }
                    }
                }
            } while (currCount != nextCount);
            return newDestination;
        }


        /// <summary>
        /// Opens at the last used folder if one is stored, saves the new choice, and returns null
        /// when the dialog is not confirmed with OK.
        /// </summary>
        private string SelectExportFolder()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var lastDir = GetStringSetting("LastExportFolder");
                if (!string.IsNullOrEmpty(lastDir))
                    dialog.SelectedPath = lastDir;
                if (dialog.ShowDialog(HelperService) == DialogResult.OK)
                {
                    if (dialog.SelectedPath != null)
                        SaveStringSetting("LastExportFolder", dialog.SelectedPath);
                    return dialog.SelectedPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Offers a .vcf save dialog that starts in the last export folder with the given name
        /// filled in, stores the chosen file's directory, and returns the full path or null on
        /// cancel.
        /// </summary>
        private string SelectExportFile(string filename)
        {
            var sfd = new SaveFileDialog();
            var lastDir = GetStringSetting("LastExportFolder");
            if (!string.IsNullOrEmpty(lastDir))
                sfd.InitialDirectory = lastDir;
            sfd.Filter = _("vCard Dateien (*.vcf)|*.vcf");
            sfd.CheckPathExists = true;
            sfd.FileName = filename + ".vcf";
            sfd.AddExtension = true;
            if (sfd.ShowDialog(HelperService) == DialogResult.OK)
            {
                var exportDir = Path.GetDirectoryName(sfd.FileName);
                if (exportDir != null)
                    SaveStringSetting("LastExportFolder", exportDir);
                return sfd.FileName;
            }
            return null;
        }

        private bool DoExportAsFile(IEnumerable<VCard> cards, out string message)
        {
            var sb = new StringBuilder();
            foreach (var card in cards)
            {
                // The cards are joined with a line break after each one, so the file holds all
                // contacts one after another.
                sb.AppendLine(card.ToVcf());
            }
            string filename = null;
            // A single card proposes its own display name as the file name; zero or several cards
            // propose the translated "vCards". With zero cards, an empty file is written.
            var initialFilename = UtilityFunctions.CreateValidFileSystemName(cards.Count() == 1 ? cards.FirstOrDefault().DisplayName : _("vCards"));
            HelperService.ThreadDispatcher.Invoke(() => { return filename = SelectExportFile(initialFilename); });

            message = null;
            // Cancelling the dialog returns false with no message, and no file is written.
            if (string.IsNullOrEmpty(filename))
                return false;
            Logging.WriteInfo(@"### Begin export {0}: {1}", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);
            Logging.WriteInfo(@"### Target file: {0}", filename);

            WindowStatus.WaitMessage = _("Writing export file...");
            using (var stream = File.Open(filename, FileMode.Create))
            {
                using (var sw = new StreamWriter(stream, Encoding.Default))
                {
                    sw.Write(sb.ToString());
                }
            }
            Logging.WriteInfo(@"### Export File: {0}", filename);
            Logging.WriteInfo(@"### End export");
            return true;
        }
    }
}
