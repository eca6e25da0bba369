namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
  using ICSharpCode.AvalonEdit.Document;
  using ICSharpCode.AvalonEdit.Indentation;
  using MelnoTec.Common;

  /// <summary>
  /// Provides indentation for JavaScript code.
  /// </summary>
  internal class JavaScriptIndentationStrategy : IIndentationStrategy
  {
    /// <summary>
    /// The indentation string
    /// </summary>
    private string indString = "  ";

    /// <summary>
    /// Initializes a new instance of the <see cref="JavaScriptIndentationStrategy"/> class.
    /// </summary>
    public JavaScriptIndentationStrategy()
    {
    }

    /// <summary>
    /// Gets or sets the indentation string.
    /// </summary>
    /// <value>
    /// The indentation string.
    /// </value>
    /// <exception cref="System.ArgumentException">Indentation string must not be null or empty.</exception>
    public string IndentationString
    {
      get
      {
        return this.indString;
      }

      set
      {
        // An empty unit would silently stop the block indentation added after "{" or "(".
        if( string.IsNullOrEmpty( value ) )
        {
          throw new System.ArgumentException( "Indentation string must not be null or empty." );
        }

        this.indString = value;
      }
    }

    /// <summary>
    /// Indents the line.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="line">The line.</param>
    /// <exception cref="System.ArgumentNullException">
    /// document
    /// or
    /// line
    /// </exception>
    public virtual void IndentLine( TextDocument document, DocumentLine line )
    {
      if ( document == null )
      {
        throw new System.ArgumentNullException( "document" );
      }

      if ( line == null )
      {
        throw new System.ArgumentNullException( "line" );
      }

      var prevLine = line.PreviousLine;

      if( prevLine != null )
      {
        // The new line starts from the previous line's leading whitespace, with tabs widened to
        // two spaces.
        var whitespace = TextUtilities.GetWhitespaceAfter( document, prevLine.Offset );
        var sb = document.GetText( whitespace );

        sb = sb.Replace( "\t", "  " );

        var lastLineContent = document.GetText( prevLine.Offset, prevLine.Length ).Trim();

        // One extra unit follows a line ending in an opening brace or parenthesis. Trim ignores
        // trailing spaces there.
        if ( lastLineContent.EndsWith("{" ) || lastLineContent.EndsWith( "(" ) )
        {
          sb += this.IndentationString;
        }

        whitespace = TextUtilities.GetWhitespaceAfter( document, line.Offset );

        // Replaces whatever whitespace the new line already starts with, so it is never indented
        // twice. The first line is never touched.
        document.Replace( whitespace.Offset, whitespace.Length, sb, OffsetChangeMappingType.RemoveAndInsert );
      }
    }

    /// <summary>
    /// Indents the lines.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="beginLine">The begin line.</param>
    /// <param name="endLine">The end line.</param>
    public virtual void IndentLines( TextDocument document, int beginLine, int endLine )
    {
    }
  }
}
