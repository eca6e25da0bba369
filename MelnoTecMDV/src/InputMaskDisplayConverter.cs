/*
 * Turns an input mask into the text a user sees before typing. Input positions become
 * placeholders, literal characters stay as written, and separators and the currency sign take the
 * culture's form. A single pass remembers only whether the previous character was the escape.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Linq;
using MelnoTec.Common;

namespace TorroNix
{
	public class InputMaskDisplayConverter : IValueConverter
	{
		public InputMaskDisplayConverter()
		{
			
		}


		#region Convert

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string mask = value as string;
			if (string.IsNullOrEmpty(mask))
				return null;

			return Convert(mask, null);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		public string Convert(string mask, CultureInfo culture)
		{
			if (string.IsNullOrEmpty(mask))
				return null;

			CultureInfo cultureInfo = culture != null ? culture : TranslationManager.CurrentCulture;

			bool isPlainChar = false;
			StringBuilder builder = new StringBuilder();

			for (int i = 0; i < mask.Length; i++)
			{
				// The character after an escape is copied as is; an escape at the end adds
				// nothing.
				if (isPlainChar)
				{
					isPlainChar = false;
					builder.Append(mask[i]);
				}

				else if (mask[i] == MaskConstants.Escape)
				{
					isPlainChar = true;
				}

				else if (!MaskConstants.CKSpecialChars.Contains(mask[i]))
				{
					builder.Append(mask[i]);
				}

				else if (MaskConstants.AcceptsInput(mask[i]))
				{
					// Each position that accepts input shows one Placeholder.
					builder.Append(MaskConstants.Placeholder);
				}

				else if (mask[i] == MaskConstants.MaskDecimalSeparator) // '.'
				{
					builder.Append(MaskConstants.LocalizedDecimalSeparator(cultureInfo));
				}

				else if (mask[i] == MaskConstants.MaskDigitGroupSeparator) // ','
				{
					builder.Append(MaskConstants.LocalizedDigitGroupSeparator(cultureInfo));
				}

				else if (mask[i] == MaskConstants.MaskDateSeparator) // '/'
				{
					builder.Append(MaskConstants.LocalizedDateSeparator(cultureInfo));
				}

				else if (mask[i] == MaskConstants.MaskTimeSeparator) // ':'
				{
					builder.Append(MaskConstants.LocalizedTimeSeparator(cultureInfo));
				}

				else if (mask[i] == MaskConstants.MaskCurrencySign) // '$'
				{
					builder.Append(MaskConstants.LocalizedCurrencySign(cultureInfo));
				}
			}

			// A special character that accepts no input and is none of the five separators or
			// signs adds nothing, so the result can be shorter than the mask.
			return builder.ToString();
		}

		#endregion
	}
}
