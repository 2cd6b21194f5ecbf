using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using ZalnoRen.Models;

namespace Analytics
{
    /// <summary>
    /// SettingsCache class which handles storage of data in the isolated storage
    /// and using the passed key
    /// </summary>
    internal class SettingsCache
    {
        //Isolated storage settings object.
        private static readonly System.IO.IsolatedStorage.IsolatedStorageSettings
            settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// In-memory copy of values already read or written, so repeated Get calls skip the
        /// settings store. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, object> cache = new Dictionary<string, object>();



        /// <summary>
        /// Save item to <c>ApplicationSettings</c> collection under the key <c>key</c>
        /// </summary>
        /// <param name="key">the key name for local storage</param>
        /// <param name="value">the information to put into the storage</param>
        public static void Set(string key, object value)
        {
            bool changed = false;
            try
            {
                // Indexing a missing key throws instead of returning null, and both catch blocks
                // below handle that by adding the key.
                if (settings[key] != 
                    value)
                {
                    settings[key] = value;
                    changed = true;
                }
            }
            catch (KeyNotFoundException)
            {
                settings.Add(key, value);
                changed = true;
            }
            catch (ArgumentException)
            {
                settings.Add(key, value);
                changed = true;
            }

            // Only a changed or new value is saved and cached, so an unchanged value costs no
            // write to storage.
            if (changed)
            {
                // Storage is saved before the cache is updated, so if Save throws the cache keeps
                // its previous entry.
                SaveSettings();
                UpdateCache(key, value);
            }
        }

        /// <summary>
        /// look up <c>key</c> in the <c>ApplicationSettings object and return an object of typy T</c>
        /// </summary>
        /// <typeparam name="T">the type to return</typeparam>
        /// <param name="key">key string value</param>
        /// <param name="defaultValue">default value to return if key not found</param>
        /// <returns></returns>
        public static T Get<T>(string key, T defaultValue)
        {
            T result;
            object cachedValue = null;
            // A cached entry always wins over storage, including a default cached by an earlier
            // miss.
            if (cache.TryGetValue(key, out cachedValue)) {

                result = (T)cachedValue;
            }
            else
            {
                try
                {
                    // The cast throws InvalidCastException if the stored value is not a T, and
                    // that exception is not caught here.
                    result = (T)settings[key];
                }
                catch (KeyNotFoundException)
                {
                    result = defaultValue;
                }
                catch (ArgumentException)
                {
                    result = defaultValue;
                }

                // A miss caches defaultValue, so later Get calls for this key return that same
                // default until Set replaces it, even when a different default is passed.
                UpdateCache(key, result);
            }

            return result;
        }

        /// <summary>
        /// Store the value in the in-memory cache
        /// </summary>
        private static void UpdateCache(string key, object value)
        {
            // Adds or replaces the entry while holding a lock on the dictionary itself.
            lock (cache)
            {
                //Put the value into the in-memory cache
                if (cache.ContainsKey(key))
                {
                    cache[key] = value;
                }
                else
                {
                    cache.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Helper method to call the <c>IsolatedStorageSettings.Save</c>
        /// </summary>
        private static void SaveSettings()
        {
            settings.Save();
        }

    }

    /// <summary>
    /// Storage for the transient values that are not serialized to local storage
    /// </summary>
    internal class PhoneStateStorage
    {
        /// <summary>
        /// Save an item to the <see cref="PhoneApplicationService.State"/> <see cref="Dictionary"/>
        /// </summary>
        /// <param name="key">the key name for local storage</param>
        /// <param name="value">the information to put into the storage</param>
        public static void Save(string key, object value)
        {
            // Remove then Add replaces an existing entry, since Add throws on a duplicate key.
            if (PhoneApplicationService.Current.State.ContainsKey(key))
            {
                PhoneApplicationService.Current.State.Remove(key);
            }
            PhoneApplicationService.Current.State.Add(key, value);
        }

        /// <summary>
        /// Load an item from the <see cref="PhoneApplicationService.State"/> <see cref="Dictionary"/> and if it is located
        /// return <b>Value</b> else return <b>default(T)</b>
        /// </summary>
        /// <typeparam name="T">the type of item to look up</typeparam>
        /// <param name="key">the key to look up in the collection</param>
        /// <returns>Value stored if the key exists, <b>default(T)</b> if not</returns>
        public static T Load<T>(string key)
        {
            object loadValue;
            // Load is one-shot: a found value is removed, so a second Load for the same key
            // returns default(T).
            if (PhoneApplicationService.Current.State.TryGetValue(key, out loadValue))
            {
                PhoneApplicationService.Current.State.Remove(key);
            }
            else
            {
                loadValue = default(T);
            }

        // The cast throws if the stored value is not a T.
        return (T)loadValue;
        }
    }

}
