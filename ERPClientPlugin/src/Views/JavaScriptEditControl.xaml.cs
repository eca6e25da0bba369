namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
  using ICSharpCode.AvalonEdit;
  using ICSharpCode.AvalonEdit.Document;
  using ICSharpCode.AvalonEdit.Indentation;
  using ICSharpCode.AvalonEdit.Search;
  using MelnoTec.Common;
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Implements a user control that allows the entry of JavaScript.
  /// </summary>
  public partial class JavaScriptEditControl : UserControl
  {
    /// <summary>
    /// Specifies if validation of the whole object is disabled.
    /// </summary>
    public static readonly DependencyProperty DisableObjectValidationProperty = DependencyProperty.Register( "DisableObjectValidation", typeof( bool ), typeof( JavaScriptEditControl ), new FrameworkPropertyMetadata( false ) );

    /// <summary>
    /// Holds the Value dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register( "Value", typeof( string ), typeof( JavaScriptEditControl ), new FrameworkPropertyMetadata( ValueChanged ) { BindsTwoWayByDefault = true } );

    #region Property Value

    /// <summary>
    /// Holds the tree items that can be inserted into the code.
    /// </summary>
    public static readonly DependencyProperty TreeItemsProperty = DependencyProperty.Register( "TreeItems", typeof( IEnumerable<ERPTreeItem> ), typeof( JavaScriptEditControl ), new PropertyMetadata( null ) );

    /// <summary>
    /// Determines whether the value is valid.
    /// </summary>
    public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register( "IsValid", typeof( bool ), typeof( JavaScriptEditControl ), new PropertyMetadata( true ) );

    /// <summary>
    /// Specifies the type of the value expected to be deserialized into.
    /// </summary>
    public static readonly DependencyProperty CheckTypeProperty = DependencyProperty.Register( "CheckType", typeof( Type ), typeof( JavaScriptEditControl ), new PropertyMetadata( ValueChanged ) );

    /// <summary>
    /// Holds any error message encountered while deserializing the value.
    /// </summary>
    public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register( "ErrorMessage", typeof( string ), typeof( JavaScriptEditControl ), new PropertyMetadata( string.Empty ) );

    /// <summary>
    /// Determines whether Java Script or Newton soft is the default mode.
    /// </summary>
    public static readonly DependencyProperty JavaScriptModeProperty = DependencyProperty.Register( "JavaScriptMode", typeof( bool ), typeof( JavaScriptEditControl ), new PropertyMetadata( true, JavaScriptModeChanged ) );

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="JavaScriptEditControl"/> class.
    /// </summary>
    public JavaScriptEditControl()
    {
      // The named editor element from the XAML exists only after InitializeComponent, so every
      // setup step below must follow this call.
      this.InitializeComponent();

      SearchPanel.Install( codeEditor );

      // Indentation comes from the previous line when a new line is started. Closing braces are
      // moved back separately in CodeEditorTextEntered.
      codeEditor.TextArea.IndentationStrategy = new JavaScriptIndentationStrategy();

      codeEditor.TextArea.TextEntering += CodeEditorTextEntering;
      codeEditor.TextArea.TextEntered += CodeEditorTextEntered;

      // convert tabs to spaces
      codeEditor.Options.ConvertTabsToSpaces = true;
      // Two matches the two-space unit that the tab replacement and the closing-brace outdent in
      // this file assume.
      codeEditor.Options.IndentationSize = 2;

      // Re-validates once on load, after all bound properties have been applied, regardless of the
      // order bindings set Value and CheckType.
      this.Loaded += ( s, a ) => this.CheckValue();
    }

    /// <summary>
    /// Occurs when the Value is being validated.
    /// </summary>
    public event EventHandler<JavaScriptEditValidationArgs> Validate;

    /// <summary>
    /// Unwrapped Property DisableObjectValidation.
    /// </summary>
    /// <value><see cref="DisableObjectValidationProperty"/></value>
    public bool DisableObjectValidation
    {
      get { return (bool)GetValue( DisableObjectValidationProperty ); }
      set { SetValue( DisableObjectValidationProperty, value ); }
    }

    /// <summary>
    /// Unwrapped Property TreeItems.
    /// </summary>
    /// <value><see cref="TreeItemsProperty"/></value>
    internal IEnumerable<ERPTreeItem> TreeItems
    {
      get { return (IEnumerable<ERPTreeItem>)GetValue( TreeItemsProperty ); }
      set { SetValue( TreeItemsProperty, value ); }
    }

    /// <summary>
    /// Unwrapped Property Value.
    /// </summary>
    /// <value><see cref="ValueProperty"/></value>
    public string Value
    {
      get { return (string)GetValue( ValueProperty ); }
      set { SetValue( ValueProperty, value ); }
    }

    /// <summary>
    /// Handler function for the Value dependency property.
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void ValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      ( d as JavaScriptEditControl )?.CheckValue();
    }

    /// <summary>
    /// Validates the current value.
    /// </summary>
    private void CheckValue()
    {
      var type = CheckType;

      // Only JSON mode with non-empty text is checked. Otherwise IsValid becomes true, but
      // ErrorMessage keeps any earlier message.
      if ( !string.IsNullOrEmpty( Value ) && !JavaScriptMode )
      {
        if ( type == null )
        {
          // Without a CheckType the text is deserialized into an ExpandoObject, so only
          // well-formed JSON is required.
          type = typeof( System.Dynamic.ExpandoObject );
        }
        try
        {
          object obj = null;

          // With object validation disabled, Validate handlers receive a null Object and must
          // judge the raw Text themselves.
          if( !DisableObjectValidation )
          {
            obj = JsonConvert.DeserializeObject( Value, type );
          }

          // allow manual validation as well.
          var args = new JavaScriptEditValidationArgs( Value, obj );

          // Handlers may clear args.IsValid. An exception thrown by a handler is caught below and
          // reported like a deserialization error.
          Validate?.Invoke( this, args );

          if( !args.IsValid )
          {
            // A handler that marks the value invalid without a message gets the generic translated
            // error.
            ErrorMessage = string.IsNullOrEmpty( args.ErrorMessage ) ? tr._( "errors.generic" ) : args.ErrorMessage;

            IsValid = false;
            return;
          }
        }
        catch( Exception ex )
        {
          // The JSON parser's message is shown as is, so it can carry line and position details.
          ErrorMessage = ex.Message;

          IsValid = false;
          return;
        }

        ErrorMessage = string.Empty;
        IsValid = true;
      }
      else
      {
        IsValid = true;
      }
    }

    /// <summary>
    /// Unwrapped Property IsValid.
    /// </summary>
    /// <value><see cref="IsValidProperty"/></value>
    public bool IsValid
    {
      get { return (bool)GetValue( IsValidProperty ); }
      set { SetValue( IsValidProperty, value ); }
    }

    /// <summary>
    /// Unwrapped Property CheckType.
    /// </summary>
    /// <value><see cref="CheckTypeProperty"/></value>
    public Type CheckType
    {
      get { return (Type)GetValue( CheckTypeProperty ); }
      set { SetValue( CheckTypeProperty, value ); }
    }

    /// <summary>
    /// Unwrapped Property ErrorMessage.
    /// </summary>
    /// <value><see cref="ErrorMessageProperty"/></value>
    public string ErrorMessage
    {
      get { return (string)GetValue( ErrorMessageProperty ); }
      set { SetValue( ErrorMessageProperty, value ); }
    }

    /// <summary>
    /// Unwrapped Property JavaScriptModeProperty.
    /// </summary>
    /// <value><see cref="JavaScriptModeProperty"/></value>
    public bool JavaScriptMode
    {
      get { return (bool)GetValue( JavaScriptModeProperty ); }
      set { SetValue( JavaScriptModeProperty, value ); }
    }

    /// <summary>
    /// Handles mode changes.
    /// </summary>
    /// <remarks>
    /// Not used so it does nothing.
    /// </remarks>
    private static System.Windows.PropertyChangedCallback JavaScriptModeChanged = delegate { };

    /// <summary>
    /// Measures code indenting when code text is entered.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
    private void CodeEditorTextEntered( object sender, System.Windows.Input.TextCompositionEventArgs e )
    {
      // Runs after the character has been inserted, so the caret's line already contains the
      // closing brace or bracket.
      if( e.Text == "}" || e.Text == ")" )
      {
        var line = codeEditor.Document.GetLineByOffset( codeEditor.CaretOffset );
        var prevLine = line.PreviousLine;

        if( prevLine != null )
        {
          var whitespacePrev = TextUtilities.GetWhitespaceAfter( this.codeEditor.Document, prevLine.Offset );
          var whitespaceCur = TextUtilities.GetWhitespaceAfter( this.codeEditor.Document, line.Offset );

          // Tabs count as two spaces here, so mixed tab and space indentation compares by width.
          // These variables hold the whitespace strings; their lengths are compared.
          var prevLength = this.codeEditor.Document.GetText( whitespacePrev ).Replace( "\t", "  " );
          var curLength = this.codeEditor.Document.GetText( whitespaceCur ).Replace( "\t", "  " );

          var ldt = this.codeEditor.Document.GetText( line.Offset, line.Length ).Trim();

          // If the line only contains the closing brace (or closing bracket) then indent it back by one.
          if( ldt.Length == 1 && prevLength.Length == curLength.Length && curLength.Length >= 2 )
          {
            curLength = curLength.Substring( 2 );

            // The whole leading whitespace is replaced with the tab-expanded text, so tabs on this
            // line become spaces.
            this.codeEditor.Document.Replace( whitespaceCur.Offset, whitespaceCur.Length, curLength, OffsetChangeMappingType.Normal );
          }
        }
      }
    }

    /// <summary>
    /// Handles the TextEntering event of the CodeEditor control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void CodeEditorTextEntering( object sender, System.Windows.Input.TextCompositionEventArgs e )
    {
    }


    /// <summary>
    /// Handles the DoubleClick event of the ScriptSelectionControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ERPTreeItem"/> instance containing the event data.</param>
    internal void ScriptSelectionControl_OnDoubleClick( object sender, ERPTreeItem e )
    {
      if( e != null )
      {
        try
        {
          // The item's InternalName is what gets written into the code, not a display text.
          var text = e.InternalName;

          if( !string.IsNullOrEmpty( text ) )
          {
            if( codeEditor.SelectionLength > 0 )
            {
              var start = codeEditor.SelectionStart;

              codeEditor.Document.Replace( start, codeEditor.SelectionLength, text );

              // The inserted text stays selected, so another pick replaces it again.
              codeEditor.Select( start, text.Length );
            }
            else
            {
              codeEditor.Document.Insert( codeEditor.CaretOffset, text );

              if( text.EndsWith( "()" ) )
              {
                // For a call like "foo()" the caret ends between the parentheses, ready for
                // arguments.
                codeEditor.CaretOffset--;
              }
            }
            codeEditor.Focus();
          }
        }
        catch( Exception ex )
        {
          // Insert failures are logged only, so a double-click never throws into the UI.
          Logging.WriteException( ex );
        }
      }
    }
  }

  /// <summary>
  /// Provides additional arguments during validation.
  /// </summary>
  public class JavaScriptEditValidationArgs : EventArgs
  {
    /// <summary>
    /// The text
    /// </summary>
    private readonly string text;

    /// <summary>
    /// The object
    /// </summary>
    private readonly object obj; // the deserialized object
    
    /// <summary>
    /// The is valid
    /// </summary>
    private bool isValid;

    /// <summary>
    /// The error message
    /// </summary>
    private string errorMessage;

    /// <summary>
    /// Initializes a new instance of the <see cref="JavaScriptEditValidationArgs"/> class.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="obj">The object.</param>
    public JavaScriptEditValidationArgs( string text, object obj )
    {
      this.text = text;
      this.obj = obj;
      // Starts valid; a handler only has to set IsValid to false to reject the value.
      this.isValid = true;
      this.errorMessage = string.Empty;
    }

    /// <summary>
    /// Gets the text.
    /// </summary>
    /// <value>
    /// The text.
    /// </value>
    public string Text
    {
      get { return this.text; }
    }

    /// <summary>
    /// Gets the object.
    /// </summary>
    /// <value>
    /// The object.
    /// </value>
    public object Object
    {
      get { return this.obj; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is valid.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
    /// </value>
    public bool IsValid
    {
      get { return isValid; }
      set { isValid = value; }
    }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    /// <value>
    /// The error message.
    /// </value>
    public string ErrorMessage
    {
      get { return errorMessage; }
      set { errorMessage = value; }
    }
  }
}
