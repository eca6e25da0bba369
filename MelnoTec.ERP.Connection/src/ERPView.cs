/*
 * Describes a view and the objects around it as bindable data. ERPView ties an optional
 * application id to its actions, info and file-import settings, while columns, layout
 * configuration, summaries, dialogs and dialog actions each get their own class. Every property
 * stores through BindableClass's GetProperty/SetProperty rather than a field. Only two classes
 * carry behaviour: ERPViewConfiguration can be cloned through a connection's MapTo, and
 * ERPViewSummaryConfiguration defines value equality over its four properties so summaries can be
 * compared or used as hash keys.
 */
using MelnoTec.Common.Dynamic;
using System.Collections.Generic;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Implements IERPEntity with a required Id and Timestamp, while ApplicationId and
    /// LastDataChange are nullable, so a view can carry neither value.
    /// </summary>
    public class ERPView : BindableClass, IERPEntity
    {
        public int Id {get {return GetProperty<int>();} set {SetProperty(value);}}
        public System.DateTime Timestamp {get {return GetProperty<System.DateTime>();} set {SetProperty(value);}}
        public string Name {get {return GetProperty<string>();} set {SetProperty(value);}}
		public int? ApplicationId {get {return GetProperty<int?>();} set {SetProperty(value);}}
		public System.DateTime? LastDataChange { get {return GetProperty<System.DateTime?>();} set {SetProperty(value);}}
		public ERPViewActions Actions {get {return GetProperty<ERPViewActions>();} set {SetProperty(value);}}
		public ERPViewInfo Info {get {return GetProperty<ERPViewInfo>();} set {SetProperty(value);}}
		/// <summary>
		/// A single view can hold several import configurations, each with its own list of fields.
		/// </summary>
		public ERPFileImportConfig[] ImportConfig { get { return GetProperty<ERPFileImportConfig[]>(); } set { SetProperty(value); } }
		public string ApplicationConfiguration { get {return GetProperty<string>();} set { SetProperty(value); } }
	}

	/// <summary>
	/// Pairs an InternalName with a DisplayName and is listed in ERPFileImportConfig.ImportFields.
	/// </summary>
	public class ERPImportField : BindableClass
	{
		public string InternalName { get {return GetProperty<string>();} set { SetProperty(value); } }
		public string DisplayName { get {return GetProperty<string>();} set { SetProperty(value); } }
	}

	/// <summary>
	/// Type, Name, FilenameRegex and Config are all plain strings, and nothing in this class parses
	/// or checks them.
	/// </summary>
	public class ERPFileImportConfig : BindableClass
	{
		public string Type { get {return GetProperty<string>();} set { SetProperty(value); } }
		public string Name { get {return GetProperty<string>();} set { SetProperty(value); } }
		public string FilenameRegex { get {return GetProperty<string>();} set { SetProperty(value); } }
		public string Config { get {return GetProperty<string>();} set { SetProperty(value); } }
		public ERPImportField[] ImportFields { get { return GetProperty<ERPImportField[]>(); } set { SetProperty(value); } }
	}

	public class ERPViewColumn : BindableClass
	{
		public string FieldName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string DisplayName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string Description {get {return GetProperty<string>();} set {SetProperty(value);}}
		public ERPStorageType StorageType {get {return GetProperty<ERPStorageType>();} set {SetProperty(value);}}
		public ERPDataType DataType {get {return GetProperty<ERPDataType>();} set {SetProperty(value);}}
		public double Width {get {return GetProperty<double>();} set {SetProperty(value);}}
		public SortOrder SortOrder {get {return GetProperty<SortOrder>();} set {SetProperty(value);}}
		public ColumnState State {get {return GetProperty<ColumnState>();} set {SetProperty(value);}}
		public bool ShowMemo {get {return GetProperty<bool>();} set {SetProperty(value);}}
		/// <summary>
		/// Holds extra per-column key/value settings as a dictionary, kept separate from the
		/// ExtendedConfiguration string below.
		/// </summary>
		public Dictionary<string, string> Configuration {get {return GetProperty<Dictionary<string, string>>();} set {SetProperty(value);}}
		public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
	}

	public class ERPViewConfiguration : BindableClass
	{
		public bool ShowSummary {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public bool ShowGroupBox {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public bool AllowSearch {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public bool AllowFilter {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public bool ShowPreview {get {return GetProperty<bool>();} set {SetProperty(value);}}
		/// <summary>
		/// GroupCount is an int stored apart from the Groups array, and nothing here keeps the two
		/// in step.
		/// </summary>
		public int GroupCount {get {return GetProperty<int>();} set {SetProperty(value);}}
		public ERPViewSummaryConfiguration[] SummaryConfiguration {get {return GetProperty<ERPViewSummaryConfiguration[]>();} set {SetProperty(value);}}
		public string[] Groups {get {return GetProperty<string[]>();} set {SetProperty(value);}}
		public string Filter {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string DatabaseFilter {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string FormatConditions {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}

		/// <summary>
		/// Copies go through the connection's MapTo with identical source and target types, so that
		/// mapping decides what the copy shares with the original.
		/// </summary>
		public ERPViewConfiguration Clone(ERPConnection conn)
		{
			return conn.MapTo<ERPViewConfiguration, ERPViewConfiguration>(this);
		}
	}
	
	public class ERPViewSummaryConfiguration : BindableClass
	{
		public ERPViewSummaryType Type {get {return GetProperty<ERPViewSummaryType>();} set {SetProperty(value);}}
		public string FieldName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string DisplayFormat {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string Column {get {return GetProperty<string>();} set {SetProperty(value);}}

		/// <summary>
		/// Two summaries are equal when Type, FieldName, DisplayFormat and Column all match, with
		/// strings compared by value through string's ==. A null obj or any other type gives false
		/// because the is check fails first.
		/// </summary>
		public override bool Equals(object obj)
        {
            if(!(obj is ERPViewSummaryConfiguration)){
				return false;
			}
			var target = obj as ERPViewSummaryConfiguration;
			// Two null strings count as equal here, but a null string and an empty string do not.
			if(	target.Type != this.Type ||
				target.FieldName != this.FieldName ||
				target.DisplayFormat != this.DisplayFormat ||
				target.Column != this.Column
			){
				return false;
			}
			return true;
        }

        /// <summary>
        /// Adds the hash of Type to the hashes of the three strings, with each null string adding
        /// 0, so objects that Equals treats as equal always hash alike. The sum can overflow and
        /// wrap in the default unchecked context. For example, if Type is set and all three strings
        /// are null, the result is just Type.GetHashCode(). Because addition ignores order,
        /// swapping the FieldName and Column values leaves the hash unchanged. Since every property
        /// has a setter, changing one alters the hash of an object already stored in a hash-based
        /// collection.
        /// </summary>
        public override int GetHashCode()
        {
            return Type.GetHashCode()
                + (FieldName != null ? FieldName.GetHashCode() : 0)
                + (DisplayFormat != null ? DisplayFormat.GetHashCode() : 0)
                + (Column != null ? Column.GetHashCode() : 0);
        }
	}

	/// <summary>
	/// Carries a dialog's settings: its fields and actions as arrays, plus free-form strings such
	/// as LayoutConfig, Script and the two application settings, none of which this class reads.
	/// </summary>
	public class ERPDialogConfig : BindableClass
	{
        public int Id {get {return GetProperty<int>();} set {SetProperty(value);}}
        public string Title {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string HelpText {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string LayoutConfig {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string Script {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string TranslationContext {get {return GetProperty<string>();} set {SetProperty(value);}}
		public bool ShowSystemFields {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public string IconName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public ERPDialogField[] Fields {get {return GetProperty<ERPDialogField[]>();} set {SetProperty(value);}}
		public ERPDialogAction[] Actions {get {return GetProperty<ERPDialogAction[]>();} set {SetProperty(value);}}
		public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string ApplicationConfiguration { get {return GetProperty<string>();} set { SetProperty(value); } }
		public string ApplicationRootDir { get {return GetProperty<string>();} set { SetProperty(value); } }
	}

	public class ERPDialogField : BindableClass
	{
		public string FieldName { get {return GetProperty<string>();} set { SetProperty(value); } }
		public string DisplayName { get {return GetProperty<string>();} set { SetProperty(value); } }
		/// <summary>
		/// Stored as a string rather than a bool, so any code that reads it must interpret the text
		/// itself.
		/// </summary>
		public string IsReadOnly {get {return GetProperty<string>();} set {SetProperty(value);}}
		public ERPDataType DataType { get {return GetProperty<ERPDataType>();} set { SetProperty(value); } }
		public Dictionary<string, string> Config {get {return GetProperty<Dictionary<string, string>>();} set {SetProperty(value);}}
		/// <summary>
		/// A field can carry its own ERPViewInfo, the same type that ERPView.Info uses.
		/// </summary>
		public ERPViewInfo ViewInfo {get {return GetProperty<ERPViewInfo>();} set {SetProperty(value);}}
		public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
	}

	/// <summary>
	/// Keeps each flag as a separate bool and Function as a plain string that this class never
	/// evaluates.
	/// </summary>
	public class ERPDialogAction : BindableClass
	{
		public string Name {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string DisplayName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string IconName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public bool ShowInToolbar {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public bool ExportAction {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public bool CloseDialog {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public string Function {get {return GetProperty<string>();} set {SetProperty(value);}}
		public bool SingleEntityOnly {get {return GetProperty<bool>();} set {SetProperty(value);}}
		public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
	}

	/// <summary>
	/// Gathers ViewRef and a source identified by both SourceId and SourceName, along with cache
	/// info and arrays of scan profiles, view actions and prefilter actions.
	/// </summary>
	public class ERPViewActions : BindableClass
	{
		public int ViewRef {get {return GetProperty<int>();} set {SetProperty(value);}}
		public int SourceId { get{return GetProperty<int>();} set {SetProperty(value);}}
		public string SourceName { get{return GetProperty<string>();} set {SetProperty(value);}}
		public ERPDataCacheInfo CacheInfo {get {return GetProperty<ERPDataCacheInfo>();} set {SetProperty(value);}}
		public ERPScanProfile[] ScanProfiles {get {return GetProperty<ERPScanProfile[]>();} set {SetProperty(value);}}
		public ERPViewAction[] ViewActions { get {return GetProperty<ERPViewAction[]>();} set {SetProperty(value);}}
		public ERPViewPrefilterAction[] PrefilterActions { get {return GetProperty<ERPViewPrefilterAction[]>();} set {SetProperty(value);}}
	}
}
