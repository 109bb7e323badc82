internal static class KvmlibNative
{
    [global::System.Runtime.InteropServices.DllImport(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    public static extern int kvmInitialize();

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmDeviceMountKmf(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmClose(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmKmfValidate(void* handle);

    [global::System.Runtime.InteropServices.DllImportAttribute(@"kvmlib.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = global::System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    [global::System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int kvmDeviceFormatDisk(void* handle, int fat32, uint reserveSpace, uint dbaseSpace);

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
}
