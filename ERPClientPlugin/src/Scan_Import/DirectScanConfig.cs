/*
 * Wraps one ERP scan config as a scan data definition that belongs to a DirectScanProfile and has
 * no subdefinitions of its own. The display name starts as the config field's display name, and
 * SetParamsToParent can overwrite the name and the three sibling and export flags with the parent
 * profile's values.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    using MelnoTec.ERP.Connection;
    using MelnoTec.Scanning.ScanGui;
    using System;
    using System.Collections.Generic;

    class DirectScanConfig : IScanDataDefinition
    {
        #region ctor
        private ERPScanConfig _config;
        private DirectScanProfile _parent;

        public DirectScanConfig(DirectScanProfile parent, ERPScanConfig config)
        {
            // Both arguments are required; a null throws ArgumentNullException without a parameter
            // name.
            _parent = parent ?? throw new ArgumentNullException() ;
            _config = config ?? throw new ArgumentNullException();

            DisplayName = _config.Field.DisplayName;
        }
        #endregion
        private string _dispName;
        /// <summary>
        /// These defaults differ from the profile's: a config starts with NoSameSibling true and
        /// AllowSingleExport false.
        /// </summary>
        private bool _noSameSibling = true;
        private bool _noSiblings;
        private bool _allowSingleExport;

        public string DisplayName { get => _dispName; set => _dispName = value; }
        public bool NoSameSibling { get => _noSameSibling; internal set => _noSameSibling = value; }
        public bool NoSiblings { get => _noSiblings; internal set => _noSiblings = value; }
        public bool AllowSingleExport { get => _allowSingleExport; internal set => _allowSingleExport = value; }
        public IEnumerable<IScanDataDefinition> Subdefinitions { get => null; }

        public ERPScanConfig ScanConfig => _config;

        internal DirectScanProfile Parent => _parent;

        internal void SetParamsToParent()
        {
            DisplayName = _parent.DisplayName;
            NoSameSibling = _parent.NoSameSibling;
            NoSiblings = _parent.NoSiblings;
            AllowSingleExport = _parent.AllowSingleExport;
        }
    }
}
