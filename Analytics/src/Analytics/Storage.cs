/*
 * Keeps each serializable object as its own file in a folder of the app's isolated storage.
 * Writing serializes an item straight into a file, and reading loads the whole file into memory
 * and rebuilds a fresh object through ReadFrom. Listings come back oldest first. The folder must
 * be created before files go into it. Every call opens and disposes its own store handle, so calls
 * share no state.
 */
namespace Analytics
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;

    /// <summary>
    /// One file per object in a folder of the app's isolated storage, each written and read through
    /// its IBinarySerializable. Listings are oldest first by last write.
    /// </summary>
    internal static class Storage
    {
        public static void CreateStore(string storeName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(storeName);
            }
        }

        public static string[] GetAllStoreFileNames(string storeName, string extension)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Files with the same last write time are ordered by name, so the order does not
                // vary between calls. ToArray runs the sort while the store is still open, which
                // the sort's lambdas need.
                return store.GetFileNames(Path.Combine(storeName, "*" + extension))
                    .OrderBy(name => store.GetLastWriteTime(Path.Combine(storeName, name)))
                    .ThenBy(name => name)
                    .ToArray();
            }
        }

        public static List<T> GetAllStoreFiles<T>(string storeName, string extension) where T : IBinarySerializable, new()
        {
            return GetAllStoreFileNames(storeName, extension).Select(name => GetFromStore<T>(storeName, name)).ToList();
        }

        public static T GetFromStore<T>(string storeName, string fileName) where T : IBinarySerializable, new()
        {
            return ConvertBytesToObject<T>(GetBytesFromStore(storeName, fileName));
        }

        public static void WriteToStore(string storeName, string fileName, IBinarySerializable item)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(Path.Combine(storeName, fileName)))
            {
                item.WriteTo(new BinaryDataWriter(stream));
            }
        }

        public static void RemoveFromStore(string storeName, string fileName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var path = Path.Combine(storeName, fileName);
                // Removing a file that is not there does nothing.
                if (store.FileExists(path))
                {
                    store.DeleteFile(path);
                }
            }
        }

        public static byte[] GetBytesFromStore(string storeName, string fileName)
        {
            // FileMode.Open throws for a missing file. The whole stream is copied into memory
            // before the store and file are closed.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(Path.Combine(storeName, fileName), FileMode.Open, FileAccess.Read))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static T ConvertBytesToObject<T>(byte[] data) where T : IBinarySerializable, new()
        {
            // new T() gives an empty object for ReadFrom to fill, which is why the new()
            // constraint is needed.
            var item = new T();
            item.ReadFrom(new BinaryDataReader(new MemoryStream(data)));
            return item;
        }
    }
}
