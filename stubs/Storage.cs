// Stand-in for the Xbox 360's storage devices (Microsoft.Xna.Framework.Storage): a small working
// replacement on the file system. The one device is a folder per title (RootFolder, in the user's data
// folder unless a test points it elsewhere), and each container a folder inside it.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string RootFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDomain.CurrentDomain.FriendlyName);

        public bool IsConnected => true;

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
            => Completed.With(new StorageDevice(), callback, state);

        public static StorageDevice EndShowSelector(IAsyncResult result) => (StorageDevice)((Completed)result).Value;

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
            => Completed.With(new StorageContainer(Path.Combine(RootFolder, displayName)), callback, state);

        public StorageContainer EndOpenContainer(IAsyncResult result) => (StorageContainer)((Completed)result).Value;

        private sealed class Completed : IAsyncResult
        {
            public object Value;
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle => new ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;

            public static IAsyncResult With(object value, AsyncCallback callback, object state)
            {
                var result = new Completed { Value = value, AsyncState = state };
                callback?.Invoke(result);
                return result;
            }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool FileExists(string file) => File.Exists(Path.Combine(folder, file));
        public void DeleteFile(string file) => File.Delete(Path.Combine(folder, file));
        public Stream CreateFile(string file) => File.Create(Path.Combine(folder, file));
        public Stream OpenFile(string file, FileMode mode, FileAccess access) => File.Open(Path.Combine(folder, file), mode, access);
        public void Dispose() { }
    }
}
