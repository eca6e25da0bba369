/*
 * Menu item contract that adds an indicator's id, name and URL.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.BAF.Connection
{
	public interface IIndicatorItem : IMenuItem
	{
		string IndicatorId { get; set; }
		string IndicatorName { get; set; }
		string IndicatorUrl { get; set; }
	}
}
