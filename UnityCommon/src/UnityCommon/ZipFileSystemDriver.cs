/*
 * Serves read-only files from a zip archive, such as the Android application package, under an
 * optional folder prefix inside it. The archive is opened only for the length of each operation
 * and closed again. The exception is openFile, which leaves it open until the returned stream is
 * disposed; the last user to finish closes it. Delete operations do nothing, and asset loading
 * always yields null. find turns a wildcard pattern into a regular expression over entry names.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace UnityCommon {
public class ZipFileSystemDriver : IFileSystemDriver {

    // Members
    public string Root { get; private set; }
    public string BaseDir { get; private set; }

    // Handled File, and how many loads still hold it
    private ZipFile zipFile_;
    private int users_;

    // Constructor
    public ZipFileSystemDriver(string root, string baseDir="") {
        Root = root;
        BaseDir = baseDir;
    }

    // Pseudo Methods
    protected string getfullPath(string file) {
        // With BaseDir "assets", "data/a.txt" becomes "assets/data/a.txt"; with an empty BaseDir
        // the file name is used unchanged.
        return string.Format("{0}{1}{2}", BaseDir, !string.IsNullOrEmpty(BaseDir) ? "/" : string.Empty, file);
    }

    // VFS Methods
    public virtual void update() {}

    public bool exists(string file, bool isDir) {
        bool doesExist = false;

        load();
        if (isDir) {
            // Zip entries keep full paths, so a directory exists if any entry name starts with
            // "dir/". The trailing slash keeps "data" from matching "database/x".
            string name = getfullPath(file) + '/';
            foreach (ZipEntry entry in zipFile_) {
                doesExist |= entry.Name.StartsWith(name);
            }
        } else {
            doesExist = zipFile_.GetEntry(getfullPath(file)) != null;
        }
        unload();

        return doesExist;
    }

    // Open a file contained in the zip file.
    public virtual Stream openFile(string file, FileMode mode) {
        load();
        // The mode is ignored; every open reads. The archive stays loaded until the wrapping
        // stream below is disposed, because unload would close the entry stream's source.
        ZipEntry entry = zipFile_.GetEntry(getfullPath(file));
        if (entry == null) {
            unload();
            return null;
        }
        return new ZippedFilesStream(this, zipFile_.GetInputStream(entry));
    }

    public virtual T openAsset<T>(string file) where T : UnityEngine.Object {
        // No Assets in a ZipFile
        return null;
    }

    // We can't delete from a Zip file.
    public void deleteFile(string file) {
        
    }

    public void deleteDirectory(string file, bool recursive) {
        
    }

    // Find a group of files based off of a set pattern.
    public string[] find(string root, string pattern, bool recursive) {
        // Our String Builder
        List<string> searchResults_ = new List<string>();
        StringBuilder regex = new StringBuilder();
        regex.Append('^');
        regex.Append(getfullPath(string.Empty));
        if (!string.IsNullOrEmpty(root)) {
            regex.Append(root);
            regex.Append('/');
        }
        if (recursive) {
            regex.Append("(.*/)?");
        }
        
        for (int it = 0; it < pattern.Length; it++) {
            if (pattern[it] == '*') {
                // @NOTE CSearch File Name Validation - (/ \ < > : . " | * ?,)
                regex.Append("[ !#$%&'()@^_`{}~a-zA-Z0-9-]+");
            } else if (pattern[it] == '?') {
                regex.Append('.');
            } else if (pattern[it] == '.') {
                regex.Append("\\.");
            } else {
                regex.Append(pattern[it]);
            }
        }
        regex.Append('$');
        pattern = regex.ToString();

        // Compile our Regex
        Regex fileSearch = new Regex(pattern);

        // Searching...
        load();
        foreach (ZipEntry entry in zipFile_) {
            if (entry.IsFile && fileSearch.IsMatch(entry.Name)) {
                // The "BaseDir/" prefix is stripped, so results have the same form as paths given
                // to openFile and exists.
                searchResults_.Add(entry.Name.Substring(getfullPath(string.Empty).Length));
            }
        }
        unload();
        return searchResults_.ToArray();
    }

    // A Better Equals/Hash Implementation
    public override bool Equals(object obj) {
        // Two drivers on the same archive path count as equal. FileSystem.removeDriver and
        // contains, which rely on List equality, therefore match any driver built with the same
        // Root.
        ZipFileSystemDriver driver = obj as ZipFileSystemDriver;
        return driver != null && driver.Root.Equals(Root);
    }
    
    public override int GetHashCode() {
        return base.GetHashCode();
    }

    // Open and close methods for zip files.
    private void load() {
        if (zipFile_ == null) {
            // The archive is opened only if no earlier call left it open, so a load inside a live
            // openFile stream reuses that handle.
            zipFile_ = new ZipFile(Root);
        }
        users_++;
    }

    // Each load is matched by one unload; the last one closes the archive.
    private void unload() {
        if (zipFile_ != null && --users_ == 0) {
            zipFile_.Close();
            zipFile_ = null;
        }
    }

    // Our File Stream Object.
    private class ZippedFilesStream : Stream {
        private Stream source_;
        private ZipFileSystemDriver zfs_;

        public ZippedFilesStream(ZipFileSystemDriver zfs, Stream source) {
            source_ = source;
            zfs_ = zfs;
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            if (disposing && zfs_ != null) {
                // Disposing the stream releases its hold on the archive once; the archive closes
                // when no other stream or call still uses it.
                zfs_.unload();
                zfs_ = null;
            }
        }

        public override bool CanSeek { get { return source_.CanSeek; } }
        public override bool CanRead { get { return source_.CanRead; } }
        public override bool CanWrite { get { return source_.CanWrite; } }
        public override long Length { get { return source_.Length; } }
        public override long Position {
            get { return source_.Position; }
            set { source_.Position = value; }
        }

        public override void Flush() {
            source_.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin) {
            return source_.Seek(offset, origin);
        }

        public override void SetLength(long value) {
            source_.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count) {
            return source_.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count) {
            source_.Write(buffer, offset, count);
        }
    }
}
}
