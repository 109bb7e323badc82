/*
 * Tests the kvmlib disk-file calls by writing small line-based disk files, opening them, making a
 * call and then checking the returned status, the events read back and the file's text afterwards.
 * Each line is a record named by its first word. A KMF line marks a formatted disk, RTC, CONFIG
 * and DBASE hold stored settings and data, and MSG, CLOCK, TRIGGER and VERSION are log events.
 * Disk writes the file and Open turns it into a handle while asserting success. Most tests also
 * call a paired alias and expect the same effect, such as KmfValidate and ValidateDisk.
 */
using System;
using System.IO;
using Xunit;
using static Kvaser.Kvmlib.Kvmlib;

// Each test works on disk files of its own temporary folder, through the kvmlib stand-in.
public class DiskTests : IDisposable
{
    /// <summary>
    /// Field order, as ReadLogGivesEveryEventThenEof checks: MSG is timeStamp, channel, id, flags,
    /// dlc and hex data, so the first entry gives id 291, dlc 3 and data 0A0B0C. CLOCK and TRIGGER
    /// start with timeStamp, and VERSION lists its eight numbers in the order of the LogVersion
    /// fields.
    /// </summary>
    static readonly string[] Events = { "MSG 10 1 291 4 3 0a0b0c", "CLOCK 20 1700000000", "TRIGGER 30 1 2 3 4", "VERSION 1 2 3 4 5 6 7 8" };

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder, and Dispose
    /// deletes it with everything inside.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Always writes disk.kmf, so a second call in the same test overwrites the disk that an
    /// earlier handle was opened on.
    /// </summary>
    string Disk(params string[] lines)
    {
        string path = Path.Combine(dir, "disk.kmf");
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// Asserting here makes a bad open fail the test at once, before the returned handle is used.
    /// </summary>
    static Handle Open(string path)
    {
        Status status;
        Handle h = KmfOpen(path, out status, DeviceType.kvmDEVICE_MHYDRA);
        Assert.Equal(Status.OK, status);
        return h;
    }

    [Fact]
    public void OpenAndClose()
    {
        Initialize();
        string path = Disk("KMF 1 0 0");
        Assert.Equal(Status.OK, Close(Open(path)));
        Status status;
        Handle h = OpenFile(path, out status, DeviceType.kvmDEVICE_MHYDRA);
        Assert.Equal(Status.OK, status);
        Assert.Equal(Status.OK, Close(h));
        // A missing path reports ERR_FILE_NOT_FOUND through the out status, and the returned
        // handle is ignored.
        KmfOpen(Path.Combine(dir, "none.kmf"), out status, DeviceType.kvmDEVICE_MHYDRA);
        Assert.Equal(Status.ERR_FILE_NOT_FOUND, status);
    }

    [Fact]
    public void FormatLeavesOneKmfLine()
    {
        string path = Disk("RTC 5", Events[0]);
        Handle h = Open(path);
        Assert.Equal(Status.OK, DeviceFormatDisk(h, (int)KvmFS.FS_FAT32, 10, 20));
        // Formatting drops every earlier record. The expected text assumes FS_FAT32 casts to 1 and
        // that the two other arguments are written after it in order.
        Assert.Equal("KMF 1 10 20\n", File.ReadAllText(path));
        Assert.Equal(Status.OK, FormatDisk(h, 0, 5, 6));
        // File-system value 2 is expected to be rejected, and the next assert shows the file keeps
        // the text of the previous format.
        Assert.Equal(Status.ERR_PARAM, DeviceFormatDisk(h, 2, 1, 1));
        Assert.Equal("KMF 0 5 6\n", File.ReadAllText(path));
    }

    [Fact]
    public void MountNeedsKmfLine()
    {
        Assert.Equal(Status.OK, DeviceMountKmf(Open(Disk("KMF 0 0 0", "RTC 1"))));
        // The KMF line must come first; the same line placed second still counts as unformatted.
        Assert.Equal(Status.ERR_NOT_FORMATTED, DeviceMountKmf(Open(Disk("RTC 1", "KMF 0 0 0"))));
    }

    [Theory]
    [InlineData(Status.OK, "KMF 1 0 0", "RTC 3", "CONFIG 00", "DBASE a.dbc 00", "MSG 1 0 1 2 1 ff", "CLOCK 1 2", "TRIGGER 1 2 3 4 5", "VERSION 1 2 3 4 5 6 7 8")]
    [InlineData(Status.ERR_NOT_FORMATTED, "RTC 3")]
    [InlineData(Status.ERR_FILE_SYSTEM_CORRUPT, "KMF 1 0 0", "BOOT 1")]
    [InlineData(Status.ERR_FILE_SYSTEM_CORRUPT, "KMF 1 0 0", "CLOCK 1")]
    public void Validate(Status expected, params string[] lines)
    {
        Handle h = Open(Disk(lines));
        Assert.Equal(expected, KmfValidate(h));
        Assert.Equal(expected, ValidateDisk(h, 0));
    }

    [Fact]
    public void DeleteAllKeepsAllButEvents()
    {
        string path = Disk("KMF 1 0 0", Events[0], "RTC 3", Events[1], "CONFIG 0a", Events[2], "DBASE a.dbc 00", Events[3]);
        Assert.Equal(Status.OK, LogFileDeleteAll(Open(path)));
        // Only event lines are removed, and the remaining records keep their order.
        Assert.Equal(new[] { "KMF 1 0 0", "RTC 3", "CONFIG 0a", "DBASE a.dbc 00" }, File.ReadAllLines(path));
        File.AppendAllLines(path, Events);
        Assert.Equal(Status.OK, ClearDataDisk(Open(path)));
        // Appending the four events and clearing again brings the file back to the four kept
        // records.
        Assert.Equal(4, File.ReadAllLines(path).Length);
    }

    [Fact]
    public void SetRtcReplacesTheRecord()
    {
        string path = Disk("KMF 1 0 0");
        Handle h = Open(path);
        Assert.Equal(Status.OK, DeviceSetRTC(h, 100));
        Assert.Equal(Status.OK, SetRTC(h, 200));
        // The second call replaces the first RTC value rather than adding a second RTC line.
        Assert.Equal(new[] { "KMF 1 0 0", "RTC 200" }, File.ReadAllLines(path));
    }

    [Fact]
    public void FlashLeds()
    {
        Handle h = Open(Disk("KMF 1 0 0"));
        Assert.Equal(Status.OK, DeviceFlashLeds(h));
        Assert.Equal(Status.OK, FlashAllLeds(h));
    }

    [Fact]
    public void EraseDbaseLeavesNoDbaseRecord()
    {
        string path = Disk("KMF 1 0 0", "DBASE a.dbc 0102", "RTC 1");
        Assert.Equal(Status.OK, EraseDbaseFile(Open(path), 0));
        Assert.Equal(new[] { "KMF 1 0 0", "RTC 1" }, File.ReadAllLines(path));
    }

    [Fact]
    public void ReadLogGivesEveryEventThenEof()
    {
        // The RTC 9 line sits between events but is not returned by the reads below, which give
        // the events in file order.
        Handle h = Open(Disk("KMF 1 0 0", Events[0], "RTC 9", Events[1], Events[2], Events[3]));
        Log e;
        Assert.Equal(Status.OK, LogFileReadEvent(h, out e));
        LogMsg m = Assert.IsType<LogMsg>(e);
        Assert.Equal((291, 10L, 1, 3, 4, "0A0B0C"), (m.id, m.timeStamp, m.channel, m.dlc, m.flags, Convert.ToHexString(m.data)));
        Assert.Equal(Status.OK, LogReadEvent(h, out e));
        LogRtcClock c = Assert.IsType<LogRtcClock>(e);
        Assert.Equal((20L, 1700000000), (c.timeStamp, c.calendarTime));
        Assert.Equal(Status.OK, LogFileReadEvent(h, out e));
        LogTrigger t = Assert.IsType<LogTrigger>(e);
        Assert.Equal((30L, 1, 2, 3, 4), (t.timeStamp, t.type, t.preTrigger, t.postTrigger, t.trigMask));
        Assert.Equal(Status.OK, LogFileReadEvent(h, out e));
        LogVersion v = Assert.IsType<LogVersion>(e);
        Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { v.lioMajor, v.lioMinor, v.fwMajor, v.fwMinor, v.fwBuild, v.serialNumber, v.eanHi, v.eanLo });
        Assert.Equal(Status.EOF, LogFileReadEvent(h, out e));
        // At end of data the out event is null as well as the status being EOF.
        Assert.Null(e);
        LogFileDismount(h);
        // After dismount, reading starts again from the first event.
        Assert.Equal(Status.OK, LogFileReadEvent(h, out e));
        Assert.IsType<LogMsg>(e);
        LogCloseFile(h);
        Assert.Equal(Status.OK, LogFileDeleteAll(h));
        // The handle still works after LogCloseFile, and with the events deleted the first read is
        // EOF.
        Assert.Equal(Status.EOF, LogFileReadEvent(h, out e));
    }

