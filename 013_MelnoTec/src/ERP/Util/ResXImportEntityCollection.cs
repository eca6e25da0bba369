using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.ResXImport;
namespace MelnoTec.ERP.Util;

public class ResXImportEntityCollection
{
	public IList<ResXImportEntity> Entities { get; private set; } = new List<ResXImportEntity>();

	public IDictionary<ResXImportAction, byte[]> Data { get; private set; } = new Dictionary<ResXImportAction, byte[]>();

	public ResXImportEntityCollection()
	{
	}

	/// <summary>
	/// Returns false on a conflicting duplicate; this collection is then left unchanged.
	/// </summary>
	public bool Add(ResXImportEntityCollection other)
	{
		return Add(new ResXImportEntityCollection[1] { other });
	}

	public bool Add(IEnumerable<ResXImportEntityCollection> toMerge)
	{
		if (toMerge == null || !toMerge.Any())
		{
			return true;
		}
		// Works on copies and assigns them only at the end, so a rejected merge changes nothing.
		List<ResXImportEntity> list = Entities.ToList();
		Dictionary<ResXImportAction, byte[]> dictionary = Data.ToDictionary((KeyValuePair<ResXImportAction, byte[]> s) => s.Key, (KeyValuePair<ResXImportAction, byte[]> s) => s.Value);
		foreach (ResXImportEntityCollection item in toMerge)
		{
			foreach (ResXImportEntity item2 in item.Entities)
			{
				// Only entities already present before this call are skipped; duplicates within
				// the merged sets are checked against the working list.
				if (Entities != null && Entities.Contains(item2))
				{
					continue;
				}
				int? entityId = item2.EntityId;
				if (entityId.HasValue)
				{
					// Entities with the same RefId and EntityId may be combined only if their
					// action lists do not overlap; a duplicate without actions is dropped.
					IEnumerable<ResXImportEntity> enumerable = list?.Where((ResXImportEntity s) => s.RefId == item2.RefId && s.EntityId == item2.EntityId);
					if (enumerable != null && enumerable.Any())
					{
						List<ResXImportAction> actions = item2.Actions;
						if (actions == null || !actions.Any())
						{
							continue;
						}
						if (item2.Actions.Where((ResXImportAction s) => enumerable.Any((ResXImportEntity p) => p.Actions != null && p.Actions.Contains(s))).Any())
						{
							Logging.WriteError(StringDecryptor.Decode(-301588310));
							return false;
						}
					}
				}
				list.Add(item2);
			}
			foreach (KeyValuePair<ResXImportAction, byte[]> datum in item.Data)
			{
				if (dictionary.ContainsKey(datum.Key))
				{
					// A key with a null existing value, or the same array reference, is accepted;
					// byte content is not compared.
					if (dictionary[datum.Key] == null || dictionary[datum.Key] == datum.Value)
					{
						continue;
					}
					Logging.WriteError(StringDecryptor.Decode(-301588103));
					return false;
				}
				dictionary.Add(datum.Key, datum.Value);
			}
		}
		Entities = list;
		Data = dictionary;
		return true;
	}

	public static ResXImportEntityCollection Merge(IEnumerable<ResXImportEntityCollection> colls)
	{
		// Null gives null and a single collection is returned as is, not copied.
		if (colls == null || colls.Count() <= 1)
		{
			return colls?.FirstOrDefault();
		}
		ResXImportEntityCollection resXImportEntityCollection = new ResXImportEntityCollection();
		if (!resXImportEntityCollection.Add(colls))
		{
			// Null signals a conflict between the inputs.
			return null;
		}
		return resXImportEntityCollection;
	}
}
