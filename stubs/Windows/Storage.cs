// Stand-in for the Windows host: Windows.Storage as real files under one data folder
// (environment variable APP_DATA_DIR, default ./appdata); ms-appx:/// is the program's own folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists,
    }

    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string path)
        {
            this.Path = global::System.IO.Path.GetFullPath(path);
        }

        public string Name { get { return global::System.IO.Path.GetFileName(this.Path); } }
        public string Path { get; private set; }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return AsyncOperation<StorageFile>.Run(() =>
            {
                if (!File.Exists(path))
                    throw new FileNotFoundException("The file was not found.", path);
                return new StorageFile(path);
            });
        }

        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            return GetFileFromPathAsync(global::System.IO.Path.Combine(AppContext.BaseDirectory, uri.AbsolutePath.TrimStart('/')));
        }
    }

    public sealed class StorageFolder : IStorageItem
    {
        internal StorageFolder(string path)
        {
            this.Path = global::System.IO.Path.GetFullPath(path);
            Directory.CreateDirectory(this.Path);
        }

        public string Name { get { return global::System.IO.Path.GetFileName(this.Path); } }
        public string Path { get; private set; }

        private string UniqueName(string name, CreationCollisionOption option, Func<string, bool> exists)
        {
            var path = global::System.IO.Path.Combine(this.Path, name);
            if (exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException("Cannot create a file when that file already exists: " + path);
            for (int i = 2; exists(path) && option == CreationCollisionOption.GenerateUniqueName; i++)
                path = global::System.IO.Path.Combine(this.Path, string.Format("{0} ({1}){2}", global::System.IO.Path.GetFileNameWithoutExtension(name), i, global::System.IO.Path.GetExtension(name)));
            return path;
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            // With ReplaceExisting, an existing folder and its contents are kept, because
            // UniqueName returns the path unchanged and creating a directory that already exists
            // does nothing, whereas Windows replaces the folder.
            return AsyncOperation<StorageFolder>.Run(() => new StorageFolder(this.UniqueName(desiredName, options, Directory.Exists)));
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName)
        {
            return this.CreateFileAsync(desiredName, CreationCollisionOption.FailIfExists);
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncOperation<StorageFile>.Run(() =>
            {
                var path = this.UniqueName(desiredName, options, File.Exists);
                if (options != CreationCollisionOption.OpenIfExists || !File.Exists(path))
                    File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        /// <summary>
        /// Null when no file or folder has the name.
        /// </summary>
        public IAsyncOperation<IStorageItem> TryGetItemAsync(string name)
        {
            var path = global::System.IO.Path.Combine(this.Path, name);
            return AsyncOperation<IStorageItem>.Run(() => File.Exists(path) ? new StorageFile(path) : Directory.Exists(path) ? new StorageFolder(path) : (IStorageItem)null);
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<bool> WriteBytesAsync(IStorageFile file, byte[] buffer)
        {
            return AsyncOperation<bool>.Run(() => { File.WriteAllBytes(file.Path, buffer); return true; });
        }

        public static IAsyncOperation<IList<string>> ReadLinesAsync(IStorageFile file)
        {
            return AsyncOperation<IList<string>>.Run(() => File.ReadAllLines(file.Path));
        }
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string path)
        {
            this.Values = new PropertySet(path);
        }

        public IPropertySet Values { get; private set; }
    }

    /// <summary>
    /// The app's folders and settings, all under APP_DATA_DIR.
    /// </summary>
    public sealed class ApplicationData
    {
        internal static readonly string Root = global::System.IO.Path.GetFullPath(Environment.GetEnvironmentVariable("APP_DATA_DIR") ?? "appdata");

        private ApplicationData()
        {
            this.LocalFolder = new StorageFolder(global::System.IO.Path.Combine(Root, "local"));
            this.TemporaryFolder = new StorageFolder(global::System.IO.Path.Combine(Root, "temp"));
            this.LocalSettings = new ApplicationDataContainer(global::System.IO.Path.Combine(Root, "settings.json"));
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; private set; }
        public StorageFolder TemporaryFolder { get; private set; }
        public ApplicationDataContainer LocalSettings { get; private set; }
    }

    public static class DownloadsFolder
    {
        public static IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            // The folder is created in Downloads under APP_DATA_DIR, whereas Windows creates it in
            // the user's Downloads folder.
            return new StorageFolder(global::System.IO.Path.Combine(ApplicationData.Root, "Downloads")).CreateFolderAsync(desiredName, option);
        }
    }
}

namespace Windows.Storage.AccessCache
{
    /// <summary>
    /// Folders remembered under a token, kept in a file so they survive a restart.
    /// </summary>
    public sealed class StorageItemAccessList
    {
        private readonly PropertySet items = new PropertySet(Path.Combine(ApplicationData.Root, "futureaccess.json"));

        public void AddOrReplace(string token, IStorageItem file)
        {
            this.items[token] = file.Path;
        }

        public bool ContainsItem(string token)
        {
            return this.items[token] != null;
        }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string token)
        {
            var path = (string)this.items[token];
            return AsyncOperation<StorageFolder>.Run(() =>
            {
                if (!Directory.Exists(path))
                    throw new FileNotFoundException("The folder was not found.", path);
                return new StorageFolder(path);
            });
        }
    }

    public static class StorageApplicationPermissions
    {
        public static StorageItemAccessList FutureAccessList { get; } = new StorageItemAccessList();
    }
}

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId
    {
        Downloads,
    }

    public enum PickerViewMode
    {
        List,
    }

    /// <summary>
    /// Reads the folder's path from the next input line; an empty line cancels.
    /// </summary>
    public sealed class FolderPicker
    {
        public IList<string> FileTypeFilter { get; } = new List<string>();
        public string CommitButtonText { get; set; }
        public PickerLocationId SuggestedStartLocation { get; set; }
        public PickerViewMode ViewMode { get; set; }

        public IAsyncOperation<StorageFolder> PickSingleFolderAsync()
        {
            if (this.FileTypeFilter.Count == 0)
                throw new InvalidOperationException("FileTypeFilter must have at least one entry.");
            Windows.UI.Xaml.Host.Print("folder picker: " + this.CommitButtonText);
            return new AsyncOperation<StorageFolder>(this.PickAsync());
        }

        private async Task<StorageFolder> PickAsync()
        {
            var line = await Windows.UI.Xaml.Host.ReadLineAsync();
            // A typed path that does not exist is created by the StorageFolder constructor,
            // whereas the Windows picker returns only folders that already exist.
            return string.IsNullOrWhiteSpace(line) ? null : new StorageFolder(line.Trim());
        }
    }
}

namespace System.IO
{
    using global::Windows.Storage;

    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this IStorageFile file)
        {
            return Task.FromResult<Stream>(File.OpenRead(file.Path));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this IStorageFile file)
        {
            // FileMode.Create empties an existing file before anything is written, whereas the
            // Windows extension opens the file at its start and keeps any content past what is
            // written.
            return Task.FromResult<Stream>(new FileStream(file.Path, FileMode.Create));
        }
    }
}
