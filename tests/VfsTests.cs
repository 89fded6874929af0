/*
 * Checks the virtual file system, whose named stores are reached through "alias:path" locations
 * and layer drivers over folders or zips, along with the string save formats. Layers registers a
 * fresh store of two raw folders under a unique alias. Tests place files in either folder with Put
 * and see which one VFS reads, writes or deletes. Read and Write wrap VFS.OpenFile for text and
 * bytes. Later tests build the SMPL and COMP save formats by hand for LoadStringFromFile, then
 * test the zip and uncached drivers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityCommon;
using UnityEngine;
using Xunit;

// VFS, its stores and drivers, and the save strings.
[Collection("Engine")]
public class VfsTests
{
    public VfsTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
    }

    private static string Read(Stream stream)
    {
        // Disposing the reader also closes the stream, so each read releases the file.
        using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
    }

    private static void Write(string location, byte[] bytes)
    {
        // FileMode.Create replaces any file already at the location.
        using (Stream stream = VFS.OpenFile(location, FileMode.Create)) stream.Write(bytes, 0, bytes.Length);
    }

    private static void Write(string location, string text) { Write(location, Encoding.UTF8.GetBytes(text)); }

    /// <summary>A store of two folders under a new alias; the second folder is the newest driver.</summary>
    private static (string alias, string older, string newer) Layers()
    {
        string older = TestPaths.NewFolder(), newer = TestPaths.NewFolder();
        FileSystem fs = new FileSystem();
        fs.addDriver(new RawFileSystemDriver(older));
        fs.addDriver(new RawFileSystemDriver(newer));
        // A new guid in the alias keeps each test's store apart from stores registered by other
        // tests.
        string alias = "layers" + Guid.NewGuid().ToString("N");
        VFS.AddFileSystem(alias, fs);
        return (alias, older, newer);
    }

    private static void Put(string folder, string file, string text)
    {
        string path = Path.Combine(folder, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    [Fact]
    public void StoresExistAndASavedFileIsFoundAgain()
    {
        // After the engine reset, the file, save and cache stores are registered.
        foreach (string alias in new[] { "file", "save", "cache" }) Assert.NotNull(VFS.GetFileSystem(alias));
        Write("save:vfs/a.txt", "kept");
        Assert.True(VFS.Exists("save:vfs/a.txt"));
        // The second argument asks about a directory, here the folder the file was written into.
        Assert.True(VFS.Exists("save:vfs", true));
        Assert.Equal("kept", Read(VFS.OpenFile("save:vfs/a.txt")));
        // An unknown store gives null and logs an error naming the path after the alias.
        Assert.Null(VFS.OpenFile("nosuchstore:a.txt"));
        Assert.Contains(Engine.Logs, l => l.StartsWith("Error: Cannot open file: a.txt"));
    }

    [Fact]
    public void NewestDriverWinsOnOpenAndOnCreate()
    {
        var (alias, older, newer) = Layers();
        Put(older, "a.txt", "old");
        Put(older, "only.txt", "only");
        Put(newer, "a.txt", "new");
        // When both folders hold a.txt, the newer driver's copy is read; a file only in the older
        // folder is still found.
        Assert.Equal("new", Read(VFS.OpenFile(alias + ":a.txt")));
        Assert.Equal("only", Read(VFS.OpenFile(alias + ":only.txt")));
        Write(alias + ":sub/b.txt", "created");
        // New files go only to the newest driver, which creates the sub folder.
        Assert.Equal("created", File.ReadAllText(Path.Combine(newer, "sub", "b.txt")));
        Assert.False(File.Exists(Path.Combine(older, "sub", "b.txt")));
        // OpenOrCreate on a missing file also creates it in the newest driver.
        using (Stream stream = VFS.OpenFile(alias + ":c.txt", FileMode.OpenOrCreate)) Assert.NotNull(stream);
        Assert.True(File.Exists(Path.Combine(newer, "c.txt")));
    }

    [Fact]
    public void ExistsAndFindCombineDriversAndDeletesReachEvery()
    {
        var (alias, older, newer) = Layers();
        foreach (string f in new[] { "x.txt", "y.txt", "d/deep.txt", "x.png" }) Put(older, f, f);
        foreach (string f in new[] { "y.txt", "z.txt", "d/deep.txt" }) Put(newer, f, f);
        Assert.True(VFS.Exists(alias + ":x.txt"));
        Assert.False(VFS.Exists(alias + ":w.txt"));
        string[] top = VFS.find(alias, "", "*.txt", false);
        // Results from both folders are merged without duplicates and prefixed with the alias; the
        // pattern leaves out x.png.
        Assert.Equal(new[] { "x.txt", "y.txt", "z.txt" }.Select(f => alias + ":" + f), top.OrderBy(f => f));
        // With subfolders included the count is four, because d/deep.txt, present in both folders,
        // is listed once.
        Assert.Equal(4, VFS.find(alias, "", "*.txt", true).Length);
        // ? matches one character, so x, y and z match and deep does not.
        Assert.Equal(3, VFS.find(alias, "", "?.txt", true).Length);
        VFS.DeleteFile(alias + ":y.txt");
        // Deletes reach every driver, so y.txt and folder d must be gone from both folders.
        VFS.DeleteDirectory(alias + ":d", true);
        foreach (string dir in new[] { older, newer })
        {
            Assert.False(File.Exists(Path.Combine(dir, "y.txt")));
            Assert.False(Directory.Exists(Path.Combine(dir, "d")));
        }
    }

    [Fact]
    public void MonitorFiresOnCreate()
    {
        var (alias, _, _) = Layers();
        List<string> seen = new List<string>();
        VFS.AddMonitor(alias + ":m.txt", seen.Add);
        // Opening a missing file for reading gives null and fires no monitor.
        Assert.Null(VFS.OpenFile(alias + ":m.txt"));
        Assert.Empty(seen);
        Write(alias + ":m.txt", "m");
        // Creating the file fires the monitor once with its full location.
        Assert.Equal(new[] { alias + ":m.txt" }, seen);
    }

    [Fact]
    public void CreateIsRefusedUnderReservedSpaceOnlyWithAHandler()
    {
        var (alias, _, newer) = Layers();
        long reported = -1;
        // The handler records the free space that VFS reports to it.
        VFS.LowSpaceDelegate handler = free => reported = free;
        VFS.ReservedSpaceMB = 10;
        try
        {
            // the device bridge answers 0 MB free; with no handler the create goes ahead
            using (Stream stream = VFS.OpenFile(alias + ":free.txt", FileMode.Create)) Assert.NotNull(stream);
            VFS.OnLowSpace += handler;
            // With a handler attached and 0 MB free under the 10 MB reserve, the create is refused
            // and no file is made.
            Assert.Null(VFS.OpenFile(alias + ":low.txt", FileMode.Create));
            Assert.Equal(0, reported);
            Assert.False(File.Exists(Path.Combine(newer, "low.txt")));
        }
        finally
        {
            VFS.OnLowSpace -= handler;
            // Restored in finally because ReservedSpaceMB and OnLowSpace are static and would
            // carry over into later tests.
            VFS.ReservedSpaceMB = 0;
        }
    }

    [Fact]
    public void SaveStringRoundTripsAsSmplLz4()
    {
        // The repeated 3s and the non-ASCII letter check that compression and UTF-8 both
        // round-trip.
        string text = "{\"name\":\"Zoë\",\"pages\":[1,2,3,3,3,3,3,3,3,3]}";
        VFS.SaveStringToFile("save", "strings", "smpl.json", text);
        using (Stream stream = VFS.OpenFile("save:strings/smpl.json"))
        {
            byte[] header = new byte[4];
            stream.ReadExactly(header);
            // A saved string starts with the four-byte SMPL header.
            Assert.Equal("SMPL", Encoding.ASCII.GetString(header));
        }
        Assert.Equal(text, VFS.LoadStringFromFile("save", "strings", "smpl.json"));
    }

    [Fact]
    public void LegacyTextReadsBackAndShortOrMissingFilesReadAsNull()
    {
        Write("save:strings/legacy.json", "{\"old\":true}");
        // A file without a known header reads back as plain text.
        Assert.Equal("{\"old\":true}", VFS.LoadStringFromFile("save", "strings", "legacy.json"));
        Write("save:strings/short.json", "ab");
        // A two-byte file is shorter than a header and reads as null, like a missing file.
        Assert.Null(VFS.LoadStringFromFile("save", "strings", "short.json"));
        Assert.Null(VFS.LoadStringFromFile("save", "strings", "missing.json"));
    }

    [Fact]
    public void EncryptedCompFileReadsBack()
    {
        // the scheme of AESEncrypter, under the code's own password and the padded folder name
        string text = "{\"coins\":12}";
        byte[] plain = Encoding.UTF8.GetBytes(text);
        // The file built here holds the COMP header, the unpacked length as a four-byte int, then
        // the LZ4 data encrypted with AES in CBC mode.
        byte[] packed = LZ4ps.LZ4Codec.Encode32(plain, 0, plain.Length);
        // The password is read by reflection from VFS's private field, so the test derives the
        // same key as the loader.
        string password = (string)typeof(VFS).GetField("SAVE_PASSWORD", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // PBKDF2 with SHA1 and 1000 rounds gives 48 bytes: the first 32 are the AES key and the
        // last 16 the IV.
        byte[] keyIv = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes("comp0000"), 1000, HashAlgorithmName.SHA1, 48);
        MemoryStream file = new MemoryStream();
        using (Aes aes = Aes.Create())
        using (BinaryWriter writer = new BinaryWriter(file))
        {
            aes.Key = keyIv[..32];
            writer.Write(Encoding.ASCII.GetBytes("COMP"));
            writer.Write(plain.Length);
            writer.Write(aes.EncryptCbc(packed, keyIv[32..]));
        }
        // Written as raw bytes, so LoadStringFromFile must recognise the COMP header by itself.
        Write("save:comp/c.json", file.ToArray());
        Assert.Equal(text, VFS.LoadStringFromFile("save", "comp", "c.json"));
    }

    // A zip whose entries hold their own names.
    private static string Zip(params string[] names)
    {
        // Each zip goes into its own new folder.
        string zip = Path.Combine(TestPaths.NewFolder(), "app.zip");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            foreach (string name in names)
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(name);
        }
        return zip;
    }

    [Fact]
    public void ZipDriverFindsFilesAndFoldersAndReadsEntries()
    {
        // With base folder assets, paths are given relative to it, and entries outside it, such as
        // other/e.txt, are not seen.
        ZipFileSystemDriver driver = new ZipFileSystemDriver(Zip("assets/data/a.txt", "assets/data/b1.txt", "assets/data/sub/c.txt", "assets/data/d.json", "other/e.txt"), "assets");
        Assert.True(driver.exists("data/a.txt", false));
        Assert.True(driver.exists("data/sub", true));
        // Part of a folder name does not count as a folder.
        Assert.False(driver.exists("dat", true));
        Assert.False(driver.exists("e.txt", false));
        Assert.Equal("assets/data/sub/c.txt", Read(driver.openFile("data/sub/c.txt", FileMode.Open)));
        Stream live = driver.openFile("data/d.json", FileMode.Open);
        Assert.True(driver.exists("data/a.txt", false)); // checks and other streams leave the live one's archive open
        driver.openFile("data/a.txt", FileMode.Open).Dispose();
        Assert.Equal("assets/data/d.json", Read(live));
        Assert.Equal(new[] { "data/a.txt", "data/b1.txt" }, driver.find("data", "*.txt", false).OrderBy(f => f));
        Assert.Equal(new[] { "data/a.txt", "data/b1.txt", "data/sub/c.txt" }, driver.find("data", "*.txt", true).OrderBy(f => f));
        // b?.txt takes exactly one character after b, so only b1.txt matches.
        Assert.Equal(new[] { "data/b1.txt" }, driver.find("data", "b?.txt", false));
        // ?.txt matches one-character names at any depth when recursing, which leaves out b1.txt.
        Assert.Equal(new[] { "data/a.txt", "data/sub/c.txt" }, driver.find("data", "?.txt", true).OrderBy(f => f));
    }

    [Fact]
    public void ZipFindMatchesWholeNamesAndWithoutABaseFolderKeepsTheirSlashes()
    {
        // Without a base folder, paths are the entries' full names.
        ZipFileSystemDriver driver = new ZipFileSystemDriver(Zip("books/sea/crab1.txt", "books/sea/crab1.txt.bak", "other/pages/x.png"));
        // The pattern must match the whole name, so crab1.txt.bak is not found by *.txt.
        Assert.Equal(new[] { "books/sea/crab1.txt" }, driver.find("books/sea", "*.txt", true));
        Assert.Equal(new[] { "other/pages/x.png" }, driver.find("other", "*.png", true));
        // A folder is matched from the root only, so pages, which lies under other, finds nothing.
        Assert.Empty(driver.find("pages", "*.png", true));
    }

    [Fact]
    public void UncachedDriverRecordsEachOpenOncePerUpdateAndServesNoAssets()
    {
        string dir = TestPaths.NewFolder();
        File.WriteAllText(Path.Combine(dir, "u.txt"), "u");
        UncachedFileSystemDriver driver = new UncachedFileSystemDriver(dir);
        // The driver's private record of opened paths is read by reflection.
        List<string> record = (List<string>)typeof(UncachedFileSystemDriver).GetField("noBackupFlags_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
        driver.openFile("u.txt", FileMode.Open).Dispose();
        driver.openFile("u.txt", FileMode.Open).Dispose();
        // Two opens of the same file record its full path once.
        Assert.Equal(new[] { Path.Combine(dir, "u.txt") }, record);
        driver.update();
        // update empties the record.
        Assert.Empty(record);
        // This driver serves no assets, while a raw driver on the same folder loads the file as a
        // TextAsset.
        Assert.Null(driver.openAsset<TextAsset>("u.txt"));
        Assert.Equal("u", new RawFileSystemDriver(dir).openAsset<TextAsset>("u.txt").text);
    }
}
