namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using DevExpress.Mvvm;
	using System;

	/// <summary>
	/// Represents a view type with a specified name and category, derived from the ViewModelBase class.
	/// </summary>
	internal class ViewTypeModel
		: ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the ViewTypeModel class with the specified name and view type.
		/// </summary>
		/// <param name="name">The name of the view.</param>
		/// <param name="type">The type of the view, specifying the kind of view to be displayed.</param>
		public ViewTypeModel(string name, ViewTypes type)
		{
			// Set through the properties, so change notification runs from the start.
			this.Name = name;
			this.Type = type;
		}

		/// <summary>
		/// Gets or sets the name of the view.
		/// </summary>
		public string Name
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the type of the view represented by this instance.
		/// </summary>
		public ViewTypes Type
		{
			get => GetValue<ViewTypes>();
			set => SetValue(value);
		}
	}
}
