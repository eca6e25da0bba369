using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelnoTec.Common;

/// <summary>
/// Used internally to assist in converting a dictionary into an array using
/// LINQ.
/// </summary>
internal sealed class PairSnapshot<TKey, TValue> {
	private IDictionary<TKey, TValue> _dictionary;

	public PairSnapshot(ReadOnlyDictionary<TKey, TValue> dictionary) {
		if (dictionary == null) {
			throw new ArgumentNullException("dictionary");
		}

		this._dictionary = dictionary;
	}

	public KeyValuePair<TKey, TValue>[] ToArray() {
		KeyValuePair<TKey, TValue>[] result;
		result = new KeyValuePair<TKey, TValue>[_dictionary.Count];
		_dictionary.CopyTo(result, 0);
		return result;
	}
}
