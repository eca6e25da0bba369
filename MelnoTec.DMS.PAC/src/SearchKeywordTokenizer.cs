/*
 * Splits free text into a lowercase, duplicate-free set of search keywords. Tokenize wraps the
 * text in commas and repeatedly scans for the next run that starts with a letter, digit or '-'. A
 * run continues over '-', '_' and the digit-bound '.', ',', '/' and ':' that the helper predicates
 * accept. Each run is stored whole, and runs with '-' or '_' parts and dates are also stored as
 * their trailing pieces. The HashSet removes repeats, so the returned array has no set order.
 */
using System;
using System.Collections.Generic;

internal sealed class SearchKeywordTokenizer
{
    public static string[] Tokenize(string content)
    {
        const string comma = ",";
        int i;
        int ilen = content.Length;
        // Index 1 skips the added leading comma.
        int last_p = 1;
        bool atBoundary = true;
        bool foundToken = true;

        var hash = new HashSet<string>();

        // The trailing comma fails every end test, so each end scan stops before the string's end.
        // ilen is the original length plus these two commas.
        content = comma + content + comma;
        ilen += 2;
        // Each pass emits at most one token and resumes at that token's end character. A pass that
        // finds none ends the loop, so empty input yields an empty array.
        while (foundToken)
        {
            foundToken = false;
            //find first
            for (i = last_p; i < ilen; i++)
            {
                //found start
                if (IsTokenChar(content[i]))
                {
                    //skip leading comma
                    if (!atBoundary)
                    {
                        //atBoundary -> if last filled with comma close -> skip this char
                        continue;
                    }
                    atBoundary = false;
                    // A leading '-' starts the end scan one character later, so for "-abc" it
                    // begins at 'b'. The '-' stays in the tag, but flag_sub is set only inside the
                    // end scan, so no "abc" suffix is added.
                    if ((IsSubChar(content[i]) && ((i + 1) < ilen)))
                        last_p = i + 1;
                    else
                        last_p = i;
                    last_p = last_p + 1;

                    //search for end
                    int k = last_p;
                    bool flag_sub = false;
                    for (; k < ilen; k++)
                    {
                        if (IsSubChar(content[k]))
                            flag_sub = true;

                        // A character continues the token if it is '-', '_', a letter or digit, or
                        // a '.', ',', '/' or ':' that the helpers accept between digits. So
                        // "12:30" and "1,5" stay single tokens, while "1/5" splits into "1" and
                        // "5".
                        if (!(
                                (IsSubChar(content[k])) ||
                                (IsTokenChar(content[k])) ||
                                (IsSideDot(content, k)) ||
                                (IsSeparator(content, k)) ||
                                (IsTimeSeparator(content, k))
                            )
                        )
                        {
                            //found end
                            break;
                        }
                    }
                    // Only the end is trimmed, so "abc-" becomes "abc" but a leading '-' is kept.
                    string sTag = content.Substring(i, k - i).ToLower();
                    // Entferne wirklich unerwünschte Zeichen an den Tag Außenkanten
                    sTag = sTag.TrimEnd(new[] { '-', '_' });

                    if (flag_sub)
                    {
                        // Each '-' or '_' adds the text after it, so "foo-bar_baz" adds "bar_baz"
                        // and "baz" besides the whole tag. The loop stops before the last
                        // character, so no empty suffix is added.
                        for (int m = 0; m < sTag.Length - 1; m++)
                        {
                            if (IsSubChar(sTag[m]))
                            {
                                string sTag2 = sTag.Substring(m + 1);
                                hash.Add(sTag2);
                            }
                        }
                    }

                    hash.Add(sTag);
                    // Wegen UAT-Anmerkungen zum Thema Datum in Suche
                    // (als Trennzeichen sind "." und "/" zulaessig
                    if (IsDate(sTag))
                    {
                        // Dates also add the text after each separator, so "20.11.2013" adds
                        // "11.2013" and "2013".
                        for (int m = 0; m < sTag.Length - 1; m++)
                        {
                            if (sTag[m] == '.' || sTag[m] == '/')
                                hash.Add(sTag.Substring(m + 1));
                        }
                    }
                    // Resuming at k works because content[k] failed IsTokenChar, so the next pass
                    // first sees a non-token character and marks a boundary.
                    last_p = k;
                    foundToken = true;
                    break;
                }
                if (!atBoundary)
                {
                    //end comma -> close
                    atBoundary = true;
                }
            }
        }

        var tokens = new string[hash.Count];
        hash.CopyTo(tokens);
        return tokens;
    }

