/*
 * Rewrites an input mask written with the special characters in MaskConstants.CKSpecialChars into
 * the syntax whose special characters are DxSpecialChars, for use as a WPF binding converter. It
 * makes a single pass over the characters. An escape flag and a case-mode flag carry state forward
 * to later characters. Separator and currency characters become the current culture's text.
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
	public class InputMaskConverter : IValueConverter
	{
		public InputMaskConverter()
		{
			
		}


		#region Convert

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Non-string or empty values give null, and the current translation culture is used.
			string mask = value as string;
			if (string.IsNullOrEmpty(mask))
				return null;
			else
				return Convert(mask, null);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		public string Convert(string mask, CultureInfo culture)
		{
			// A mask of only whitespace also gives null.
			if (string.IsNullOrWhiteSpace(mask))
				return null;

			CultureInfo cultureInfo = culture != null ? culture : TranslationManager.CurrentCulture;

			StringBuilder builder = new StringBuilder();
			bool isPlainChar = false;
			// Holds the case mode: null for none, false for upper after '<', true for lower after
			// '>'. '|' resets it. For example ">LL" gives "cc", "<LL" gives "CC", and "LL" stays
			// "LL".
			bool? isMaskReverted = null;

			// Literal characters that are special in the target syntax get a backslash so they
			// stay literal there.
			Action<char> appendSpecialChar = a =>
			{
				if (MaskConstants.DxSpecialChars.Contains(a))
					builder.Append('\\');
				builder.Append(a);
			};

			Action<string> appendLocalizedChars = s =>
			{
				foreach (char c in s)
					appendSpecialChar(c);
			};

			foreach (char c in mask)
			{
				// A character is copied as a literal when it isn't special or when it follows
				// '\\'. The flag is then cleared, so only one character is escaped. A trailing
				// '\\' adds nothing.
				if (!MaskConstants.CKSpecialChars.Contains(c) | isPlainChar)
				{
					isPlainChar = false;
					appendSpecialChar(c);
				}
				else
				{
					switch (c)
					{
						case '\\':
							isPlainChar = true;
							break;
						case '<':
							isMaskReverted = false;
							break;
						case '>':
							isMaskReverted = true;
							break;
						case '|':
							isMaskReverted = null;
							break;
						case '0':
							builder.Append("0");
							break;
						case '9':
							builder.Append("9");
							break;
						case '#':
							builder.Append("#");
							break;
						case 'L':
							if (!isMaskReverted.HasValue)
								builder.Append("L");
							else
								if (isMaskReverted.Value)
									builder.Append("c");
								else
									builder.Append("C");
							break;
						case '?':
							if (!isMaskReverted.HasValue)
								builder.Append("?");
							else
								if (isMaskReverted.Value)
									builder.Append("a");
								else
									builder.Append("A");
							break;
						case '&':
							if (!isMaskReverted.HasValue)
								builder.Append("&");
							else
								if (isMaskReverted.Value)
									builder.Append("c");
								else
									builder.Append("C");
							break;
						case 'C':
							if (!isMaskReverted.HasValue)
								builder.Append("C");
							else
								if (isMaskReverted.Value)
									builder.Append("c");
								else
									builder.Append("C");
							break;
						case 'A':
							if (!isMaskReverted.HasValue)
								builder.Append("A");
							else
								if (isMaskReverted.Value)
									builder.Append("a");
								else
									builder.Append("A");
							break;
						case 'a':
							if (!isMaskReverted.HasValue)
								builder.Append("a");
							else
								if (isMaskReverted.Value)
									builder.Append("a");
								else
									builder.Append("A");
							break;
						case '.':
							// Culture separators go through appendSpecialChar, so any of their
							// characters that are special in the target syntax get escaped too.
							appendLocalizedChars(MaskConstants.LocalizedDecimalSeparator(cultureInfo));
							break;
						case ',':
							appendLocalizedChars(MaskConstants.LocalizedDigitGroupSeparator(cultureInfo));
							break;
						case ':':
							appendLocalizedChars(MaskConstants.LocalizedTimeSeparator(cultureInfo));
							break;
						case '/':
							appendLocalizedChars(MaskConstants.LocalizedDateSeparator(cultureInfo));
							break;
						case '$':
							appendLocalizedChars(MaskConstants.LocalizedCurrencySign(cultureInfo));
							break;
						// Special characters with no case of their own are copied, escaped where
						// the target syntax needs it.
						default:
							appendSpecialChar(c);
							break;
					}
				}
			}
			return builder.ToString();
		}

		#endregion
	}
}
