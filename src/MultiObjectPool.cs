using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of object pools, one a prefab name: AddPool makes a number of copies of the prefab up
/// front, Checkout hands out an inactive copy (or makes one), and Checkin takes a copy back,
/// inactive, for the next Checkout. Copies beyond a pool's maximum are not kept.
/// </summary>
public class MultiObjectPool
{
	/// <summary>
	/// When set, Checkout of a name no pool was added for creates that pool; otherwise it
	/// returns null.
	/// </summary>
	public bool AutoCreatePools = true;

	/// <summary>
	/// When set, each copy made carries a PrefabTagBehavior holding the prefab name.
	/// </summary>
	public bool TagObjectsOnInit = false;

	// The most copies kept for a pool that Checkout created.
	private const int DefaultMaxSize = 10;

	private class Pool
	{
		public string Key;
		public int MaxSize;
		public Stack<GameObject> Available = new Stack<GameObject>();
		public int CheckedOut;
	}

	private Dictionary<string, Pool> m_Pools = new Dictionary<string, Pool>();

	/// <summary>
	/// The pool each checked-out copy belongs to.
	/// </summary>
	private Dictionary<GameObject, Pool> m_CheckedOut = new Dictionary<GameObject, Pool>();

	/// <summary>
	/// Adds a pool for the prefab and makes initialSize copies of it, kept inactive. Adding a pool
	/// again only raises its maximum and fills it up to initialSize.
	/// </summary>
	public void AddPool(string key, int initialSize, int maxSize)
	{
		Pool pool;
		if (!m_Pools.TryGetValue(key, out pool))
		{
			pool = new Pool();
			pool.Key = key;
			m_Pools[key] = pool;
		}
		pool.MaxSize = Mathf.Max(pool.MaxSize, Mathf.Max(maxSize, initialSize));

		while (pool.Available.Count + pool.CheckedOut < initialSize)
		{
			GameObject copy = CreateCopy(pool);
			if (copy == null)
			{
				break;
			}
			copy.SetActive(false);
			pool.Available.Push(copy);
		}
	}

	/// <summary>
	/// An active copy of the prefab, taken from the pool or made new; null when there is no pool
	/// for it (and AutoCreatePools is off) or the prefab cannot be loaded.
	/// </summary>
	public GameObject Checkout(string key)
	{
		Pool pool;
		if (!m_Pools.TryGetValue(key, out pool))
		{
			if (!AutoCreatePools)
			{
				return null;
			}
			AddPool(key, 0, DefaultMaxSize);
			pool = m_Pools[key];
		}

		GameObject copy = null;
		while (pool.Available.Count > 0 && copy == null)
		{
			// A copy destroyed while in the pool reads as null and is skipped.
			copy = pool.Available.Pop();
		}
		if (copy == null)
		{
			copy = CreateCopy(pool);
			if (copy == null)
			{
				return null;
			}
		}

		pool.CheckedOut++;
		m_CheckedOut[copy] = pool;
		copy.SetActive(true);
		return copy;
	}

	/// <summary>
	/// Takes back a copy this pool handed out: it is deactivated and kept for the next Checkout,
	/// or destroyed when the pool is full. False when the object did not come from this pool.
	/// </summary>
	public bool Checkin(GameObject go)
	{
		Pool pool;
		if (go == null || !m_CheckedOut.TryGetValue(go, out pool))
		{
			return false;
		}

		m_CheckedOut.Remove(go);
		pool.CheckedOut--;

		if (pool.Available.Count + pool.CheckedOut < pool.MaxSize)
		{
			go.SetActive(false);
			pool.Available.Push(go);
		}
		else
		{
			Object.Destroy(go);
		}
		return true;
	}

	/// <summary>
	/// Destroys every copy waiting in the pools; copies still checked out are left alone.
	/// </summary>
	public void PurgeAvailable()
	{
		foreach (Pool pool in m_Pools.Values)
		{
			while (pool.Available.Count > 0)
			{
				GameObject copy = pool.Available.Pop();
				if (copy != null)
				{
					Object.Destroy(copy);
				}
			}
		}
	}

	private GameObject CreateCopy(Pool pool)
	{
		GameObject copy = ServiceLocator.ResourceCache.FetchPrefabFromDisk(pool.Key);
		if (copy == null)
		{
			return null;
		}

		if (TagObjectsOnInit)
		{
			PrefabTagBehavior tag = copy.GetComponent<PrefabTagBehavior>();
			if (tag == null)
			{
				tag = copy.AddComponent<PrefabTagBehavior>();
			}
			tag.Tag = pool.Key;
		}
		return copy;
	}
}
