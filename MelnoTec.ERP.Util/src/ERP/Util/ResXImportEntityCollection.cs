/*
 * Holds import entities plus per-action data and merges other collections in, rejecting
 * conflicting actions or data. Merging works on copies that replace both properties only after
 * every input succeeds, so a false result leaves the collection unchanged.
 */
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
		List<ResXImportEntity> mergedEntities = Entities.ToList();
		Dictionary<ResXImportAction, byte[]> mergedData = Data.ToDictionary((KeyValuePair<ResXImportAction, byte[]> s) => s.Key, (KeyValuePair<ResXImportAction, byte[]> s) => s.Value);
		foreach (ResXImportEntityCollection collection in toMerge)
		{
			foreach (ResXImportEntity entity in collection.Entities)
			{
				// Entities held before this merge are skipped, as judged by the list's Contains.
				if (Entities != null && Entities.Contains(entity))
				{
					continue;
				}
				int? entityId = entity.EntityId;
				if (entityId.HasValue)
				{
					// A match on RefId and EntityId is dropped if it has no actions and fails the
					// merge if any action overlaps; existing {A} with incoming {B} appends it,
					// incoming {A, B} returns false.
					IEnumerable<ResXImportEntity> sameEntities = mergedEntities?.Where((ResXImportEntity s) => s.RefId == entity.RefId && s.EntityId == entity.EntityId);
					if (sameEntities != null && sameEntities.Any())
					{
						List<ResXImportAction> actions = entity.Actions;
						if (actions == null || !actions.Any())
						{
							continue;
						}
						if (entity.Actions.Where((ResXImportAction s) => sameEntities.Any((ResXImportEntity p) => p.Actions != null && p.Actions.Contains(s))).Any())
						{
							Logging.WriteError(StringDecryptor.Decode(-301588310));
							return false;
						}
					}
				}
				mergedEntities.Add(entity);
			}
			foreach (KeyValuePair<ResXImportAction, byte[]> datum in collection.Data)
			{
				if (mergedData.ContainsKey(datum.Key))
				{
					// Arrays compare by reference, so only the same array or an existing null
					// passes; the existing entry, even null, is kept.
					if (mergedData[datum.Key] == null || mergedData[datum.Key] == datum.Value)
					{
						continue;
					}
					Logging.WriteError(StringDecryptor.Decode(-301588103));
					return false;
				}
				mergedData.Add(datum.Key, datum.Value);
			}
		}
		Entities = mergedEntities;
		Data = mergedData;
		return true;
	}

	public static ResXImportEntityCollection Merge(IEnumerable<ResXImportEntityCollection> colls)
	{
		// Zero or one input returns that same instance, or null, without copying.
		if (colls == null || colls.Count() <= 1)
		{
			return colls?.FirstOrDefault();
		}
		ResXImportEntityCollection resXImportEntityCollection = new ResXImportEntityCollection();
		if (!resXImportEntityCollection.Add(colls))
		{
			return null;
		}
		return resXImportEntityCollection;
	}
}
