namespace MelnoTec.DMS
{
  /// <summary>
  /// The search order.
  /// </summary>
  public class SearchOrder
  {
 
    /// <summary>
    /// Initializes a new instance of the <see cref="SearchOrder"/> class.
    /// </summary>
    public SearchOrder()
    {
    }
 

    /// <summary>
    /// Gets or sets the columns which determine the order.
    /// </summary>
    /// <value>The columns.</value>
    public SearchOrderColumn[] Columns { get; set; }


    /// <summary>
    /// Gets or sets the language used during the sorting 
    /// </summary>
    /// <value>The language.</value>
    public string Language { get; set; }
  }
}
