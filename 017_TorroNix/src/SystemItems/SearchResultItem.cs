namespace TorroNix.SystemItems
{
	internal abstract class SearchResultItem : BaseItem
	{
		protected SearchResultItem(SystemConnection conn, string id) : base(conn, id)
		{
		}
	}
}
