/*
 * Builds a numbered variant of a file name that does not collide with the given names. If the base
 * name already ends in a numbered suffix matched by a regex from the string table, the number is
 * incremented; otherwise numbering starts at 2. The candidate is compared case-insensitively
 * against the list and incremented on each hit until no name matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

internal static class FileNaming
{
  public static string NextFreeName(string fileName, IEnumerable<string> filenames)
  {
    Regex regex = new Regex(StringTable.yf(-1086278459));

    string newFileName = string.Empty;

    string baseName = Path.GetFileNameWithoutExtension(fileName);
    string extension = Path.GetExtension(fileName);
    int level = 2;
    Match match = regex.Match(baseName);
    if (match.Success)
    {
      // The named groups give the current number and the base name without its suffix. The new
      // name uses that number plus one.
      level = Convert.ToInt32(match.Groups[StringTable.yf(-1086278426)].Value);
      baseName = match.Groups[StringTable.yf(-1086278416)].Value;
      ++level;
    }
    int previousLevel;
    // The loop ends once a pass through the list finds no match and leaves level unchanged. A null
    // list returns the first candidate.
    do
    {
      previousLevel = level;
      newFileName = baseName + StringTable.yf(-1086278403) + level.ToString() + StringTable.yf(-1086278524) + extension;
      if (filenames != null)
      {
        foreach (string existing in filenames)
        {
          if (newFileName.Equals(existing, StringComparison.CurrentCultureIgnoreCase))
          {
            ++level;
            break;
          }
        }
      }
    }
    while (previousLevel != level);
    return newFileName;
  }
}
