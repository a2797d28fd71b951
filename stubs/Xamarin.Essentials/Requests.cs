// Stand-in for Xamarin.Essentials (FilePicker, Share, Launcher, Browser): system screens are the host's; requests are recorded,
// and the picker returns the files a host or test handed it beforehand (FilePicker.Enqueue), else null (cancelled).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        protected FileBase(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase { public FileResult(string fullPath) : base(fullPath) { } }
    public class ShareFile : FileBase { public ShareFile(string fullPath) : base(fullPath) { } }
    public class ReadOnlyFile : FileBase { public ReadOnlyFile(string fullPath) : base(fullPath) { } }

    /// <summary>The picker here is the host's, which filters nothing: the types are not kept.</summary>
    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public static class FilePicker
    {
        static readonly ConcurrentQueue<string[]> _next = new ConcurrentQueue<string[]>();

        /// <summary>What the person will pick at the next picker: one call per picker shown; no paths = cancel.</summary>
        public static void Enqueue(params string[] paths) => _next.Enqueue(paths);

        public static Task<FileResult> PickAsync(PickOptions options = null)
            => Task.FromResult(_next.TryDequeue(out var paths) && paths.Length > 0 ? new FileResult(paths[0]) : null);
    }

    public abstract class ShareRequestBase { public string Title { get; set; } }
    public class ShareFileRequest : ShareRequestBase { public ShareFile File { get; set; } }
    public class ShareMultipleFilesRequest : ShareRequestBase { public List<ShareFile> Files { get; set; } }

    public static class Share
    {
        static readonly ConcurrentQueue<ShareRequestBase> _requests = new ConcurrentQueue<ShareRequestBase>();
        /// <summary>Every share sheet requested.</summary>
        public static IReadOnlyList<ShareRequestBase> Requests => _requests.ToArray();

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null) throw new ArgumentException("File must not be null.", nameof(request));
            _requests.Enqueue(request);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareMultipleFilesRequest request)
        {
            if (request?.Files == null || request.Files.Count == 0) throw new ArgumentException("Files must not be empty.", nameof(request));
            _requests.Enqueue(request);
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        static readonly ConcurrentQueue<OpenFileRequest> _opened = new ConcurrentQueue<OpenFileRequest>();
        /// <summary>Every file handed to another app to open.</summary>
        public static IReadOnlyList<OpenFileRequest> OpenedFiles => _opened.ToArray();

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null) throw new ArgumentNullException(nameof(request));
            _opened.Enqueue(request);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        static readonly ConcurrentQueue<Uri> _opened = new ConcurrentQueue<Uri>();
        /// <summary>Every address opened in the browser.</summary>
        public static IReadOnlyList<Uri> Opened => _opened.ToArray();

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            _opened.Enqueue(uri ?? throw new ArgumentNullException(nameof(uri)));
            return Task.CompletedTask;
        }
    }
}
