/*
 * Describes words to highlight, each with matching options and a Color function that receives the
 * word itself, plus a JumpToFirst flag for the whole set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IHighlightWord
    {
        string Content { get; }
        bool ExactMatch { get; }
        bool CaseSensitive { get; }
        bool MatchInfixes { get; }
        Func<IHighlightWord, Color> Color { get; }
    }

    public interface IHighlighting
    {
        bool JumpToFirst { get; }
        IEnumerable<IHighlightWord> Words { get; }
    }
}
