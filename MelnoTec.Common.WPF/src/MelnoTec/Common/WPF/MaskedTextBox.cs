namespace MelnoTec.Common.WPF
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Defines a type of WPF TextBox which acts like a masked text box.
	/// </summary>
	public class MaskedTextBox : System.Windows.Controls.TextBox
	{
		private DependencyPropertyDescriptor textPropertyDescriptor;

		private bool isInitilized;

		private bool isUpdatingCleanText;

		#region Dependency Properties

		/// <summary>
		/// Identifies the InputMask property.
		/// </summary>
		public static readonly DependencyProperty InputMaskProperty =
			DependencyProperty.Register("InputMask", typeof(string), typeof(MaskedTextBox), new FrameworkPropertyMetadata(InputMaskPropertyChanged));

		/// <summary>
		/// Identifies the PromptChar property.
		/// </summary>
		public static readonly DependencyProperty PromptCharProperty =
			DependencyProperty.Register("PromptChar", typeof(char), typeof(MaskedTextBox), new PropertyMetadata('_', PromptCharPropertyChanged));

		/// <summary>
		/// Identifies the ResetOnSpace property.
		/// </summary>
		public static readonly DependencyProperty ResetOnSpaceProperty =
			DependencyProperty.Register("ResetOnSpace", typeof(bool), typeof(MaskedTextBox), new PropertyMetadata(true, ResetOnSpacePropertyChanged));

		/// <summary>
		/// Identifies the Culture property.
		/// </summary>
		public static readonly DependencyProperty CultureProperty =
			DependencyProperty.Register("Culture", typeof(CultureInfo), typeof(MaskedTextBox), new PropertyMetadata(CultureInfo.CurrentCulture, CulturePropertyChanged));

		/// <summary>
		/// Identifies the CleanText property.
		/// </summary>
		public static readonly DependencyProperty CleanTextProperty =
			DependencyProperty.Register("CleanText", typeof(string), typeof(MaskedTextBox), new PropertyMetadata(CleanTextPropertyChanged));

		private static readonly DependencyPropertyKey MaskCompletedPropertyKey =
			DependencyProperty.RegisterReadOnly(nameof(MaskCompleted), typeof(bool), typeof(MaskedTextBox), new PropertyMetadata(true, MaskCompletedPropertyChanged));

		/// <summary>
		/// Identifies the MaskCompleted property.
		/// </summary>
		public static readonly DependencyProperty MaskCompletedProperty = MaskCompletedPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey HasContentPropertyKey =
			DependencyProperty.RegisterReadOnly(nameof(HasContent), typeof(bool), typeof(MaskedTextBox), new PropertyMetadata(false, HasContentPropertyChanged));

		/// <summary>
		/// Identifies the HasContent property.
		/// </summary>
		public static readonly DependencyProperty HasContentProperty = HasContentPropertyKey.DependencyProperty;

		#endregion Dependency Properties

		#region Events

		/// <summary>
		/// Defines a delegate for the MaskCompletedChangedEvent.
		/// </summary>
		public event EventHandler<bool> MaskCompletedChangedEvent;

		/// <summary>
		/// Defines a delegate for the HasContentChangedEvent.
		/// </summary>
		public event EventHandler<bool> HasContentChangedEvent;

		#endregion Events

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MaskedTextBox"/> class.
		/// </summary>
		public MaskedTextBox()
		{
			// Text tracking and paste handling are wired on Loaded, not in the constructor, and
			// UpdateMask is a no-op until isInitilized is set here, so mask properties set from
			// XAML take effect only once the control loads.
			this.Loaded += (s, e) =>
			{
				// value changed event
				this.textPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(System.Windows.Controls.TextBox.TextProperty, typeof(System.Windows.Controls.TextBox));
				if (this.textPropertyDescriptor != null)
				{
					this.textPropertyDescriptor.AddValueChanged(this, this.OnTextChanged);
				}

				DataObject.AddPastingHandler(this, this.OnCommandPaste);
				this.isInitilized = true;
				this.UpdateMask();
			};

			// Handlers are detached on Unloaded; a control that is loaded again attaches them anew
			// in the Loaded handler.
			this.Unloaded += (s, e) =>
			{
				DataObject.RemovePastingHandler(this, this.OnCommandPaste);
				this.textPropertyDescriptor?.RemoveValueChanged(this, this.OnTextChanged);
			};

			this.PreviewTextInput += this.OnPreviewTextInput;
			this.PreviewKeyDown += this.OnPreviewKeyDown;
			// A new DataContext may bind fresh listeners, so the current flags are announced again
			// even though they did not change.
			this.DataContextChanged += (s, e) =>
			{
				this.MaskCompletedChangedEvent?.Invoke(this, this.MaskCompleted);
				this.HasContentChangedEvent?.Invoke(this, this.HasContent);
			};
		}
		#endregion Constructors

		#region Dependency Property Accessors

		/// <summary>
		/// Gets or sets the Mask.
		/// </summary>
		public string InputMask
		{
			get { return (string)GetValue(InputMaskProperty); }
			set { SetValue(InputMaskProperty, value); }
		}

		/// <summary>
		/// Raised when the mask changes.
		/// </summary>
		private static void InputMaskPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var mb = sender as MaskedTextBox;
			if (mb != null && !object.Equals(args.OldValue, args.NewValue))
			{
				mb.UpdateMask();
			}
		}

		/// <summary>
		/// Gets or sets the PromptChar
		/// </summary>
		public char PromptChar
		{
			get { return (char)GetValue(PromptCharProperty); }
			set { SetValue(PromptCharProperty, value); }
		}

		/// <summary>
		/// PromptChar propery changed
		/// </summary>
		private static void PromptCharPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var mb = sender as MaskedTextBox;
			if (mb != null && args.OldValue != args.NewValue)
			{
				mb.UpdateMask();
			}
		}

		/// <summary>
		/// Gets or sets whether text should be cleared from position if space is entered
		/// </summary>
		public bool ResetOnSpace
		{
			get { return (bool)GetValue(ResetOnSpaceProperty); }
			set { SetValue(ResetOnSpaceProperty, value); }
		}

		/// <summary>
		///  ResetOnSpace propery changed
		/// </summary>
		private static void ResetOnSpacePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			MaskedTextBox mb = sender as MaskedTextBox;
			if (mb != null && args.OldValue != args.NewValue)
			{
				mb.UpdateMask();
			}
		}

		/// <summary>
		/// Gets or sets the Culture
		/// </summary>
		public CultureInfo Culture
		{
			get { return (CultureInfo)GetValue(CultureProperty); }
			set { SetValue(CultureProperty, value); }
		}

		/// <summary>
		/// Culture propery changed
		/// </summary>
		private static void CulturePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var mb = sender as MaskedTextBox;
			if (mb != null)
			{
				// A null old culture counts as a change, so the first non-null culture always
				// rebuilds the provider.
				if (args.OldValue?.Equals(args.NewValue) != true)
				{
					mb.UpdateMask();
				}
			}
		}

		public string CleanText
		{
			get { return (string)GetValue(CleanTextProperty); }
			set { SetValue(CleanTextProperty, value); }
		}

		/// <summary>
		/// Clean propery changed
		/// </summary>
		private static void CleanTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var mb = sender as MaskedTextBox;
			if (mb != null && !mb.isUpdatingCleanText && !object.Equals(args.OldValue, args.NewValue))
			{
				mb.UpdateTextFromCleanText((string)args.NewValue);
			}
		}

		/// <summary>
		/// Gets whether the Mask has been completed.
		/// </summary>
		public bool MaskCompleted
		{
			get { return (bool)GetValue(MaskCompletedProperty); }
			protected set { SetValue(MaskCompletedPropertyKey, value); }
		}

		/// <summary>
		/// MaskCompleted propery changed
		/// </summary>
		private static void MaskCompletedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var mb = sender as MaskedTextBox;
			if (mb != null && args.OldValue != args.NewValue)
			{
				mb.MaskCompletedChangedEvent?.Invoke(mb, (bool)args.NewValue);
			}
		}

		/// <summary>
		/// Gets whether content existing in the TextBox.
		/// </summary>
		public bool HasContent
		{
			get { return (bool)GetValue(HasContentProperty); }
			protected set { SetValue(HasContentPropertyKey, value); }
		}

		/// <summary>
		/// HasContent propery changed
		/// </summary>
		private static void HasContentPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var mb = sender as MaskedTextBox;
			if (mb != null && args.OldValue != args.NewValue)
			{
				mb.HasContentChangedEvent?.Invoke(mb, (bool)args.NewValue);
			}
		}

		#endregion Dependency Property Accessors

		#region Public, Protected and Private Instance Methods

		/// <summary>
		/// Validates the Culture
		/// </summary>
		private static CultureInfo TryGetValidCulture(CultureInfo culture)
		{
			CultureInfo returnCulture = culture;
			// Null and the invariant culture both fall back to the current UI culture, because the
			// mask provider needs real separators and currency symbols.
			if (culture == null || culture.Equals(CultureInfo.InvariantCulture))
			{
				returnCulture = CultureInfo.CurrentUICulture;
			}

			// get the proper culture if we are passed a neutral culture
			if (returnCulture.IsNeutralCulture)
			{
				// Neutral cultures cannot format, so they map to a specific one: en to en-US, es
				// to es-ES, otherwise the first specific culture with the same two-letter
				// language; First throws if no such culture exists.
				if (string.Equals(returnCulture.TwoLetterISOLanguageName, "en", StringComparison.InvariantCultureIgnoreCase))
				{
					returnCulture = CultureInfo.GetCultureInfo("en-US");
				}
				else if (string.Equals(returnCulture.TwoLetterISOLanguageName, "es", StringComparison.InvariantCultureIgnoreCase))
				{
					returnCulture = CultureInfo.GetCultureInfo("es-ES");
				}
				else
				{
					returnCulture = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
						.First(c => c.TwoLetterISOLanguageName.Equals(returnCulture.TwoLetterISOLanguageName));
				}
			}

			return returnCulture;
		}

		private MaskedTextProvider maskedProvider;

		/// <summary>
		/// Gets or sets holds the MaskedTextProvider for this instance.
		/// </summary>
		private MaskedTextProvider MaskProvider
		{
			get { return this.maskedProvider; }
			set { this.maskedProvider = value; }
		}

		/// <summary>
		/// Updates the mask.
		/// </summary>
		private void UpdateMask()
		{
			if (!this.isInitilized)
			{
				return;
			}

			// The current content is captured before the provider may be replaced, so typed
			// characters carry over into the new mask.
			string text = (this.MaskProvider != null) ? this.MaskProvider.ToString(false, false) : this.Text;
			string clean = this.CleanText;
			var culture = TryGetValidCulture(this.Culture);

			// A new provider is built only when the mask text or culture differs; a prompt-char or
			// space change just updates the existing provider.
			var reset = (this.MaskProvider == null || !string.Equals(this.MaskProvider.Mask, this.InputMask) || !this.MaskProvider.Culture.Equals(culture));
			if (string.IsNullOrWhiteSpace(this.InputMask))
			{
				this.MaskProvider = null;
				reset = true;
			}
			else
			{
				if (reset)
				{
					this.MaskProvider = new MaskedTextProvider(this.InputMask, culture);
				}
				this.MaskProvider.PromptChar = this.PromptChar;
				this.MaskProvider.ResetOnSpace = this.ResetOnSpace;
				this.MaskProvider.IncludePrompt = false;
			}

			// After a rebuild the old characters are reapplied to the new mask; otherwise
			// CleanText is the source.
			this.UpdateTextFromCleanText(reset ? text : clean);

			if (reset)
			{
				this.MaskCompletedChangedEvent?.Invoke(this, this.MaskCompleted);
				this.HasContentChangedEvent?.Invoke(this, this.HasContent);
			}
		}

		/// <summary>
		/// Occurs when the text value changed.
		/// </summary>
		private void OnTextChanged(object sender, EventArgs e)
		{
			if (sender is MaskedTextBox msk)
			{
				// Each Text change, including one made by this control, goes through the provider
				// again, so invalid text is cleared and the display stays masked.
				msk.UpdateTextFromCleanText(msk.Text);
			}
		}

		/// <summary>
		/// Processes pasted text.
		/// </summary>
		private void OnCommandPaste(object sender, DataObjectPastingEventArgs e)
		{
			if (this.MaskProvider == null)
			{
				return;
			}

			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				string text = this.ApplyCasing((string)e.DataObject.GetData(typeof(string)));
				this.ProcessText(text, this.SelectionStart, false);
			}

			// The paste is always cancelled while a mask is active, because the text has been
			// inserted through the provider or, if not a string, is dropped.
			e.CancelCommand();
		}

		/// <summary>
		/// Occurs when text is input.
		/// </summary>
		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (this.MaskProvider == null)
			{
				return;
			}

			e.Handled = true;
			var text = this.ApplyCasing(e.Text);
			// Typing inserts normally and overwrites when the Insert key is toggled on.
			this.ProcessText(text, this.CaretIndex, Keyboard.IsKeyToggled(Key.Insert));
		}

		/// <summary>
		/// Processes text.
		/// </summary>
		private void ProcessText(string text, int index, bool replace)
		{
			if (this.HandleSelected())
			{
				this.UpdateMaskFromIndex(this.SelectionStart);
			}
			if (string.IsNullOrWhiteSpace(text) || this.MaskProvider == null)
			{
				return;
			}

			// Literal characters already in the mask at the caret are skipped when the input
			// starts with them. With mask "00/00", typing "/1" at index 2 matches the literal "/"
			// and places only "1" at index 3.
			int next = this.GetNextEditIndex(index);
			bool inPlaceCorrectly = false;
			int remaining = Math.Min(next - index, text.Length);
			if (remaining > 0)
			{
				string inPlace = this.MaskProvider.ToDisplayString().Substring(index, remaining);
				if (text.StartsWith(inPlace))
				{
					inPlaceCorrectly = true;
					text = text.Substring(remaining);
				}
			}

			if (!string.IsNullOrWhiteSpace(text))
			{
				if (replace)
				{
					if (!this.MaskProvider.Replace(text, next))
					{
						return;
					}
				}
				else
				{
					if (!this.MaskProvider.InsertAt(text, next))
					{
						return;
					}
				}
			}
			// The caret moves past the skipped literals plus the inserted characters.
			int pos = inPlaceCorrectly ? index + remaining + text.Length : next + text.Length;
			this.UpdateMaskFromIndex(pos);
		}

		/// <summary>
		/// Occurs when key down.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (this.MaskProvider == null)
			{
				return;
			}

			if (e.Key == Key.Space)
			{
				e.Handled = true;
				if (this.HandleSelected())
				{
					this.UpdateMaskFromIndex(this.SelectionStart);
				}
				int next = this.GetNextEditIndex(this.CaretIndex);
				if (!this.MaskProvider.InsertAt(" ", next))
				{
					return;
				}
				// Space is inserted at the next edit position so that ResetOnSpace applies, and
				// not as plain text.
				this.UpdateMaskFromIndex(this.CaretIndex + 1);
			}

			if (e.Key == Key.Back)
			{
				e.Handled = true;
				if (this.HandleSelected())
				{
					this.UpdateMaskFromIndex(this.CaretIndex);
					return;
				}

				if (this.CaretIndex == 0)
				{
					return;
				}

				int pos = this.CaretIndex - 1;
				if (this.MaskProvider.IsEditPosition(pos))
				{
					if (!this.MaskProvider.RemoveAt(pos))
					{
						return;
					}
				}
				else
				{
					// When the caret sits just after a literal, nothing is removed and the caret
					// moves to just after the previous edit position, so backspace steps over
					// separators.
					pos = this.MaskProvider.FindEditPositionFrom(pos, false) + 1;
				}
				this.UpdateMaskFromIndex(pos);
			}

			if (e.Key == Key.Delete)
			{
				e.Handled = true;
				if (this.HandleSelected())
				{
					this.UpdateMaskFromIndex(this.CaretIndex);
					return;
				}

				int pos = this.CaretIndex;
				// Delete on a literal position does nothing and leaves the caret where it is.
				if (this.MaskProvider.IsEditPosition(pos))
				{
					if (!this.MaskProvider.RemoveAt(pos))
					{
						return;
					}
					this.UpdateMaskFromIndex(pos);
				}
			}
		}

		/// <summary>
		/// Processes the TextBox.Text property change and updates the MaskedProvider and the Text property to match the input mask.
		/// </summary>
		private void UpdateTextFromCleanText(string value)
		{
			string returnText = this.ApplyCasing(value);
			if (this.MaskProvider != null)
			{
				// Text that does not fit the mask clears the whole provider instead of being kept
				// in part.
				if (!this.MaskProvider.Set(returnText, out _, out var hint))
				{
					Logging.WriteDebug("The provided value [{0}] does not match the input mask [{1}] Hint = {2}",
						returnText, string.IsNullOrWhiteSpace(this.InputMask) ? "null" : this.InputMask, hint.ToString());
					this.MaskProvider.Clear();
				}
				returnText = this.GetFormattedText();
			}
			this.UpdateTextProperty(returnText);
			this.UpdateMaskCompletedAndHasContentDPs();
		}

		/// <summary>
		/// Updates the mask completed and has content DPs.
		/// </summary>
		private void UpdateMaskCompletedAndHasContentDPs()
		{
			this.MaskCompleted = this.MaskProvider?.MaskCompleted ?? true;
			this.HasContent = (this.MaskProvider != null) ? (this.MaskProvider.AssignedEditPositionCount > 0) : !string.IsNullOrWhiteSpace(this.Text);
			this.UpdateCleanText();
		}

		/// <summary>
		/// Updates the CleanText DP.
		/// </summary>
		private void UpdateCleanText()
		{
			int pos;
			var cleanTxt = string.Empty;
			// CleanText equals Text when there is no mask, the text is blank or the mask is full;
			// otherwise each unassigned edit position that shows the prompt char becomes a space.
			if (this.MaskProvider == null || string.IsNullOrWhiteSpace(this.Text) || this.MaskProvider.MaskFull)
			{
				cleanTxt = this.Text;
			}
			else
			{
				var sb = new StringBuilder(this.Text);
				int startIndex = 0;
				int maxEditPositions = sb.Length;
				pos = 0;
				while (startIndex <= maxEditPositions)
				{
					pos = this.MaskProvider.FindUnassignedEditPositionInRange(startIndex, maxEditPositions, true);
					if (pos == MaskedTextProvider.InvalidIndex)
					{
						break;
					}
					// The bounds check keeps Replace from running past the end of a display string
					// shorter than the mask.
					if (sb.Length > pos)
					{
						sb.Replace(this.PromptChar, ' ', pos, 1);
					}
					startIndex = pos + 1;
				}
				cleanTxt = sb.ToString();
			}

			if (!string.Equals(cleanTxt, this.CleanText))
			{
				this.isUpdatingCleanText = true;
				try
				{
					this.CleanText = cleanTxt;
				}
				finally
				{
					this.isUpdatingCleanText = false;
				}
			}
		}

		/// <summary>
		/// Returns the text run through the CharacterCasing transformation.
		/// </summary>
		private string ApplyCasing(string text)
		{
			switch (this.CharacterCasing)
			{
				case CharacterCasing.Lower: return text.ToLower();
				case CharacterCasing.Upper: return text.ToUpper();
				default: return text;
			}
		}

		/// <summary>
		/// Removes selected text.
		/// </summary>
		private bool HandleSelected()
		{
			if (this.SelectionLength > 0)
			{
				if (this.MaskProvider != null)
				{
					// The provider's RemoveAt takes an inclusive end index, hence the -1.
					this.MaskProvider.RemoveAt(this.SelectionStart, this.SelectionStart + this.SelectionLength - 1);
				}
				else
				{
					// The result is discarded, so without a mask the selection is left unchanged
					// here and the method only reports that one existed.
					_ = this.Text.Remove(this.SelectionStart, this.SelectionLength);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Places the cursor at the correct spot if mask provider.
		/// </summary>
		private void UpdateMaskFromIndex(int index)
		{
			if (this.MaskProvider != null)
			{
				this.UpdateTextProperty(this.GetFormattedText());
			}
			this.CaretIndex = index;
		}

		/// <summary>
		/// Updates the Text DP.
		/// </summary>
		private void UpdateTextProperty(string text)
		{
			if (!string.Equals(text, this.Text))
			{
				// Whitespace-only text is stored as empty, so HasContent and CleanText see no
				// content.
				this.Text = string.IsNullOrWhiteSpace(text) ? string.Empty : text;
			}
		}

		/// <summary>
		/// Returns the next available index for the provided starting index.
		/// </summary>
		private int GetNextEditIndex(int startIndex)
		{
			var pos = this.MaskProvider?.FindEditPositionFrom(startIndex, true) ?? startIndex;
			// With no edit position after startIndex (-1) the start index itself is used.
			return (pos == -1) ? startIndex : pos;
		}

		/// <summary>
		/// Returns the formatted text suitable for display.
		/// </summary>
		private string GetFormattedText()
		{
			if (this.MaskProvider == null)
			{
				return string.Empty;
			}

			return this.ApplyCasing(this.MaskProvider.ToDisplayString());
		}
		#endregion Public, Protected and Private Instance Methods
	}
}