    [Fact]
    public void ConfigReadsBackOnALaterHandle()
    {
        string path = Disk("KMF 1 0 0");
        byte[] config = new byte[1000], back;
        // A fixed seed makes the 1000 bytes the same on every run.
        new Random(1).NextBytes(config);
        // Each call opens a new handle, so the config must persist in the file rather than in a
        // handle.
        Assert.Equal(Status.OK, KmfWriteConfig(Open(path), config));
        Assert.Equal(Status.OK, KmfReadConfig(Open(path), out back));
        Assert.Equal(config, back);
        Assert.Equal(Status.OK, WriteConfig(Open(path), new byte[] { 1, 0 }));
        Assert.Equal(Status.OK, ReadConfig(Open(path), out back));
        // The shorter config fully replaces the 1000-byte one; nothing of the old data is left
        // after it.
        Assert.Equal(new byte[] { 1, 0 }, back);
    }

    [Fact]
    public void DbasePutGetErase()
    {
        Handle h = Open(Disk("KMF 1 0 0"));
        string file = Path.Combine(dir, "can.dbc"), to = Directory.CreateDirectory(Path.Combine(dir, "to")).FullName, name;
        // Byte 10 is a newline, and 0 and 255 are boundary values, so the round trip shows binary
        // content survives a line-based disk.
        File.WriteAllBytes(file, new byte[] { 0, 1, 255, 10 });
        Assert.Equal(Status.OK, KmfPutDbaseFile(h, file));
        Assert.Equal(Status.OK, KmfGetDbaseFile(h, to, out name));
        // Only the file name comes back, not the source folder.
        Assert.Equal("can.dbc", name);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(to, name)));
        Assert.Equal(Status.OK, KmfEraseDbaseFile(h, 0));
        Assert.Equal(Status.ERR_FILE_NOT_FOUND, GetDbaseFile(h, to, out name));
        Assert.Equal(Status.ERR_FILE_NOT_FOUND, PutDbaseFile(h, Path.Combine(dir, "none.dbc")));
    }

    [Fact]
    public void KmeOpenAndClose()
    {
        // An empty file is enough for a KME open.
        string path = Disk();
        Status status;
        Handle h = KmeOpenFile(path, out status, FILE_TYPE_KME50);
        Assert.Equal(Status.OK, status);
        Assert.Equal(Status.OK, KmeCloseFile(h));
        KmeOpenFile(Path.Combine(dir, "none.kme"), out status, FILE_TYPE_KME24);
        Assert.Equal(Status.ERR_FILE_NOT_FOUND, status);
        // A type value one past FILE_TYPE_KME50 is expected to be rejected.
        KmeOpenFile(path, out status, FILE_TYPE_KME50 + 1);
        Assert.Equal(Status.ERR_PARAM, status);
    }
}
