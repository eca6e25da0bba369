using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util.ScanImporter;
using MelnoTec.Scanning.ScanGui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    /// <summary>
    /// Helper class to handle operations related to the import of scans
    /// </summary>
    internal class DocumentImportHelper
    {
        private readonly IParentWindow _parentWnd;

        private IPdfCreator _pdfCreator;

        private PDFExtractor _pdfExtractor;

        /// <summary>
        /// Constructor for the <see cref="DocumentImportHelper"/>
        /// </summary>
        /// <param name="parentWnd">Target parent window, needed for invoking purposes</param>
        /// <param name="creator">PDF Creator from <see cref="ScanImporter"/></param>
        /// <param name="extractor">PDF Extractor from <see cref="ScanImporter"/></param>
        internal DocumentImportHelper(IParentWindow parentWnd, IPdfCreator creator, PDFExtractor extractor)
        {
            _parentWnd = parentWnd;
            PdfCreator = creator;
            PdfExtractor = extractor;
        }

        internal IPdfCreator PdfCreator
        {
            get => _pdfCreator;
            private set => _pdfCreator = value;
        }

        internal PDFExtractor PdfExtractor
        {
            get => _pdfExtractor;
            private set => _pdfExtractor = value;
        }

        internal string DefaultExtension => PdfCreator?.DefaultExtension ?? ".tif";

        /// <summary>
        /// Handles the import of a document / scan
        /// </summary>
        /// <param name="model">Target property model; must be <see cref="EntityDocumentPropertymodel"/> otherwise nothing will be performed</param>
        /// <param name="data">Data to be import</param>
        /// <param name="importCounter">Counter for generating unique name</param>
        /// <param name="doOcr">Option to perform OCR afterwards or not</param>
        /// <returns>True if the import was successful</returns>
        internal Task<bool> ImportDocument(EntityPropertyModelBase model, byte[] data, int importCounter = 0,
            bool doOcr = false)
        {
            // The task is created but not started. The caller must start it, for example with
            // Start or RunSynchronously, or awaiting it never completes.
            return new Task<bool>(() =>
            {
                if (model is not EntityDocumentPropertymodel docModel)
                {
                    Logging.WriteError($"Cannot upload document, because {nameof(model)} is not of type {nameof(EntityDocumentPropertymodel)}");
                    return false;
                }

                // The name is the field's display name plus a timestamp to the second. A counter
                // of 2 adds "_(2)" before the extension, so several imports within the same second
                // still get distinct names.
                string name = $"{docModel.DisplayName}_{DateTime.Now:yyyyMMdd_HHmmss}";

                if (importCounter > 0)
                {
                    name += $"_({importCounter})";
                }

                // This becomes ".tif" when no PDF creator is set.
                name += DefaultExtension;

                bool success = true;

                try
                {
                    // The stream is disposed when this block ends, so the upload must have
                    // finished reading it by then.
                    using (var stream = new MemoryStream(data))
                    {
                        // When called from another thread, the upload is marshalled to the parent
                        // window's thread. Without a parent window, it runs directly on the task's
                        // thread.
                        if (_parentWnd?.InvokeRequired ?? false)
                        {
                            _parentWnd.Invoke(() => { docModel.UploadFileInternal(name, stream); });
                        }
                        else
                        {
                            docModel.UploadFileInternal(name, stream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only log that something went wrong; the failure is reported through the result
                    Logging.WriteError($"Failed to upload document {docModel.DisplayName}.", ex);
                    // The exception is not rethrown. The caller only sees false.
                    success = false;
                }

                // OCR is requested even when the upload failed.
                if (doOcr)
                {
                    docModel.PerformOCR(false);
                }

                return success;
            });
        }

        /// <summary>
        /// Performs the field assignment as defined by the given <see cref="ERPScanProfile"/>
        /// The given <see cref="EntityEditModel"/> is changed in place!
        /// </summary>
        /// <param name="dialogModel">The current <see cref="EntityEditModel"/> which shall be changed</param>
        /// <param name="profile">Profile containing the assignments / mapping</param>
        internal void PerformFieldAssignments(EntityEditModel dialogModel, ERPScanProfile profile)
        {
            foreach (var assignment in profile.FieldAssignment)
            {
                // Only the first field with a matching name is used. Later duplicates are ignored.
                var propModel = dialogModel.FieldList.FirstOrDefault(a => a.FieldName == assignment.FieldName);
                if (propModel == null)
                {
                    Logging.WriteError("Failed to assign field from profile, because field '{0}' could not be found.",
                        assignment.FieldName);
                    continue;
                }

                // Fields that are not primitive are skipped without logging.
                if (propModel is not IPrimitiveProperty prop)
                {
                    continue;
                }

                try
                {
                    // An expression takes precedence over a fixed value.
                    if (!string.IsNullOrEmpty(assignment.Expression))
                    {
                        dialogModel.FieldList.AssignExpression(assignment.Expression, prop);
                    }
                    else
                    {
                        // A null value means no assignment. An empty string is set as it is,
                        // without type conversion.
                        if (assignment.Value != null)
                        {
                            Type t = prop.ValueType;
                            object value = assignment.Value;
                            if (!String.IsNullOrEmpty(assignment.Value))
                            {
                                value = Helper.ConvertToType(value, t);
                            }
                            prop.SetPropertyValue(value);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing assignment is logged and does not stop the remaining ones.
                    Logging.WriteError("Exception when trying to set profile-based field value", ex);
                }
            }
        }

        /// <summary>
        /// Determines what <see cref="EntityPropertyModelBase"/> shall be imported
        /// </summary>
        /// <param name="dialogModel">Overlying <see cref="EntityEditModel"/></param>
        /// <param name="config">Corresponding configuration from profile</param>
        /// <returns>Target model to import document</returns>
        internal EntityPropertyModelBase GetPropertyModel(EntityEditModel dialogModel, DirectScanConfig config)
        {
            // Exactly one field with the configured name must exist. With none, with duplicates,
            // or with a null model or field list, null is returned. A null config is not guarded
            // against.
            var target = dialogModel?.FieldList?.Where(a => a.FieldName.Equals(config.ScanConfig.Field.FieldName));
            if (target?.Count() != 1)
            {
                Logging.WriteError("Unable to get target model for import; Ignoring current scan");
                return null;
            }

            return target.FirstOrDefault();
        }

        /// <summary>
        /// Determines which export types (of a recognized file) are relevant for import
        /// </summary>
        /// <param name="entry">Parent datatype of a recognized scan</param>
        /// <param name="profile">Profile that is used for this scan</param>
        /// <returns>List of types which shall be imported</returns>
        internal IEnumerable<IScanDataType> GetExportedTypes(IScanDataType entry, out ERPScanProfile profile)
        {
            var exportedTypes = new List<IScanDataType>();
            profile = null;

            // A profile entry is only accepted if every subtype is a DirectScanConfig. A single
            // other subtype rejects the whole entry and leaves the profile null. With no subtypes,
            // an empty list is returned and the profile is still set.
            if (entry.AssignedType is DirectScanProfile dp)
            {
                foreach (var subType in entry.Subtypes)
                {
                    if (subType.AssignedType is DirectScanConfig)
                    {
                        exportedTypes.Add(subType);
                    }
                    else
                    {
                        Logging.WriteError("Unable to determine subtype");
                        return null;
                    }
                }

                profile = dp.ScanProfile;
            }
            else if (entry.AssignedType is DirectScanConfig)
            {
                // A single config takes its profile from its parent profile. Without a parent, the
                // entry is rejected.
                profile = (entry.AssignedType as DirectScanConfig).Parent?.ScanProfile;
                if (profile == null)
                {
                    Logging.WriteError("Unable to determine scan profile because parent after type was not set.");
                    return null;
                }

                exportedTypes.Add(entry);
            }
            else
            {
                Logging.WriteError("Unable to determine subtype");
                return null;
            }

            return exportedTypes;
        }
    }
}
