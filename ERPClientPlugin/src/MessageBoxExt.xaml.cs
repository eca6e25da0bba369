using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class MessageBoxExt : DXWindow, System.Windows.Markup.IComponentConnector
	{
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(w.bcm(-643543337), typeof(string), typeof(MessageBoxExt), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty CheckBoxMessageProperty = DependencyProperty.Register(w.bcm(-643446514), typeof(string), typeof(MessageBoxExt), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty ConfirmTextProperty = DependencyProperty.Register(w.bcm(-643447068), typeof(string), typeof(MessageBoxExt), new PropertyMetadata(w.bcm(-643447082)));
		public static readonly DependencyProperty CancelTextProperty = DependencyProperty.Register(w.bcm(-643447079), typeof(string), typeof(MessageBoxExt), new PropertyMetadata(w.bcm(-643447096)));
		private ImageSource image;
		private bool isChecked;
		private DelegateCommand confirmCommand;
		internal MessageBoxExt wnd;
		private bool contentLoaded;
		public ImageSource Image
		{
			get
			{
				return image;
			}
			private set
			{
				image = value;
			}
		}
		public bool IsChecked
		{
			get
			{
				return isChecked;
			}
			set
			{
				isChecked = value;
			}
		}
		public DelegateCommand ConfirmCommand
		{
			get
			{
				return confirmCommand;
			}
			private set
			{
				confirmCommand = value;
			}
		}
		public string Message
		{
			get
			{
				return (string)GetValue(MessageProperty);
			}
			set
			{
				SetValue(MessageProperty, value);
			}
		}
		public string CheckBoxMessage
		{
			get
			{
				return (string)GetValue(CheckBoxMessageProperty);
			}
			set
			{
				SetValue(CheckBoxMessageProperty, value);
			}
		}
		public string ConfirmText
		{
			get
			{
				return (string)GetValue(ConfirmTextProperty);
			}
			set
			{
				SetValue(ConfirmTextProperty, value);
			}
		}
		public string CancelText
		{
			get
			{
				return (string)GetValue(CancelTextProperty);
			}
			set
			{
				SetValue(CancelTextProperty, value);
			}
		}
		public MessageBoxExt()
		{
			ConfirmCommand = new DelegateCommand(delegate
			{
				if (IsChecked)
				{
					base.DialogResult = true;
				}
			}, () => IsChecked, null);
			base.DataContext = this;
			IsChecked = false;
			LoadImage();
			InitializeComponent();
		}
		private void LoadImage()
		{
			string b = w.bcm(-643447112);
			string b2 = w.bcm(-643447212);
			string text = b + b2;
			Image = (ImageSource)new SvgImageSourceExtension
			{
				Uri = new System.Uri(text)
			}.ProvideValue(null);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "11.0.0.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(w.bcm(-643447220), System.UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "11.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				wnd = (MessageBoxExt)target;
			}
			else
			{
				contentLoaded = true;
			}
		}
	}
}
