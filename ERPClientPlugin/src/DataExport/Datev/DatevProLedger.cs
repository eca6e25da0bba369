/*
 * Holds one booking line of the ledger export with its attached document and turns that document
 * into an archive entry. The export and counter accounts and the account flag are derived from
 * BPAccountNo, AccountNo, Amount, IsEK and SaveBPAccountAsAccount. SetDocument fills either File
 * or DocumentLink from a link string, so it has to run before GetDocumentLink, FileName or
 * GetExportDoc. GetExportDoc then needs File to be set.
 */
using System;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

using static MelnoTec.Common.i18n6f75;
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    using Connection = MelnoTec.DMS.App.Connect.Connection;
    /**
     * Repräsentiert eine Zeile im DATEV PRO-Format.
     *
     */
    internal class DatevProLedger
    {
        #region Export Fields Pro-String
        // Umsatz: positiv = Soll, negativ = Haben
        private string m_documentName;
        /// <summary>
        /// When true, the business-partner account is exported as the account and AccountNo as the
        /// counter account. When false, the two roles swap, which also flips the flag chosen in
        /// AmountIdentifier.
        /// </summary>
        public bool SaveBPAccountAsAccount { get; set; } = true;

        public Decimal Amount { get; set; }

        public string AmountIdentifier
        {
            // Picks DATEV_FLAG_SACHKONTO when the comparison of the sign with IsEK differs from
            // SaveBPAccountAsAccount, otherwise DATEV_FLAG_DEBITOR. Take the default true with
            // IsEK false: for Amount 100, true==false is false and false!=true is true, giving
            // SACHKONTO. For Amount -100, the comparison is true and true!=true is false, giving
            // DEBITOR. Zero counts as not positive.
            get { return ((Amount > 0 == IsEK) != SaveBPAccountAsAccount) ? Flags.DATEV_FLAG_SACHKONTO : Flags.DATEV_FLAG_DEBITOR; }
        }

        /// <summary>
        /// The sign is carried by AmountIdentifier, so the amount itself is written as its
        /// magnitude.
        /// </summary>
        public Decimal AbsAmount
        {
            get { return Math.Abs(Amount); }
        }

        /// <summary>
        /// This property and ExportCounterAccountNo always return the two account numbers in
        /// opposite roles.
        /// </summary>
        public int? ExportAccountNo
        {
            get
            {
                if (SaveBPAccountAsAccount == false)
                    return AccountNo;
                else
                    return BPAccountNo;
            }
        }

        public int? ExportCounterAccountNo
        {
            get
            {
                if (SaveBPAccountAsAccount == false)
                    return BPAccountNo;
                else
                    return AccountNo;
            }
        }

        // Kontonummer
        public int? BPAccountNo { get; set; }

        public string CurrenyCode { get; set; }

        public DateTime Date { get; set; }

        // Leistungsdatum
        public DateTime? PerformanceDate { get; set; }

        public string InvoiceId { get; set; }

        public string InvoiceId2 { get; set; }

        public bool IsEK { get; set; }

        // Postentext
        public string BookingText { get; set; }

        // EU-Mitgliedstaat und USt-IdNr
        public string EUState_VatId { get; set; }

        public int? AssesmentYear { get; set; }

        public string Kost1 { get; set; }
        public string Kost2 { get; set; }

        public decimal? KostAmount { get; set; }

        public DateTime? KostDate { get; set; }

        public int? AccountNo { get; set; }

        // Buchungsschlüssel
        public int? BuCode { get; set; }

        // DigitalerBeleg Document Link
        public string GetDocumentLink()
        {
            // An explicit DocumentLink takes precedence over the file, and the DMS id and link are
            // joined with a NUL character. An empty result means there is no document.
            if (!string.IsNullOrEmpty(DocumentLink))
                return DMSId + "\0" + DocumentLink;

            if (!HasDocument)
                return string.Empty;

            // The file id gets the same &FILEID& marker that SetDocument appends in link mode.
            return DMSId + "\0" + File.Id + "&FILEID&";
        }

        public string DMSId
        {
            get; set;
        }

        public bool HasDocument
        {
            get
            {
                return File != null;
            }
        }

        public string FileName
        {
            get
            {
                if (!HasDocument)
                    return string.Empty;

                // Id abc with Name Rechnung.pdf gives abc.pdf; a name without an extension gives
                // just the id.
                return File.Id + Path.GetExtension(File.Name);

            }
        }

        public DocumentUploadDoc GetExportDoc(ConnectionAddon addon, bool addLink)
        {
            // Add File entry
            DocumentUploadDoc fileEntry = new DocumentUploadDoc();
            // Upper-cased so that DocumentUploadDefinition.AddDocument, which compares ids
            // exactly, keeps one entry per file whatever the case of the id.
            fileEntry.Id = File.Id.ToUpper();
            fileEntry.FileName = FileName;
            fileEntry.Description = DocumentName;
            fileEntry.ChangeDate = this.File.Modified;
            fileEntry.CreationDate = this.File.Created;

            if (addLink)
            {
                ///Den DMS-Link zur GUID-Datei hinzufügen
                string dmsLink = DMSLinkHelper.CreateLink(addon.Connection, File.Id);
                // Only a leading dms: prefix of four characters is removed; other link forms are
                // kept as they are.
                if (dmsLink.StartsWith("dms:"))
                    dmsLink = dmsLink.Substring(4);

                string filePath = UtilityFunctions.PathFileCombine(File.Path, File.Name);
                fileEntry.Notes = "Dokument im dms-System unter folgendem Pfad: " + filePath + "\r\nLink: " + dmsLink;
            }

            #region Ablageort

            // Levels are nested, and each one is added only when every earlier level is non-blank.
            // Storage1 and Storage3 set with Storage2 blank yield level 1 alone. Only level 2
            // carries a number.
            if (string.IsNullOrWhiteSpace(DocumentStorage1) == false)
            {
                fileEntry.Location.Add(new DocumentLocationPart() { Level = 1, Text = DocumentStorage1 });

                if (string.IsNullOrWhiteSpace(DocumentStorage2) == false)
                {
                    fileEntry.Location.Add(new DocumentLocationPart() { Level = 2, Text = DocumentStorage2, Number = DocumentStorage2Id });

                    if (string.IsNullOrWhiteSpace(DocumentStorage3) == false)
                    {
                        fileEntry.Location.Add(new DocumentLocationPart() { Level = 3, Text = DocumentStorage3 });

                        if (string.IsNullOrWhiteSpace(DocumentStorage4) == false)
                        {
                            fileEntry.Location.Add(new DocumentLocationPart() { Level = 4, Text = DocumentStorage4 });

                        }
                    }
                }
            }
            #endregion
            return fileEntry;
        }

        public decimal? DiscountAmount { get; set; }

        /// <summary>
        /// Wird für die Gruppierung verwendet, wenn mehrere Rechnungen in eine Zeile gruppiert werden sollen.
        /// </summary>
        public DateTime GroupDate { get; set; }
        #endregion Export Fields Pro-String

        /// <summary>
        /// Returns false with a user message when the link can't be resolved, the file can't be
        /// found or the user lacks read permission. An empty link clears File and DocumentLink and
        /// returns true.
        /// </summary>
        public bool SetDocument(ConnectionAddon addon, string documentLink, bool asLink, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(documentLink))
            {
                File = null;
                DocumentLink = null;
            }
            else
            {
                string dmsLink = string.Empty;
                try
                {
                    // check if dms link is valid
                    dmsLink = DMSHelper.GetLinkLink(addon.Connection, documentLink);
                }
                catch (Exception ex)
                {
                    message = "Der Link '" + dmsLink + "' für die Rechnung ist ungültig. Der Export wird nicht durchgeführt bitte prüfen Sie den Inhalt von BBS bzw Documentelink im ERP. Fehler:\r\n ";
                    Logging.WriteException(ex);
                    return false;
                }


                // Link mode stores a generated link in DocumentLink and leaves File as it is.
                if (asLink)
                {
                    string dmsId;
                    string docId;
                    DMSHelper.SplitDMSLink(addon.Connection, dmsLink, out dmsId, out docId);
                    string link = addon.Connection.GenerateLink(dmsId, docId, LinkFlags.Asgn, true, true);
                    DocumentLink = new DMSLink(dmsId, link) + "&FILEID&";
                }
                else
                {
                    try
                    {
                        // build the DVM-Link and set the file 
                        if (!string.IsNullOrEmpty(dmsLink))
                        {
                            File = DMSHelper.GetFileFromDMSLink(addon.Connection, dmsLink);

                            // Read permission on the file is required; without it the line is
                            // rejected, with File already assigned.
                            if (addon.Connection.GetCredentials(File.Id).Any(c => c == Credential.Read) == false)
                            {
                                message = "Die Rechnung '" + File.Name + "' kann vom Benutzer nicht exportiert werden!    Der Export wird nicht durchgeführt!";
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        message = "Die Datei " + "'" + dmsLink + "'" + " kann nicht identifiziert werden.    Der Export wird nicht durchgeführt!";
                        return false;
                    }
                }
            }
            return true;
        }

        public string DocumentLink { get; set; }

        public FileDataInfo File { get; set; }

        public string DocumentName
        {
            get
            {
                // Falls back to the file name, and then to an empty string when there is no file.
                if (string.IsNullOrEmpty(m_documentName) == true)
                    return File?.Name ?? string.Empty;

                return m_documentName;
            }

            set
            {
                m_documentName = value;
            }
        }

        #region Ablageort

        public string DocumentStorage1 { get; set; }

        public string DocumentStorage2 { get; set; }

        public string DocumentStorage2Id { get; set; }

        public string DocumentStorage3 { get; set; }

        public string DocumentStorage4 { get; set; }

        #endregion

        public DatevProLedger Clone()
        {
            return TypeMapping.MapTo<DatevProLedger, DatevProLedger>(this);
        }
    }
}
