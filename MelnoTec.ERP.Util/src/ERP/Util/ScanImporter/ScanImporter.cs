/*
 * Splits a scanned PDF into import batches by the barcodes printed on its pages and turns them
 * into ResXImportEntity objects with document and field-assignment actions. GetScanImportInfos
 * runs first: ParseBarcodePages renders every page at a resolution from FindBestResolution and
 * reads its barcodes. Then each page either opens a new ScanImportInfo through a barcode the ERP
 * connection resolves, or is appended to the current one. GetScanImportEntities takes those infos
 * with the same file, builds entities, attaches the chosen pages as new PDFs via ExtractPages and
 * applies each profile's field assignments, filling %name% placeholders from named groups of the
 * barcode regex. Page numbers are 1-based throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MelnoTec.Common;
using MelnoTec.Common.ResXImport;
using MelnoTec.ERP.Connection;
using DevExpress.Pdf;

namespace MelnoTec.ERP.Util.ScanImporter
{
    /// <summary>
    /// Both public entry points load the PDF from the file name themselves, so the infos from
    /// GetScanImportInfos must be passed back with the same file for their page numbers to match.
    /// </summary>
    public class PDFExtractor
    {
        private IPDFExtractor mf;

        /// <summary>
        /// The IPDFExtractor given here is used for progress messages, for the ERP connection that
        /// resolves barcodes, and for the optional view action's barcode config and dialog
        /// reference.
        /// </summary>
        public PDFExtractor(IPDFExtractor iPDFExtractor)
        {
            mf = iPDFExtractor;
        }

        /// <summary>
        /// Processes only infos with IsValid, in list order. The entity variable carries over
        /// between infos: an info that neither adds to an existing entity nor creates an entry, or
        /// one that adds to an existing entity without an EntityId, attaches its pages to the
        /// entity the previous info left. Throws when a valid info has no pages.
        /// </summary>
        public ResXImportEntityCollection GetScanImportEntities(string fileName, List<ScanImportInfo> importInfo)
        {
            var res = new ResXImportEntityCollection();
            ResXImportEntity entity = null;
            // Only entities created as new entries get a scan profile here, so field assignments
            // are applied to those alone.
            Dictionary<ResXImportEntity, ERPScanProfile> entityScanProfileDict = new Dictionary<ResXImportEntity, ERPScanProfile>();
            // Named-group values from the barcode regex per new entity; later infos that fall back
            // to the same entity add to it or overwrite its keys.
            Dictionary<ResXImportEntity, Dictionary<string, string>> barcodeFieldDatas = new Dictionary<ResXImportEntity, Dictionary<string, string>>();
            using (var proc = new PdfDocumentProcessor())
            {
                proc.LoadDocument(fileName);

                foreach (var g in importInfo.Where(s => s.IsValid))
                {
                    if (!g.AddToExisting && g.ScanConfig.CreateEntry)
                    {
                        entity = new ResXImportEntity();
                        barcodeFieldDatas[entity] = new Dictionary<string, string>();
                        entity.RefId = g.RefId;
                        entity.CreateNewEntity = true;
                        res.Entities.Add(entity);
                        entityScanProfileDict[entity] = g.ScanProfile;
                    }
                    else if (g.AddToExisting)
                    {
                        if (g.EntityId.HasValue)
                        {
                            // Infos for the same existing entity id share one entity, so their
                            // actions collect on it; no scan profile is recorded for it.
                            entity = res.Entities.FirstOrDefault(s => s.EntityId == g.EntityId);
                            if (entity == null)
                            {
                                entity = new ResXImportEntity();
                                entity.RefId = g.RefId;
                                entity.CreateNewEntity = false;
                                entity.EntityId = g.EntityId;
                                res.Entities.Add(entity);
                            }
                        }
                    }

                    if (!g.AddToExisting && entity != null && barcodeFieldDatas.ContainsKey(entity))
                    {
                        if (!string.IsNullOrEmpty(g.ScanConfig?.BarcodeRegex))
                        {                            
                            Regex reg = new Regex(g.ScanConfig.BarcodeRegex);
                            Match match = reg.Match(g.Barcode.Barcode);
                            if (match.Success)
                            {
                                // GetGroupNames also returns numbered groups, so the whole match
                                // is stored under "0" next to the named ones; e.g. (?<Nr>\d+) on
                                // "A4711" gives "0"="4711" and "Nr"="4711".
                                foreach (var towGroupName in reg.GetGroupNames())
                                {
                                    Group matchGroup = match.Groups[towGroupName];
                                    // Groups that took no part in the match are skipped, leaving
                                    // any earlier value for that key in place.
                                    if (matchGroup?.Success == true)
                                    {
                                        barcodeFieldDatas[entity][towGroupName] = matchGroup.Value; 
                                    }
                                }
                            }
                        }
                    }
                    if (g.Pages.Count > 0)
                    {
                        // check the datatype of the field
                        ResXImportAction action = null;

                        // Document fields get a single-document assignment; DocList fields get a
                        // directory entry with ".pdf" appended to the display name. Any other data
                        // type leaves action null, so the pages are not attached.
                        if (g.ScanConfig.Field.DataType == ERPDataType.Document)
                        {
                            action = new ResXImportAssignDocumentAction
                            {
                                FieldName = g.ScanConfig.Field.FieldName,
                                DefaultFileName = g.ScanConfig.Field.DisplayName,
                                DefaultFileNameExtension = ".pdf",
                                DoOcR = g.ScanConfig.DoOCR
                            };
                        }

                        else if (g.ScanConfig.Field.DataType == ERPDataType.DocList)
                        {
                            action = new ResXImportAddDocumentToDirectoryAction
                            {
                                FieldName = g.ScanConfig.Field.FieldName,
                                DefaultFileName = g.ScanConfig.Field.DisplayName + ".pdf",
                                DoOCR = g.ScanConfig.DoOCR
                            };
                        }

                        if (action != null)
                        {
                            entity.Actions.Add(action);
                            // The extracted PDF is stored in Data keyed by the action object, with
                            // pages in the order of g.Pages.
                            res.Data.Add(action, ExtractPages(proc, g.Pages));
                        }
                    }
                    else
                    { 
                        // An empty page list, e.g. a SkipPage barcode page directly followed by
                        // the next barcode page, aborts the whole import.
                        throw new Exception(Translator._($"keine Seiten für ein Scanprofil gefunden."));
                    }
                }
            }

            // Jetzt noch die Feldzuweisungen ausarbeiten
            foreach (var entryPair in res.Entities)
            {
                if (entityScanProfileDict.TryGetValue(entryPair, out ERPScanProfile scanProfile))
                {
                    if (scanProfile?.FieldAssignment?.Any() == true)
                    {
                        Dictionary<string, string> barcodeFieldDict = null;
                        barcodeFieldDatas.TryGetValue(entryPair, out barcodeFieldDict);
                        ProcessFieldAssignments(entryPair, scanProfile.FieldAssignment, barcodeFieldDict);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns one info per page whose barcode resolves, in page order; pages without one are
        /// appended to the most recent info. Page 1 must open a valid info that adds to an existing
        /// entity or creates an entry, otherwise an exception stops the import. The first
        /// unassigned page after an invalid info ends the scan, leaving later pages out.
        /// </summary>
        public List<ScanImportInfo> GetScanImportInfos(string filename)
        {
            using (var proc = new PdfDocumentProcessor())
            {
                proc.LoadDocument(filename);

                int maxpage;
                var pageinfos = ParseBarcodePages(proc, out maxpage);

                mf.SetWaitMessage(Translator._($"ermittle Entität durch Barcode..."));
                var res = new List<ScanImportInfo>();
                ScanImportInfo scanInfo = null;

                foreach (var pageprocessing in pageinfos)
                {
                    mf.SetWaitSubMessage(Translator._("Seite {0} von {1}...", pageprocessing.GetPageCount(), maxpage));

                    bool pageIsUsed = false;
                    if (pageprocessing.GetBarcodes() != null)
                    {
                        foreach (var barcode in pageprocessing.GetBarcodes())
                        {
                            // Only the first resolving barcode on a page counts. ResolveBarcodes
                            // also returns true for an unresolved barcode that still names a
                            // profile, so such a page starts an invalid info.
                            if (ResolveBarcodes(pageprocessing.GetPageCount(), barcode, ref scanInfo))
                            {
                                res.Add(scanInfo);
                                pageIsUsed = true;
                                break;
                            }
                        }
                    }

                    if (pageprocessing.GetPageCount() == 1)
                    {
                        if (!pageIsUsed || !scanInfo.IsValid)
                        {
                            throw new Exception(Translator._($"Seite 1 ist nicht zugewiesen oder ungültig. Import abgebrochen, bevor unzugewiesene Seiten erzeugt werden."));
                        }
                        else if (!scanInfo.AddToExisting && !scanInfo.ScanConfig.CreateEntry)
                        {
                            throw new Exception(Translator._($"Erste Seite eines Vorgangs darf, darf kein Hinzufügen zu einem existierendem Vorgang sein. Import abgebrochen, bevor unzugewiesene Seiten erzeugt werden."));
                        }
                    }

                    // E.g. barcodes on pages 1 and 4 of a 5-page file give infos with pages
                    // [1,2,3] and [4,5], barcode pages included unless SkipPage.
                    if (!pageIsUsed)
                    {
                        if (scanInfo == null || !scanInfo.IsValid)
                        {
                            break;
                        }

                        scanInfo.Pages.Add(pageprocessing.GetPageCount());
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Reads barcodes on every page before any is resolved; maxpage returns the document's page
        /// count for the progress text.
        /// </summary>
        private List<ScanBatch> ParseBarcodePages(PdfDocumentProcessor proc, out int maxpage)
        {
            maxpage = proc.Document.Pages.Count;
            mf.SetWaitMessage(Translator._($"lese Barcodes ..."));

            List<ScanBatch> res = new List<ScanBatch>();

            for (int curpage = 1; curpage <= maxpage; curpage++)
            {
                mf.SetWaitSubMessage(Translator._("Seite {0} von {1}...", curpage, maxpage));

                ScanBatch pagematch = GetBarcodePage(proc, curpage);
                pagematch.SetBarcodes(ReadBarcodes(pagematch.GetImageData(), mf.ViewAction?.BarcodeConfig));
                // The bitmap bytes are dropped once read, so the list keeps only barcodes and page
                // numbers.
                pagematch.SetImageData(null);

                res.Add(pagematch);
            }

            return res;
        }

        /// <summary>
        /// Reads the barcodes of a rendered page within the configured area (in percent of the
        /// page), of the configured types, lengths and reading directions; without a config every
        /// barcode on the page counts. Positions are in pixels of the page image.
        /// </summary>
        private static BarcodeInfo[] ReadBarcodes(byte[] imageData, ERPBarcodeConfig config)
        {
            using (var page = new System.Drawing.Bitmap(new MemoryStream(imageData)))
            {
                var area = new System.Drawing.Rectangle(0, 0, page.Width, page.Height);
                // Percentages use integer arithmetic; e.g. on a 2480x3508 image, Left 50, Top 0,
                // Right 100, Bottom 25 give 1240,0 to 2480,877. An empty or inverted area falls
                // back to the whole page.
                if (config != null && config.AreaRight > config.AreaLeft && config.AreaBottom > config.AreaTop)
                {
                    area = System.Drawing.Rectangle.FromLTRB(page.Width * config.AreaLeft / 100, page.Height * config.AreaTop / 100, page.Width * config.AreaRight / 100, page.Height * config.AreaBottom / 100);
                }

                var reader = new ZXing.BarcodeReader { AutoRotate = true };
                reader.Options.TryHarder = true;
                // Type names are compared without case and underscores ("code39" is CODE_39).
                var types = config?.BarcodeTypes?.Select(t => t.Replace("_", string.Empty)).ToList();
                var formats = Enum.GetValues(typeof(ZXing.BarcodeFormat)).Cast<ZXing.BarcodeFormat>()
                    .Where(f => types?.Contains(f.ToString().Replace("_", string.Empty), StringComparer.OrdinalIgnoreCase) == true).ToList();
                // When no configured type matches a ZXing format, PossibleFormats stays unset and
                // the reader's defaults apply.
                if (formats.Any())
                {
                    reader.Options.PossibleFormats = formats;
                }

                using (var part = page.Clone(area, page.PixelFormat))
                {
                    // DecodeMultiple may return null when nothing is found. Points come from the
                    // cropped image and are shifted back by the area's left and top. A MaxLength
                    // of zero or below means no upper limit, and with none of the four direction
                    // flags set every direction passes.
                    return (reader.DecodeMultiple(part) ?? new ZXing.Result[0])
                        .Where(r => config == null || (r.Text.Length >= config.MinLength && (config.MaxLength <= 0 || r.Text.Length <= config.MaxLength)))
                        .Select(r => new BarcodeInfo
                        {
                            Barcode = r.Text,
                            Type = r.BarcodeFormat.ToString(),
                            Left = area.Left + (int)r.ResultPoints.Min(p => p.X),
                            Top = area.Top + (int)r.ResultPoints.Min(p => p.Y),
                            Right = area.Left + (int)r.ResultPoints.Max(p => p.X),
                            Bottom = area.Top + (int)r.ResultPoints.Max(p => p.Y),
                            Direction = GetDirection(r.ResultPoints)
                        })
                        .Where(b => config == null || !(config.LeftToRight || config.RightToLeft || config.TopToBottom || config.BottomToTop)
                            || (b.Direction == BarcodeDirection.LeftToRight && config.LeftToRight) || (b.Direction == BarcodeDirection.RightToLeft && config.RightToLeft)
                            || (b.Direction == BarcodeDirection.TopToBottom && config.TopToBottom) || (b.Direction == BarcodeDirection.BottomToTop && config.BottomToTop))
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// The reading direction on the page: from the first to the last point of a 1D barcode, from
        /// the top left to the top right finder pattern of a 2D one (image y grows downwards).
        /// </summary>
        private static BarcodeDirection GetDirection(ZXing.ResultPoint[] points)
        {
            // With fewer than two points no direction can be measured, so LeftToRight is returned.
            if (points == null || points.Length < 2)
            {
                return BarcodeDirection.LeftToRight;
            }
            var from = points.Length > 2 ? points[1] : points[0];
            var to = points.Length > 2 ? points[2] : points[points.Length - 1];
            float dx = to.X - from.X, dy = to.Y - from.Y;
            // Ties go to horizontal; e.g. from (10,50) to (10,200) gives dx 0 and dy 150, so
            // TopToBottom, while dx -80 with dy 30 gives RightToLeft.
            if (Math.Abs(dx) >= Math.Abs(dy))
            {
                return dx >= 0 ? BarcodeDirection.LeftToRight : BarcodeDirection.RightToLeft;
            }
            return dy >= 0 ? BarcodeDirection.TopToBottom : BarcodeDirection.BottomToTop;
        }

        /// <summary>
        /// Handles each assignment in order: an Expression ensures an expression action for the
        /// field, and a non-empty Value a value action. In both cases the first action of another
        /// type with that field name, including a document action, is removed first. With both set,
        /// the value step finds the just-added expression action and replaces it unless it is a
        /// ResXImportAssignValueAction.
        /// </summary>
        public void ProcessFieldAssignments(ResXImportEntity entity, IEnumerable<ERPScanProfileFieldAssignment> fieldAssignment, Dictionary<string, string> barcodeFields = null)
        {
            foreach (var item in fieldAssignment)
            {
                var action = entity.Actions.FirstOrDefault(s=> s.FieldName == item.FieldName);

                if (!string.IsNullOrEmpty(item.Expression))
                {
                    if (action is ResXImportAssignExpressionAction ac)
                    {
                        ac.Expression = item.Expression;
                        ac.AdditionalValues = barcodeFields;
                        ac.Overwrite = true;
                    }
                    else
                    {
                        // Not matching type. Remove if existing!
                        if (action != null)
                        {
                            entity.Actions.Remove(action);
                        }

                        entity.Actions.Add(new ResXImportAssignExpressionAction
                        {
                            FieldName = item.FieldName,
                            Expression = item.Expression,
                            Overwrite = true,
                            AdditionalValues = barcodeFields
                        });
                    }
                }

                if (item.Value != null && item.Value != string.Empty)
                {
                    var value = item.Value;
                    // Each %key% becomes its group value, a null value empty text; e.g. "A-%Nr%"
                    // with Nr="4711" becomes "A-4711". Placeholders without a matching key stay as
                    // written.
                    if (barcodeFields != null && barcodeFields.Any())
                    {
                        foreach (var barcodeField in barcodeFields)
                        {
                            var name = $"%{barcodeField.Key}%";
                            if (value.Contains(name))
                            {
                                value = value.Replace(name, barcodeField.Value ?? string.Empty);
                            }
                        }
                    }

                    action = entity.Actions.FirstOrDefault(s => s.FieldName == item.FieldName);
                    if (action is ResXImportAssignValueAction ac)
                    {
                        ac.Value = value;
                    }
                    else
                    {
                        // Not matching type. Remove if existing!
                        if (action != null)
                        {
                            entity.Actions.Remove(action);
                        }

                        entity.Actions.Add(new ResXImportAssignValueAction
                        {
                            FieldName = item.FieldName,
                            Value = value
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new PDF from the given 1-based page numbers, in the given order, and returns
        /// its bytes.
        /// </summary>
        public byte[] ExtractPages(PdfDocumentProcessor proc, IEnumerable<int> pages)
        {
            // Erzeuge ein Leeres PDF und füge alle gesuchte Seiten ein.
            using (var empty = new PdfDocumentProcessor())
            {
                empty.CreateEmptyDocument();

                foreach (var p in pages)
                {
                    var index = p - 1;
                    empty.Document.Pages.Add(proc.Document.Pages[index]);
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    empty.SaveDocument(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Passes the barcode's text, type, position and direction to the ERP connection, with
        /// dialog reference 0 when there is no view action. On success it builds a valid info whose
        /// field must be Document or DocList, else it throws; the barcode page joins the info
        /// unless SkipPage. A failed lookup that still returns a profile gives an invalid info and
        /// true. Any other failure is logged, returns false and leaves info unchanged.
        /// </summary>
        private bool ResolveBarcodes(int pageNo, BarcodeInfo barcode, ref ScanImportInfo info)
        {
            if (mf.ERPConnection.ResolveBarcode(
                    mf.ViewAction?.DialogRef ?? 0,
                    barcode.Barcode, barcode.Type,
                    barcode.Left, barcode.Top, barcode.Right, barcode.Bottom, barcode.Direction,
                    false,
                    out var entityId, out var refId, out var existing, out var scanconfig, out var profile)
                )
            {
                info = new ScanImportInfo();
                info.EntityId = entityId;
                info.RefId = refId;
                info.AddToExisting = existing;
                info.ScanProfile = profile;
                info.ScanConfig = scanconfig;
                info.Barcode = barcode;
                info.IsValid = true;
                if (info.ScanConfig.Field.DataType != ERPDataType.Document && info.ScanConfig.Field.DataType != ERPDataType.DocList)
                {
                    throw new Exception(Translator._("Die Seite {0} wurde einem Barcode für Dokumentenerstellung zugewiesen. Der Barcode hat ein nicht unterstütztes Feld '{1}'.", pageNo, info.ScanConfig.Field.DisplayName));
                }

                if (!scanconfig.SkipPage)
                {
                    info.Pages.Add(pageNo);
                }
                return true;
            }
            else if (profile != null)
            {
                info = new ScanImportInfo
                {
                    IsValid = false,
                    ScanProfile = profile,
                    ScanConfig = scanconfig,
                    Barcode = barcode
                };
                return true;
            }
            Logging.WriteError("Kann nicht in Seite " + pageNo.ToString() + " den Barcode '" + barcode.Barcode);
            return false;
        }

        /// <summary>
        /// At least 300, raised to the highest resolution of the images placed on the page, capped
        /// at 600; e.g. images at 200 and 450 give 450, one at 720 gives 600. Any error while
        /// walking the page commands gives 300.
        /// </summary>
        private int FindBestResolution(PdfPage p)
        {
            int defaultResolution = 300;
            try
            {
                ImagePlacements.ImagePlacementWalker parser = new ImagePlacements.ImagePlacementWalker();

                parser.Walk(p.Commands);

                foreach (ImagePlacements.ImagePlacement res in parser.GetPlacements())
                {
                    defaultResolution = (int)Math.Min(Math.Max(defaultResolution, res.GetResolution()), 600);
                }

                return defaultResolution;
            }
            catch (Exception ex)
            {
                Logging.WriteDebug(ex.Message);
                return 300;
            }
        }

        private ScanBatch GetBarcodePage(PdfDocumentProcessor proc, int pageNo)
        {
            lock (this)
            {

                ScanBatch res = new ScanBatch();
                res.SetPageCount(pageNo);

                // The argument is 1-based, the document's page list 0-based.
                var page = proc.Document.Pages[pageNo - 1];
                var initialResolution = PdfPageRenderingParameters.CreateWithResolution(FindBestResolution(page));

                using (var img = proc.CreateBitmap(pageNo, initialResolution))
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        // Saved as BMP bytes, which ReadBarcodes loads back into a Bitmap.
                        img.Save(memStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        res.SetImageData(memStream.ToArray());
                    }

                    return res;
                }
            }
        }

    }

    /// <summary>
    /// One batch from the scan: the resolved barcode, the ERP target, the scan config and profile,
    /// and the 1-based pages collected for it. IsValid is false when the barcode named a profile
    /// but did not resolve.
    /// </summary>
    public class ScanImportInfo
    {
        private readonly List<int> pages = new List<int>();
        private bool addToExisting;
        private bool isvalid;
        private BarcodeInfo barcode;
        private int? entityId;
        private int refId;

        public ScanImportInfo()
        {
        }

        public List<int> Pages => pages;

        public bool AddToExisting
        {
            get => addToExisting;
            set => addToExisting = value;
        }

        public bool IsValid
        {
            get => isvalid;
            set => isvalid = value;
        }

        public BarcodeInfo Barcode
        {
            get => barcode;
            set => barcode = value;
        }

        public int? EntityId
        {
            get => entityId;
            set => entityId = value;
        }

        public int RefId
        {
            get => refId;
            set => refId = value;
        }

        private ERPScanConfig scanConfig;

        public ERPScanConfig ScanConfig
        {
            get => scanConfig;
            set => scanConfig = value;
        }

        private ERPScanProfile scanProfile;

        public ERPScanProfile ScanProfile
        {
            get => scanProfile;
            set => scanProfile = value;
        }

        /// <summary>
        /// Null without a profile, the profile name without a config, otherwise the profile name
        /// followed by the config field's display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (ScanProfile == null)
                {
                    return null;
                }
                if (ScanConfig == null)
                {
                    return ScanProfile.DisplayName;
                }
                return $"{ScanProfile.DisplayName} bearbeitet Feld '{ScanConfig.Field.DisplayName}'";
            }
        }

    }
}
