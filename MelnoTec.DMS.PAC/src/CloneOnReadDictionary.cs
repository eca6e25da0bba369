using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Generisches Dictionary für einfaches Zugreifen und Verändern von Einträgen.
/// </summary>
/// <typeparam name="T0">Schlüssel für den Eintrag</typeparam>
/// <typeparam name="T1">Wert des Eintrag (Muss nicht ausgefüllt werden, bildet dann einen Dummy)</typeparam>
/// <remarks>
/// Die Klasse bietet im Grund einen ToValueArray-Operator an, allerdings werden die Werte innerhalb des Dictionary im Lazy-Amortisation Verfahren geklont. D.h. eine Werte wird nur dann veraendert wenn darauf zugegriffen wird!
/// </remarks>
internal sealed class CloneOnReadDictionary<T0, T1> : IDictionary<T0, T1>
	where T1 : ICloneable
{
	private Dictionary<T0, Slot> root = new Dictionary<T0, Slot>();

	public T1 this[T0 p]
	{
		get
		{
			// Referenz für zu liefernden Wert holen (Und ggf. hinzufügen!)
			if(!root.ContainsKey(p))
			{
				// Reading a missing key inserts a default value instead of throwing, so the getter
				// changes Count.
				root[p] = new Slot() { Value = default(T1), NeedsClone = false };
			}

			Slot ret = root[p];

			// Ggf den bestehenden Klonen und diesem den neuen Status setzen
			if(ret.NeedsClone)
			{
				ret.Value = (T1)ret.Value.Clone();
				ret.NeedsClone = false;
			}
			// Referenz zurückliefern.
			return ret.Value;
		}
		set
		{
			// Wert in die Liste der Referenzen kopieren.
			root[p] = new Slot() { Value = value, NeedsClone = false };
		}

	}

	public int Count
	{
		get
		{
			return root.Count;
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	public ICollection<T0> Keys
	{
		get
		{
			return root.Keys;
		}
	}

	public ICollection<T1> Values
	{
		get
		{
			List<T1> values = new List<T1>(this.Count);

			foreach(Slot val in root.Values)
			{
				if(val.NeedsClone)
				{
					val.Value = (T1)val.Value.Clone();
					val.NeedsClone = false;
				}

				values.Add(val.Value);
			}

			return values;
		}
	}

	public void Add(KeyValuePair<T0, T1> p)
	{
		root.Add(p.Key, new Slot() { Value = p.Value, NeedsClone = false });
	}

	public void Add(T0 p, T1 q)
	{
		root.Add(p, new Slot() { Value = q, NeedsClone = false });
	}

	public void Clear()
	{
		root.Clear();
	}

	public bool Contains(KeyValuePair<T0, T1> p)
	{
		// Compares stored values without cloning first, and throws on a null stored value.
		return root.ContainsKey(p.Key) && root[p.Key].Value.Equals(p.Value);
	}

	public bool ContainsKey(T0 p)
	{
		return root.ContainsKey(p);
	}

	public void CopyTo(KeyValuePair<T0, T1>[] p, int q)
	{
		int start = q;

		foreach(KeyValuePair<T0, Slot> entry in root)
		{
			if(entry.Value.NeedsClone)
			{
				entry.Value.Value = (T1)entry.Value.Value.Clone();
				entry.Value.NeedsClone = false;
			}
			p[start++] = new KeyValuePair<T0, T1>(entry.Key, entry.Value.Value);
		}
	}

	public IEnumerator<KeyValuePair<T0, T1>> GetEnumerator()
	{
		// Clones lazily while the enumeration runs, changing slots during the iteration.
		return root.Select(p => { if(p.Value.NeedsClone) { p.Value.Value = (T1)p.Value.Value.Clone(); p.Value.NeedsClone = false; } return new KeyValuePair<T0, T1>(p.Key, p.Value.Value); }).GetEnumerator();
	}

	public bool Remove(KeyValuePair<T0, T1> p)
	{
		return Contains(p) && root.Remove(p.Key);
	}

	public bool Remove(T0 p)
	{
		return root.Remove(p);
	}

	public bool TryGetValue(T0 p, out T1 q)
	{
		q = default(T1);

		if(root.ContainsKey(p))
		{
			// Goes through the indexer so a pending clone happens before the value is returned.
			q = this[p];
			return true;
		}

		return false;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return root.Select(p => { if(p.Value.NeedsClone) { p.Value.Value = (T1)p.Value.Value.Clone(); p.Value.NeedsClone = false; } return new KeyValuePair<T0, T1>(p.Key, p.Value.Value); }).GetEnumerator();
	}

	/// <summary>
	/// Liefert alle Werte als Array und markiert diese zum Klonen beim nächsten Zugriff.
	/// </summary>
	/// <returns>Werte des Dictionary.</returns>
	public T1[] ToValueArray()
	{
		T1[] ret = new T1[Count];
		int offset = 0;

		foreach(Slot entry in root.Values)
		{
			// The returned array shares instances with the dictionary; the flag makes the next
			// read through the dictionary return a clone instead.
			entry.NeedsClone = true;
			ret[offset++] = entry.Value;
		}

		return ret;
	}

	private sealed class Slot
	{
		public T1 Value;
		public bool NeedsClone;
	}
}
