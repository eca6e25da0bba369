/*
 * Supplies background and foreground brushes that match the current DevExpress application theme.
 * They are read once in the constructor and exposed as properties that raise PropertyChanged when
 * set to a different brush. The theme name "None" gets fixed brushes; for any other theme a
 * temporary BackgroundPanel receives the theme, and its brushes are copied.
 */
using System.Windows.Media;
using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.ERP
	{
	internal class ColorHelper : System.ComponentModel.INotifyPropertyChanged
		{
		public ColorHelper()
			{
			this.GetColors(ThemeManager.ActualApplicationThemeName);
			}

		/// <summary>
		/// Brushes used for the "None" theme, shared by every instance.
		/// </summary>
		private static SolidColorBrush DefaultThemeBackgroundColor = new SolidColorBrush(Color.FromRgb(163, 195, 236));
		private static SolidColorBrush DefaultThemeForegroundColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
		private Brush _Foreground;
		private Brush _Background;

		public Brush Background
			{
			get => this._Background;
			set
				{
				// The comparison is by reference, so assigning the same brush instance raises no
				// event.
				if (this._Background == value) return;
				this._Background = value;
				this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(this.Background)));
				}
			}

		public Brush Foreground
			{
			get => this._Foreground;
			set
				{
				if (this._Foreground == value) return;
				this._Foreground = value;
				this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(this.Foreground)));
				}
			}

		private void GetColors(string name)
			{
			if (name == "None")
				{
				this.Background = ColorHelper.DefaultThemeBackgroundColor;
				this.Foreground = ColorHelper.DefaultThemeForegroundColor;
				return;
				}

			// The panel is not added to any visual tree here; it only serves to resolve the
			// theme's brushes.
			var bp = new BackgroundPanel();
			ThemeManager.SetThemeName(bp, name);

			this.Background = bp.Background;
			this.Foreground = bp.Foreground;
			}

		#region INotifyPropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

		#endregion
		}

	}
