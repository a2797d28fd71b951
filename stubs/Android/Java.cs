// Stand-in for Mono.Android (Java.Lang, Java.IO): java.io.File and FileWriter over System.IO.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing, unlike Mono.Android, where Dispose releases the object's Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public static class String
    {
        public static string ValueOf(long l) => l.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname) { Path = pathname; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) : this(parent.Path, child) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public string Parent => System.IO.Path.GetDirectoryName(Path.TrimEnd('/'));
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new FileInfo(Path).Length : 0;

        /// <summary>False when the file already exists; throws IOException when the folder is missing, as java.io.File does.</summary>
        public bool CreateNewFile()
        {
            try { using (new FileStream(Path, FileMode.CreateNew)) { } return true; }
            catch (IOException) when (Exists()) { return false; }
        }

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(Parent)) return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            try
            {
                if (IsFile) { System.IO.File.Delete(Path); return true; }
                if (IsDirectory && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return false;
        }

        public bool RenameTo(File dest)
        {
            try
            {
                if (IsFile) System.IO.File.Move(Path, dest.Path);
                else if (IsDirectory) Directory.Move(Path, dest.Path);
                else return false;
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Null when this is not a readable folder.</summary>
        public File[] ListFiles()
        {
            if (!IsDirectory) return null;
            try { return Directory.EnumerateFileSystemEntries(Path).Select(p => new File(p)).ToArray(); }
            catch (UnauthorizedAccessException) { return null; }
        }

        public override string ToString() => Path;
    }

    public class FileWriter : IDisposable
    {
        readonly StreamWriter _writer;
        public FileWriter(File file) { _writer = new StreamWriter(file.Path, false, new System.Text.UTF8Encoding(false)); }
        public void Write(string str) => _writer.Write(str);
        public void Flush() => _writer.Flush();
        public void Close() => _writer.Dispose();
        public void Dispose() => Close();
    }
}
