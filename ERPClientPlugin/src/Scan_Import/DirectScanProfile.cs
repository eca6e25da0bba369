/*
 * Wraps an ERP scan profile as a scan data definition whose subdefinitions are DirectScanConfig
 * wrappers of its configs, each holding this profile as parent. By default the constructor maps
 * every active config; with mapConfigs false the list starts empty and AddConfiguration fills it
 * by id or field name.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    using MelnoTec.ERP.Connection;
    using MelnoTec.Scanning.ScanGui;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    class DirectScanProfile : IScanDataDefinition
    {
        #region ctor
        private List<IScanDataDefinition> _configs;
        private ERPScanProfile _profile;

        public DirectScanProfile(ERPScanProfile profile, bool mapConfigs = true)
        {
            _profile = profile ?? throw new ArgumentNullException();
            // A profile without a Configs collection is rejected, since both the mapping and
            // AddConfiguration enumerate it.
            if (profile.Configs == null) throw new ArgumentException();

            DisplayName = _profile.DisplayName;
            _configs = new List<IScanDataDefinition>();

            if (mapConfigs)
                //the profile has no settings that may be carried to the sub configs currently -> ignore
                foreach (ERPScanConfig se in profile.Configs.Where(a => a.IsActive))
                    _configs.Add(new DirectScanConfig(this, se));
        }
        #endregion
        private string _dispName;
        private bool _noSameSibling;
        private bool _noSiblings;
        private bool _allowSingleExport = true;

        public string DisplayName { get => _dispName; set => _dispName = value; }
        public bool NoSameSibling { get => _noSameSibling; internal set => _noSameSibling = value; }
        public bool NoSiblings { get => _noSiblings; internal set => _noSiblings = value; }
        public bool AllowSingleExport { get => _allowSingleExport; internal set => _allowSingleExport = value; }
        /// <summary>
        /// Both properties expose the same list, so adding through SubdefinitionsList also changes
        /// Subdefinitions.
        /// </summary>
        public List<IScanDataDefinition> SubdefinitionsList => _configs;
        public IEnumerable<IScanDataDefinition> Subdefinitions => _configs;

        public ERPScanProfile ScanProfile => _profile;

        internal bool AddConfiguration(int id)
        {
            // Adds every config with this id whether active or not, without checking for entries
            // already in the list; returns false when none matches.
            var cfg = _profile.Configs.Where(a => a.Id == id);
            if (cfg == null || !cfg.Any()) return false;
            foreach (var e in cfg)
                _configs.Add(new DirectScanConfig(this, e));
            return true;
        }

        internal bool AddConfiguration(string field)
        {
            // Matching is exact, case-sensitive string equality on the field name, and like the id
            // overload it ignores IsActive.
            var cfg = _profile.Configs.Where(a => a.Field.FieldName.Equals(field));
            if (cfg == null || !cfg.Any()) return false;
            foreach (var e in cfg)
                _configs.Add(new DirectScanConfig(this, e));
            return true;
        }
    }
}
