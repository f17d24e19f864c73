/*
 * Keeps named MultiObjectPool instances in a dictionary, creating a pool the first time its name
 * is asked for by either createPool or getPool. Clear and deletePool call PurgeAvailable on pools
 * before dropping them.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiObjectPoolManager : MonoBehaviour {

	public Dictionary<string,MultiObjectPool> MultiObjectPools = new Dictionary<string,MultiObjectPool>();




	public MultiObjectPoolManager()
	{
		
	}
	public void init() {
	}
	
	public MultiObjectPool createPool(string poolName) {
		if (!this.MultiObjectPools.ContainsKey(poolName)) {
			MultiObjectPools[poolName] = new MultiObjectPool();
		}
		return this.MultiObjectPools[poolName];
	}

	public void Clear() {
		foreach (KeyValuePair<string,MultiObjectPool> keyValuePair in this.MultiObjectPools) {
			keyValuePair.Value.PurgeAvailable();
		}
		
		// The dictionary is replaced after every pool is purged; replacing it inside the loop
		// would break the enumeration.
		this.MultiObjectPools = new Dictionary<string,MultiObjectPool>();
	}
	
	public MultiObjectPool getPool(string poolName) {
		if (!this.MultiObjectPools.ContainsKey(poolName)) {
			MultiObjectPools[poolName] = new MultiObjectPool();
		}
		return this.MultiObjectPools[poolName];
	}

	public void deletePool(string poolName) {
		// An unknown name is ignored.
		if (this.MultiObjectPools.ContainsKey(poolName)) {
			this.MultiObjectPools[poolName].PurgeAvailable();
			this.MultiObjectPools[poolName] = null;
			this.MultiObjectPools.Remove(poolName);
		}
	}
}
