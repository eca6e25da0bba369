namespace MelnoTec.DMS
{
  /// <summary>
  /// An order column.
  /// </summary>
  public class SearchOrderColumn
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SearchOrderColumn"/> class.
    /// </summary>
    public SearchOrderColumn()
    {
    }

    /// <summary>
    /// Gets or sets the name of the column.
    /// </summary>
    /// <value>The name of the column.</value>
    public string ColumnName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the elements shold be sorted descending.
    /// </summary>
    /// <value><c>true</c> if descending; otherwise, <c>false</c>.</value>
    public bool Descending { get; set; }
  }
}
