/// <summary>
/// Declares the P/Invoke entry points into kvmlib.dll that the Kvmlib wrappers call, plus the
/// kvmLogEvent layout that kvmLogFileReadEvent writes into. Every import that takes a handle takes
/// it as a raw void*. Most return the native int status; kvmLogFileDismount returns nothing and the
/// two open calls return a pointer. Turning results into Status or Handle is left to the caller.
/// Strings are marshaled as ANSI, and each import records the last OS error for
/// Marshal.GetLastWin32Error.
/// </summary>
internal static class KvmlibNative
{
    /// <summary>
    /// This import leaves out ExactSpelling, so with CharSet.Ansi the runtime may also look for an
    /// export with an 'A' suffix if the plain name is not found.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern int kvmInitialize();

    /// <summary>
    /// ExactSpelling binds only to the export with exactly this name, and
    /// SuppressUnmanagedCodeSecurity skips the code-access security stack walk on .NET Framework;
    /// the following handle-only imports repeat both attributes.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmDeviceMountKmf(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmClose(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmKmfValidate(void* handle);

    /// <summary>
    /// Despite its name, the second argument carries a filesystem value: DeviceFormatDisk passes it
    /// through and FormatDisk passes 0 or 1. Both sizes arrive as uint after an unchecked cast on
    /// the managed side.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmDeviceFormatDisk(void* handle, int fat32, uint reserveSpace, uint dbaseSpace);

    /// <summary>
    /// Returns void, so neither dismount wrapper can report a status.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void kvmLogFileDismount(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmLogFileDeleteAll(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmDeviceFlashLeds(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmDeviceSetRTC(void* handle, uint t);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmKmfEraseDbaseFile(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmKmeCloseFile(void* handle);

    /// <summary>
    /// The filename is marshaled as a temporary ANSI copy for the duration of the call; the status
    /// comes back through the out int, and the returned pointer is stored in a Handle.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe void* kvmKmfOpen(string filename, out int status, int deviceType);

    /// <summary>
    /// kvmLogEvent holds only blittable fields and a fixed buffer, so the native record is copied
    /// straight into the caller's local struct.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe int kvmLogFileReadEvent(void* handle, out kvmLogEvent e);

    /// <summary>
    /// A byte array of blittable elements is pinned during the call, so native writes into buf land
    /// directly in the managed array; KmfReadConfig passes null with buflen 0 to ask only for
    /// actualLen.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe int kvmKmfReadConfig(void* handle, byte[] buf, uint buflen, out uint actualLen);

    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe int kvmKmfWriteConfig(void* handle, byte[] buf, uint buflen);

    /// <summary>
    /// The StringBuilder is marshaled as a writable ANSI buffer of its capacity and converted back
    /// after the call, so buflen must not exceed that capacity.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe int kvmKmfGetDbaseFile(void* handle, string path, global::System.Text.StringBuilder filenamebuf, int buflen);

    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe int kvmKmfPutDbaseFile(void* handle, string filename);

    /// <summary>
    /// Same shape as kvmKmfOpen, with a file type in place of the device type.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern unsafe void* kvmKmeOpenFile(string filename, out int status, int fileType);

    // One event as kvmLogFileReadEvent fills it; the fields that its type does not use stay 0.
    public unsafe struct kvmLogEvent
    {
        /// <summary>
        /// A C# struct uses sequential layout by default, so the field order and types here must
        /// match the native record byte for byte; changing or reordering any field shifts every
        /// field after it.
        /// </summary>
        public long timeStamp;
        /// <summary>
        /// type holds a Kvmlib.Type value that decides which of the following groups is meaningful;
        /// trigType is a separate field, and it is copied into LogTrigger.type.
        /// </summary>
        public int type, id, channel, dlc, flags, calendarTime, trigType, preTrigger, postTrigger, trigMask;
        public uint lioMajor, lioMinor, fwMajor, fwMinor, fwBuild, serialNumber, eanHi, eanLo;
        /// <summary>
        /// 64 bytes stored inline in the struct; the wrapper reads only the first dlc of them.
        /// </summary>
        public fixed byte data[64];
    }
}
