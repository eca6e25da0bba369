/*
 * Static helpers that run values through the expression processor and build a numbered file name
 * not already among given names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using MelnoTec.Common;
using MelnoTec.Common.Expression;

static class TemplateHelpers
{
    public static void ProcessDictionaryValues(Dictionary<string, string> values, EvaluationVars evalVars)
    {
        // Keys are copied first because assigning values[key] while enumerating the dictionary
        // itself would invalidate the enumerator.
        foreach (string key in new List<string>(values.Keys))
        {
            string processed = ExpressionProcessing.Process(values[key], evalVars);
            values[key] = processed;
        }
    }

    public static CKVersion ParseVersion(string version, EvaluationVars evalVars)
    {
        // If processing throws, the error is logged and the raw, unprocessed text is parsed
        // instead.
        string processed = version;
        try
        {
            processed = ExpressionProcessing.Process(version, evalVars);
        }
        catch (Exception e)
        {
            Logging.WriteError(StringTable.Get(-1086287040), e);
        }
        return new CKVersion(processed);
    }

    public static string GenerateUniqueFileName(string fileName, IEnumerable<string> existingNames)
    {
        Regex pattern = new Regex(StringTable.Get(-1086278459));
        string result = string.Empty;
        string name = Path.GetFileNameWithoutExtension(fileName);
        string extension = Path.GetExtension(fileName);
        // Numbering starts at 2. If the name matches the pattern, its captured number plus one is
        // used instead, and the captured base name replaces the name.
        int number = 2;

        Match match = pattern.Match(name);
        if (match.Success)
        {
            number = Convert.ToInt32(match.Groups[StringTable.Get(-1086278426)].Value);
            name = match.Groups[StringTable.Get(-1086278416)].Value;
            number++;
        }

        int previous;
        // Each collision raises the number and rebuilds the candidate. The loop ends on a pass
        // with no case-insensitive match in the current culture. Example: if candidates numbered 2
        // and 3 already exist, the result uses 4.
        do
        {
            previous = number;
            result = name + StringTable.Get(-1086278403) + number.ToString() + StringTable.Get(-1086278524) + extension;
            if (existingNames != null)
            {
                foreach (string existing in existingNames)
                {
                    if (result.Equals(existing, StringComparison.CurrentCultureIgnoreCase))
                    {
                        number++;
                        break;
                    }
                }
            }
        } while (previous != number);

        return result;
    }
}
