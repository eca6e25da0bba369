namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
  using System.Windows;

  /// <summary>
  /// Provides dependency properties used to trace an items location within a container.
  /// </summary>
  public class ItemTracer : FrameworkElement
  {
    /// <summary>
    /// Determines if this item is the first item within the visual field.
    /// </summary>
    public static readonly DependencyProperty IsFirstInLineProperty = DependencyProperty.Register( "IsFirstInLine", typeof( bool ), typeof( ItemTracer ), new PropertyMetadata( false ) );

    /// <summary>
    /// Determines if this item is the last item within the visual field.
    /// </summary>
    public static readonly DependencyProperty IsLastInLineProperty = DependencyProperty.Register( "IsLastInLine", typeof( bool ), typeof( ItemTracer ), new PropertyMetadata( false ) );

    /// <summary>
    /// Determines if this item is the first item of a collection.
    /// </summary>
    public static readonly DependencyProperty IsFirstItemProperty = DependencyProperty.Register( "IsFirstItem", typeof( bool ), typeof( ItemTracer ), new PropertyMetadata( false ) );

    /// <summary>
    /// Determines if this item is the last item of a collection.
    /// </summary>
    public static readonly DependencyProperty IsLastItemProperty = DependencyProperty.Register( "IsLastItem", typeof( bool ), typeof( ItemTracer ), new PropertyMetadata( false ) );

    /// <summary>
    /// Specifies the width of the container.
    /// </summary>
    public static readonly DependencyProperty ContainerWidthProperty = DependencyProperty.Register( "ContainerWidth", typeof( double ), typeof( ItemTracer ), new PropertyMetadata( 0d, OnContainerWidthChanged ) );

    /// <summary>
    /// Specifies the container the x-coordinates are measured against.
    /// </summary>
    public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register( "Container", typeof( UIElement ), typeof( ItemTracer ) );

    /// <summary>
    /// Specifies the amount of items in the parent collection.
    /// </summary>
    public static readonly DependencyProperty ItemsCountProperty = DependencyProperty.Register( "ItemsCount", typeof( int ), typeof( ItemTracer ), new PropertyMetadata( 0, OnItemsCountChanged ) );

    /// <summary>
    /// Specifies the index of the item within its collection.
    /// </summary>
    public static readonly DependencyProperty ItemIndexProperty = DependencyProperty.Register( "ItemIndex", typeof( int ), typeof( ItemTracer ), new PropertyMetadata( 0, OnItemIndexChanged ) );

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemTracer"/> class.
    /// </summary>
    public ItemTracer()
    {
      // With the defaults (count 0, index 0) this yields IsFirstItem true and IsLastItem false. It
      // also measures in-line position before the element is laid out.
      EvaluateIsFirstLastInLine( this );
      EvaluateIsFirstLastItem( this );
    }

    #region Property adapters


    /// <summary>
    /// Gets or sets a value indicating whether this instance is first in line.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is first in line; otherwise, <c>false</c>.
    /// </value>
    public bool IsFirstInLine
    {
      get { return (bool)GetValue( IsFirstInLineProperty ); }
      set { SetValue( IsFirstInLineProperty, value ); }
    }


    /// <summary>
    /// Gets or sets a value indicating whether this instance is last in line.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is last in line; otherwise, <c>false</c>.
    /// </value>
    public bool IsLastInLine
    {
      get { return (bool)GetValue( IsLastInLineProperty ); }
      set { SetValue( IsLastInLineProperty, value ); }
    }


    /// <summary>
    /// Gets or sets a value indicating whether this instance is first item.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is first item; otherwise, <c>false</c>.
    /// </value>
    public bool IsFirstItem
    {
      get { return (bool)GetValue( IsFirstItemProperty ); }
      set { SetValue( IsFirstItemProperty, value ); }
    }


    /// <summary>
    /// Gets or sets a value indicating whether this instance is last item.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is last item; otherwise, <c>false</c>.
    /// </value>
    public bool IsLastItem
    {
      get { return (bool)GetValue( IsLastItemProperty ); }
      set { SetValue( IsLastItemProperty, value ); }
    }


    /// <summary>
    /// Gets or sets the width of the container.
    /// </summary>
    /// <value>
    /// The width of the container.
    /// </value>
    public double ContainerWidth
    {
      get { return (double)GetValue( ContainerWidthProperty ); }
      set { SetValue( ContainerWidthProperty, value ); }
    }


    /// <summary>
    /// Gets or sets the container.
    /// </summary>
    /// <value>
    /// The container.
    /// </value>
    public UIElement Container
    {
      get { return (UIElement)GetValue( ContainerProperty ); }
      set { SetValue( ContainerProperty, value ); }
    }


    /// <summary>
    /// Gets or sets the items count.
    /// </summary>
    /// <value>
    /// The items count.
    /// </value>
    public int ItemsCount
    {
      get { return (int)GetValue( ItemsCountProperty ); }
      set { SetValue( ItemsCountProperty, value ); }
    }


    /// <summary>
    /// Gets or sets the index of the item.
    /// </summary>
    /// <value>
    /// The index of the item.
    /// </value>
    public int ItemIndex
    {
      get { return (int)GetValue( ItemIndexProperty ); }
      set { SetValue( ItemIndexProperty, value ); }
    }
    #endregion

    /// <summary>
    /// Called when [container width changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void OnContainerWidthChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      // Only a ContainerWidth change re-evaluates the line position. Moving or resizing the item
      // alone does not.
      EvaluateIsFirstLastInLine( d );
    }

    /// <summary>
    /// Called when [items count changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void OnItemsCountChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      // Both item flags depend on count and index together, so either change recomputes both.
      EvaluateIsFirstLastItem( d );
    }

    /// <summary>
    /// Called when [item index changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void OnItemIndexChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      EvaluateIsFirstLastItem( d );
    }

    /// <summary>
    /// Evaluates a item concerning its possition within the container.
    /// </summary>
    /// <param name="d">The dependency object.</param>
    private static void EvaluateIsFirstLastInLine( DependencyObject d )
    {
      var isLastInLine = false;
      var item = (ItemTracer)d;

      // Position of this item's top-left corner relative to Container; only X is used.
      var relativeXPoint = item.TranslatePoint( new Point( 0, 0 ), (UIElement)item.GetValue( ContainerProperty ) );

      // Check if there is room for another item beyond this item.
      if( (double)item.GetValue( ContainerWidthProperty ) - relativeXPoint.X < ((double)item.GetValue( FrameworkElement.ActualWidthProperty )) * 2 )
      {
        isLastInLine = true;
      }

      // SetCurrentValue keeps any binding or style setter on the property in place.
      item.SetCurrentValue( IsLastInLineProperty,  isLastInLine );
    }

    private static void EvaluateIsFirstLastItem( DependencyObject d )
    {
      var item =  (ItemTracer)d;
      var isLastItem = false;

      // Last when index equals count minus one, e.g. count 5 and index 4. With count 0 no index
      // qualifies.
      if( (int)item.GetValue( ItemsCountProperty ) - (int)item.GetValue( ItemIndexProperty ) == 1 ) 
      {
        isLastItem = true;
      }

      item.SetCurrentValue( IsLastItemProperty, isLastItem );
      // First depends only on index 0, regardless of count, so an item in an empty collection is
      // first but not last.
      item.SetCurrentValue( IsFirstItemProperty, (int)item.GetValue( ItemIndexProperty ) == 0 );
    }
  }
}
