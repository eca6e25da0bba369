/*
 * Holds two texts with a shallow Clone, and provides a static helper that strips control
 * characters from strings.
 */
using System;

internal sealed class TextSanitizer : ICloneable
{
    private string primaryText;
    private string secondaryText;

    public TextSanitizer()
    {
    }

    public string GetPrimaryText()
    {
        return primaryText;
    }

    public void SetPrimaryText(string value)
    {
        primaryText = value;
    }

    public string GetSecondaryText()
    {
        return secondaryText;
    }

    public void SetSecondaryText(string value)
    {
        secondaryText = value;
    }

    public object Clone()
    {
        return MemberwiseClone();
    }

    /// <summary>
    /// Entfernt Steuerzeichen außer Tabulator und Zeilenumbrüchen.
    /// </summary>
    internal static string RemoveControlCharacters(string text)
    {
        // Null and empty input both return an empty string, never null.
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        for (int i = text.Length - 1; i >= 0; i--)
        {
            if (IsRemovableCharacter(text[i]))
            {
                text = text.Remove(i, 1);
            }
        }

        return text;
    }

    private static bool IsRemovableCharacter(char c)
    {
        switch (c)
        {
            case '\t':
            case '\n':
            case '\r':
                return false;
            default:
                // Tab, LF and CR are kept. Every other character that char.IsControl reports is
                // removed.
                return char.IsControl(c);
        }
    }
}