    /// <summary>
    /// check for char validation
    /// </summary>
    /// <param name="ch">ch to validate</param>
    /// <returns>ch valid</returns>
    private static bool IsTokenChar(char ch)
    {
        // '-' counts as a token character and can start a token, while '_' can only continue one.
        return (Char.IsLetterOrDigit(ch) == true || ch == '-');
    }

    /// <summary>
    /// is a sub char
    /// </summary>
    /// <param name="ch">char</param>
    /// <returns>result</returns>
    private static bool IsSubChar(char ch)
    {
        return (ch == '-' || ch == '_');
    }

    /// <summary>
    /// checks position for xx.xx/xx/xx or xx./xx/xx or xx/xx./xx pattern
    /// </summary>
    /// <param name="s">string</param>
    /// <param name="i">position</param>
    /// <returns>result</returns>
    private static Boolean IsSideDot(string s, int i)
    {
        // Only a '.' or '/' with two digits on both sides joins a token. "20.11.2013" and
        // "2013/11/20" pass at each separator for that reason.
        if (i >= 2 && i <= s.Length)
            if (s[i] == '.' || s[i] == '/')
                if (Char.IsDigit(s, i - 1)
                    && Char.IsDigit(s, i - 2)
                    && Char.IsDigit(s, i + 1)
                    && Char.IsDigit(s, i + 2))
                    return (true);
        return (false);
    }

    /// <summary>
    /// checks position for xx:xx pattern
    /// </summary>
    /// <param name="s">string</param>
    /// <param name="i">position</param>
    /// <returns>result</returns>
    private static Boolean IsTimeSeparator(string s, int i)
    {
        // Two digits are needed before and after the colon, so "9:30" ends the token at ':' and
        // yields "9" and "30".
        return ((i >= 2
            && i <= s.Length)
            && s[i] == ':'
            && Char.IsDigit(s, i - 1)
            && Char.IsDigit(s, i - 2)
            && Char.IsDigit(s, i + 1)
            && Char.IsDigit(s, i + 2));
    }

    /// <summary>
    /// checks position for /d/ (/* or */ or *,* etc.) pattern
    /// </summary>
    /// <param name="s">string</param>
    /// <param name="i">position</param>
    /// <returns>result</returns>
    private static Boolean IsSeparator(string s, int i)
    {
        // Unlike IsSideDot, one digit on each side is enough and ',' is accepted, so decimals such
        // as "3.5" or "3,5" stay whole.
        if (i >= 2 && i + 1 < s.Length)
            if (s[i] == '.' || s[i] == ',')
                if (Char.IsDigit(s, i - 1)
                    && Char.IsDigit(s, i + 1))
                    return (true);
        return (false);
    }

    //Aus UAT-Anmerkungen bzgl. Suche mit verschiedenen Datumsformaten
    private static Boolean IsDate(string s)
    {
        // Length must match exactly. The 8-character layout needs digit pairs at 0-1, 3-4 and 6-7,
        // with the same '.' or '/' at positions 2 and 5.
        if (s.Length == 8) // 20.11.13 || 20/11/13
        {
            return (Char.IsDigit(s[0])
                && Char.IsDigit(s[1])
                && Char.IsDigit(s[3])
                && Char.IsDigit(s[4])
                && Char.IsDigit(s[6])
                && Char.IsDigit(s[7])
                && s[2] == s[5]
                && (s[2] == '.' || s[2] == '/'));
        }
        else if (s.Length == 10) // 20.11.2013 || 20/11/2013 || 2013.11.20 || 2013/11/20
            return (
                    Char.IsDigit(s[0])
                    && Char.IsDigit(s[1])
                    && Char.IsDigit(s[3])
                    && Char.IsDigit(s[4])
                    && Char.IsDigit(s[6])
                    && Char.IsDigit(s[7])
                    && Char.IsDigit(s[8])
                    && Char.IsDigit(s[9])
                    && s[2] == s[5]
                    && (s[2] == '.' || s[2] == '/')
                    )
                || (
                    Char.IsDigit(s[0])
                    && Char.IsDigit(s[1])
                    && Char.IsDigit(s[2])
                    && Char.IsDigit(s[3])
                    && Char.IsDigit(s[5])
                    && Char.IsDigit(s[6])
                    && Char.IsDigit(s[8])
                    && Char.IsDigit(s[9])
                    && s[4] == s[7]
                    && (s[4] == '.' || s[7] == '/')
                    )
                ;
        return (false);
    }
}
