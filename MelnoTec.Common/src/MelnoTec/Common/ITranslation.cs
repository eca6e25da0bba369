/*
 * Declares text translation, optionally by context, with singular or plural chosen by the count n,
 * plus culture switching and a LanguageChanged event.
 */
using System;
using System.Globalization;

namespace MelnoTec.Common
{
	public interface ITranslation
	{
		event EventHandler LanguageChanged;
		
		string Translate(string text);
		string Translate(string context, string text);
		string TranslatePluralString(string text, string pluralText, long n);
		string TranslatePluralString(string context, string text, string pluralText, long n);
		void SetCulture(CultureInfo cultureInfo);
	}
}
