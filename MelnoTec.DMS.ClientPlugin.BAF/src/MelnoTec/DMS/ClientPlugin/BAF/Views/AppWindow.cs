/*
 * Base user control for plugin windows. It gives each instance a unique id, carries a type string,
 * and keeps its Title in step with the hosting parent window. When a parent is assigned, the
 * current title is copied to it. Later Title changes are pushed to the parent by the dependency
 * property callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MelnoTec.DMS.ClientPlugin.API;


namespace MelnoTec.DMS.ClientPlugin.BAF.Views
{
	public class AppWindow : UserControl, IAppWindow
	{
		private string id;
		private string type;

		private IAppParentWindow parentWindow;


		public AppWindow() : this("BAF_AppWindow")
		{ }

		public AppWindow(string type)
		{
			// The id is a fixed prefix plus a new GUID, so two windows of the same type still get
			// distinct ids.
			id = "BAF_AppWindow" + Guid.NewGuid().ToString();
			this.type = type;
		}


		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AppWindow),
																		new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnTitlePropertyChanged)));

		private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Before a parent is set, a title change is only stored; the ParentWindow setter
			// copies it later.
			if (d is AppWindow appWindow && appWindow.ParentWindow != null)
				appWindow.ParentWindow.Title = (string)e.NewValue;
		}


		public string Id => id;
		public string Type => type;


		public UIElement Control => this;

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public IAppParentWindow ParentWindow
		{
			get => parentWindow;
			set
			{
				// Assigning the same parent again does nothing, and setting null leaves the old
				// parent's title as it was.
				if (parentWindow != value)
				{
					parentWindow = value;

					if (parentWindow != null)
						parentWindow.Title = Title;
				}
			}
		}
	}
}
