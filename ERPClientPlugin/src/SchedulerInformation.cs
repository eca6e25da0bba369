namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Provides parsed scheduler information for individual directory view fields.
	/// </summary>
	internal class SchedulerFieldInfo
	{
		/// <summary>
		/// Initializes a new instance of this type with its default parameters.
		/// </summary>
		public SchedulerFieldInfo() { }

		/// <summary>The table column path this information is associated with.</summary>
		public string TableColumnPath { get; set;}

		/// <summary>The expression that will display a column as configured.</summary>
		public string Expression { get; set; }

		/// <summary>The ERP column name this information is attached to. This value is for identification purposes only.</summary>
		public string ViewColumnName { get; set; }
	}

	/// <summary>
	/// Provides parsed scheduler information for individual directory views.
	/// </summary>
	internal class SchedulerInformation
	{
		/// <summary>
		/// Initializes a new instance of this type with its default parameters.
		/// </summary>
		public SchedulerInformation() { }

		#region properties

		/// <summary>Gets or sets scheduler information for directory entries marked as all-day events.</summary>
		public SchedulerFieldInfo AllDay { get; set; }

		/// <summary>Gets or sets scheduler information for directory entries described as a custom string.</summary>
		public SchedulerFieldInfo Description { get; set; }

		/// <summary>Gets or sets scheduler information for directory entries displaying their starting date.</summary>
		public SchedulerFieldInfo Start { get; set; }

		/// <summary>Gets or sets scheduler information for directory entries displaying their ending date.</summary>
		public SchedulerFieldInfo End { get; set; }

		/// <summary>Gets or sets scheduler information for directory entries displaying their title.</summary>
		public SchedulerFieldInfo Subject { get; set; }

		/// <summary>Gets or sets scheduler information for directory entries displaying their label.</summary>
		public SchedulerFieldInfo LabelId { get; set; }

		/// <summary>Gets or sets information describing the scheduler type.</summary>
		public ViewTypes ViewType { get; set; }

		/// <summary>Gets or sets information describing all labels to use with this scheduler info.</summary>
		public CustomLabel[] Label { get; set; }
		#endregion
	}
}
