/*
 * Stores string settings in Unity PlayerPrefs and mirrors them to
 * ServiceLocator.ExternalPersistence when that service exists and is enabled. Reads fall back to
 * the external store and cache what they find locally. Deletes, key checks and flush touch only
 * PlayerPrefs.
 */
using UnityEngine;

public class PersistenceManager {


    public PersistenceManager() { }

    public void init() {
        if (GameConstants.isEditor) {
        }
    }

    public void flush() {
        // Erases every local PlayerPrefs key, not only those set through this class.
        PlayerPrefs.DeleteAll();
    }

    public string getProperty(string key) {
        string val = PlayerPrefs.GetString(key);
        // PlayerPrefs.GetString returns an empty string for a missing key, so an absent or empty
        // local value triggers the external lookup. A found value is written back locally so later
        // reads skip it.
        if (string.IsNullOrEmpty(val) && ServiceLocator.ExternalPersistence != null && ServiceLocator.ExternalPersistence.IsEnabled()) {
            val = ServiceLocator.ExternalPersistence.getProperty(key);
            if (!string.IsNullOrEmpty(val)) {
                PlayerPrefs.SetString(key, val);
            }
        }
        return val;
    }

    public void saveAll() {
        PlayerPrefs.Save();
    }

    public void setProperty(string key, string value) {
        PlayerPrefs.SetString(key, value);
        if (ServiceLocator.ExternalPersistence != null && ServiceLocator.ExternalPersistence.IsEnabled()) {
            ServiceLocator.ExternalPersistence.setProperty(key, value);
        }
    }

    public void deleteProperty(string key) {
        PlayerPrefs.DeleteKey(key);
    }

    public bool hasProperty(string key) {
        return PlayerPrefs.HasKey(key);
    }
}
