/*
 * Wraps the native kvmlib functions in static methods that turn their int results into Status
 * values and their raw pointers into Handle objects. Initialize sets up the library. KmfOpen or
 * KmeOpenFile then return a Handle, and every later call passes its pointer back to the native
 * side, down to Close or KmeCloseFile. LogFileReadEvent copies each native event record into one
 * of the managed Log subclasses, chosen by the record's type. Methods marked Obsolete either
 * forward to their newer counterparts or make the same native call.
 */
using System;
using System.Runtime.InteropServices;

namespace Kvaser.Kvmlib
{
    public partial class Kvmlib
    {
        public const uint LDF_MAJOR_CAN = 3;
        public const uint LDF_MAJOR_CAN64 = 5;

        /// <summary>
        /// Values for the fileType argument of KmeOpenFile, which passes them to the native side
        /// unchanged.
        /// </summary>
        public const int FILE_TYPE_KME24 = 0;
        public const int FILE_TYPE_KME25 = 1;
        public const int FILE_TYPE_KME40 = 2;
        public const int FILE_TYPE_KME50 = 3;

        /// <summary>
        /// Lists the int codes the native functions return; each wrapper casts the raw result
        /// straight to this enum, so a code not listed here still comes through as its numeric
        /// value.
        /// </summary>
        public enum Status
        {
            OK = 0,
            Fail = -1,
            ERR_PARAM = -3,
            ERR_LOGFILEOPEN = -8,
            ERR_NOSTARTTIME = -9,
            ERR_NOLOGMSG = -10,
            ERR_LOGFILEWRITE = -11,
            EOF = -12,
            ERR_NO_DISK = -13,
            ERR_LOGFILEREAD = -14,

            ERR_QUEUE_FULL = -20,
            ERR_CRC_ERROR = -21,
            ERR_SECTOR_ERASED = -22,
            ERR_FILE_ERROR = -23,
            ERR_DISK_ERROR = -24,
            ERR_DISKFULL_DIR = -25,
            ERR_DISKFULL_DATA = -26,
            ERR_SEQ_ERROR = -27,
            ERR_FILE_SYSTEM_CORRUPT = -28,
            ERR_UNSUPPORTED_VERSION = -29,
            ERR_NOT_IMPLEMENTED = -30,
            ERR_FATAL_ERROR = -31,
            ERR_ILLEGAL_REQUEST = -32,
            ERR_FILE_NOT_FOUND = -33,
            ERR_NOT_FORMATTED = -34,
            ERR_WRONG_DISK_TYPE = -35,
            ERR_TIMEOUT = -36,
            ERR_DEVICE_COMM_ERROR = -37,
            ERR_OCCUPIED = -38,
            ERR_USER_CANCEL = -39,
            ERR_FIRMWARE = -40,
            ERR_CONFIG_ERROR = -41,
            ERR_WRITE_PROT = -42,

        }

        public enum VersionInfo
        {
            KVAMEMOLIB = 1,
            /// <summary>
            /// An alias: KVMLIB and KVAMEMOLIB both equal 1, so either name selects the same entry.
            /// </summary>
            KVMLIB = VersionInfo.KVAMEMOLIB,
            DRIVER = 2,
            FIRMWARE = 3,
            DRIVER_PRODUCT = 4,
            CONFIG_VERSION_NEEDED = 5,
            CPLD_VERSION = 6,
        }

        /// <summary>
        /// KmfOpen casts this to int before handing it to the native open call.
        /// </summary>
        public enum DeviceType
        {
            kvmDEVICE_MHYDRA = 0,
            kvmDEVICE_MHYDRA_EXT = 1
        }

        /// <summary>
        /// Bit values for LogMsg.flags, which stores them as a plain int; cast it to this type to
        /// test bits.
        /// </summary>
        [Flags]
        public enum MsgFlags
        {
            RTR = 0x01,  // Remote request
            STD = 0x02,  // Standard message
            EXT = 0x04,  // Extended message
            WAKEUP = 0x08,  // Message was sent in wake_up mode
            NERR = 0x10,  // No error packet received
            ERROR_FRAME = 0x20,  // Error frame was received
            TXACK = 0x40,  // Message is a TX ACK (msg was really transmitted)
            TXRQ = 0x80,  // Message is a TX REQUEST (msg was placed in transmit buffer)
            /// <summary>
            /// Spans two bits, 0x200 and 0x400, so (flags &amp; ERR_OVERRUN) != 0 is true when
            /// either one is set, while an equality test needs both.
            /// </summary>
            ERR_OVERRUN = 0x600, // Indicates a message was lost here

            FDMSG_FDF = 0x10000,
            FDMSG_BRS = 0x20000,
            FDMSG_ESI = 0x40000
        }

        /// <summary>
        /// Values of kvmLogEvent.type; LogFileReadEvent switches on them to pick the Log subclass
        /// to build.
        /// </summary>
        public enum Type
        {
            INVALID = 0,
            CLOCK = 1,
            MSG = 2,
            TRIGGER = 3,
            VERSION = 4,
        }

        /// <summary>
        /// Values for the filesystem argument of DeviceFormatDisk; FormatDisk turns its fat32 flag
        /// into 0 or 1, which match these.
        /// </summary>
        public enum KvmFS
        {
            FS_FAT16 = 0,
            FS_FAT32 = 1,
        }

        /// <summary>
        /// Common base for the event objects LogFileReadEvent returns; callers test the runtime
        /// type (LogMsg, LogRtcClock, LogTrigger, LogVersion) to reach the fields.
        /// </summary>
        public class Log
        {
        }

        /// <summary>
        /// Holds the opaque native pointer returned by KmfOpen or KmeOpenFile; the wrappers never
        /// inspect it and only pass it back to native calls.
        /// </summary>
        public class Handle
        {
            unsafe public void* handle;
        }

        public class LogMsg : Log
        {
            public int id;
            public long timeStamp;
            public int channel;
            public int dlc;
            public int flags;
            /// <summary>
            /// Holds exactly dlc bytes copied out of the native record, so its length can be less
            /// than 64.
            /// </summary>
            public byte[] data;
        }

        public class LogRtcClock : Log
        {
            public int calendarTime;
            public long timeStamp;
        }

        public class LogTrigger : Log
        {
            public int type;
            public int preTrigger;
            public int postTrigger;
            public int trigMask;
            public long timeStamp;
        }

        public class LogVersion : Log
        {
            public uint lioMajor;
            public uint lioMinor;
            public uint fwMajor;
            public uint fwMinor;
            public uint fwBuild;
            public uint serialNumber;
            public uint eanHi;
            public uint eanLo;
        }

        public static void Initialize()
        {
            KvmlibNative.kvmInitialize();
        }

        unsafe public static Status DeviceMountKmf(Handle h)
        {
          return (Status)(KvmlibNative.kvmDeviceMountKmf(h.handle));
        }

        [Obsolete("use KmfOpen instead")]
        public static Handle OpenFile(string filename, out Status status, DeviceType deviceType)
        {
          return KmfOpen(filename, out status, deviceType);
        }

        /// <summary>
        /// A Handle comes back even when the native open fails; status carries the result, so check
        /// it before using the handle.
        /// </summary>
        unsafe public static Handle KmfOpen(string filename, out Status status, DeviceType deviceType)
        {
            int s;
            Handle h = new Handle();
            h.handle = KvmlibNative.kvmKmfOpen(filename, out s, (int)deviceType);
            status = (Status)s;
            return h;
        }

        unsafe public static Status Close(Handle h)
        {
            return (Status)(KvmlibNative.kvmClose(h.handle));
        }

        [Obsolete("use KmfValidate instead")]
        unsafe public static Status ValidateDisk(Handle h, int fix)
        {
            return (Status)(KvmlibNative.kvmKmfValidate(h.handle));
        }

        unsafe public static Status KmfValidate(Handle h)
        {
            return (Status)(KvmlibNative.kvmKmfValidate(h.handle));
        }

        [Obsolete("use DeviceFormat instead")]
        unsafe public static Status FormatDisk(Handle h, int fat32, int reserveSpace, int dbaseSpace)
        {
            // Any non-zero fat32 becomes 1 and zero stays 0, the FS_FAT32 and FS_FAT16 values; the
            // unchecked casts reinterpret the int bits, so a reserveSpace of -1 reaches native
            // code as 4294967295.
            return (Status)(KvmlibNative.kvmDeviceFormatDisk(h.handle, (fat32 != 0) ? 1 : 0, unchecked((uint)(reserveSpace)), unchecked((uint)(dbaseSpace))));
        }

        /// <summary>
        /// filesystem goes through unchanged, so pass a KvmFS value cast to int.
        /// </summary>
        unsafe public static Status DeviceFormatDisk(Handle h, int filesystem, int reserveSpace, int dbaseSpace)
        {
            return (Status)(KvmlibNative.kvmDeviceFormatDisk(h.handle, filesystem, unchecked((uint)(reserveSpace)), unchecked((uint)(dbaseSpace))));
        }

        [Obsolete("use LogFileDismount instead")]
        unsafe public static void LogCloseFile(Handle h)
        {
            KvmlibNative.kvmLogFileDismount(h.handle);
        }

        unsafe public static void LogFileDismount(Handle h)
        {
            KvmlibNative.kvmLogFileDismount(h.handle);
        }

        [Obsolete("use LogFileReadEvent instead")]
        public static Status LogReadEvent(Handle h, out Log e)
        {
            return LogFileReadEvent(h, out e);
        }

        /// <summary>
        /// Returns the native status as is; e is null whenever the status is not OK, and it also
        /// stays null on OK when the record's type is INVALID or any value outside the four handled
        /// cases.
        /// </summary>
        unsafe public static Status LogFileReadEvent(Handle h, out Log e)
        {
            KvmlibNative.kvmLogEvent n;
            Status status = (Status)(KvmlibNative.kvmLogFileReadEvent(h.handle, out n));
            e = null;
            if (status != Status.OK)
                return status;
            switch ((Type)n.type)
            {
                case Type.MSG:
                    // The fixed data buffer lives inside the local struct, so ToArray copies the
                    // first dlc bytes into a heap array that outlives this call; a negative dlc
                    // makes the Span constructor throw.
                    e = new LogMsg { id = n.id, timeStamp = n.timeStamp, channel = n.channel, dlc = n.dlc, flags = n.flags, data = new Span<byte>(n.data, n.dlc).ToArray() };
                    break;
                case Type.CLOCK:
                    e = new LogRtcClock { calendarTime = n.calendarTime, timeStamp = n.timeStamp };
                    break;
                case Type.TRIGGER:
                    e = new LogTrigger { type = n.trigType, preTrigger = n.preTrigger, postTrigger = n.postTrigger, trigMask = n.trigMask, timeStamp = n.timeStamp };
                    break;
                case Type.VERSION:
                    e = new LogVersion { lioMajor = n.lioMajor, lioMinor = n.lioMinor, fwMajor = n.fwMajor, fwMinor = n.fwMinor, fwBuild = n.fwBuild, serialNumber = n.serialNumber, eanHi = n.eanHi, eanLo = n.eanLo };
                    break;
            }
            return status;
        }

        [Obsolete("use LogFileDeleteAll instead")]
        unsafe public static Status ClearDataDisk(Handle h)
        {
            return (Status)(KvmlibNative.kvmLogFileDeleteAll(h.handle));
        }

        unsafe public static Status LogFileDeleteAll(Handle h)
        {
            return (Status)(KvmlibNative.kvmLogFileDeleteAll(h.handle));
        }

        [Obsolete("use DeviceFlashLeds instead")]
        unsafe public static Status FlashAllLeds(Handle h)
        {
            return (Status)(KvmlibNative.kvmDeviceFlashLeds(h.handle));
        }

        unsafe public static Status DeviceFlashLeds(Handle h)
        {
            return (Status)(KvmlibNative.kvmDeviceFlashLeds(h.handle));
        }

        [Obsolete("use DeviceSetRTC instead")]
        unsafe public static Status SetRTC(Handle h, int t)
        {
            return (Status)(KvmlibNative.kvmDeviceSetRTC(h.handle, unchecked((uint)(t))));
        }

        /// <summary>
        /// The int is reinterpreted as uint with no range check, so -1 arrives as 0xFFFFFFFF.
        /// </summary>
        unsafe public static Status DeviceSetRTC(Handle h, int t)
        {
            return (Status)(KvmlibNative.kvmDeviceSetRTC(h.handle, unchecked((uint)(t))));
        }

        [Obsolete("use KmfReadConfig instead")]
        public static Status ReadConfig(Handle h, out byte[] buf)
        {
            return KmfReadConfig(h, out buf);
        }

        /// <summary>
        /// Uses two calls: the first passes a null buffer of length 0 so the native side reports
        /// the needed size in length, then an array of that size is allocated and filled by the
        /// second call. buf is allocated even when the size query fails, so check status before
        /// reading it.
        /// </summary>
        unsafe public static Status KmfReadConfig(Handle h, out byte[] buf)
        {
            uint length;
            Status status = (Status)(KvmlibNative.kvmKmfReadConfig(h.handle, null, 0, out length));
            buf = new byte[length];
            if (status == Status.OK)
                status = (Status)(KvmlibNative.kvmKmfReadConfig(h.handle, buf, length, out length));
            return status;
        }

        [Obsolete("use KmfWriteConfig instead")]
        public static Status WriteConfig(Handle h, byte[] buf)
        {
            return KmfWriteConfig(h, buf);
        }

        unsafe public static Status KmfWriteConfig(Handle h, byte[] buf)
        {
            // buf.Length is read first, so a null array throws before any native call.
            return (Status)(KvmlibNative.kvmKmfWriteConfig(h.handle, buf, unchecked((uint)(buf.Length))));
        }

        [Obsolete("use KmfGetDbaseFile instead")]
        public static Status GetDbaseFile(Handle h, string path, out string filenamebuf)
        {
            return KmfGetDbaseFile(h, path, out filenamebuf);
        }

        unsafe public static Status KmfGetDbaseFile(Handle h, string path, out string filenamebuf)
        {
            // A capacity of 260 characters, passed as buflen as well, so the native side knows how
            // much it may write.
            System.Text.StringBuilder name = new System.Text.StringBuilder(260);
            Status status = (Status)(KvmlibNative.kvmKmfGetDbaseFile(h.handle, path, name, name.Capacity));
            // Read whatever the status, so on failure filenamebuf holds whatever the native side
            // left in the buffer, possibly an empty string.
            filenamebuf = name.ToString();
            return status;
        }

        [Obsolete("use KmfPutDbaseFile instead")]
        public static Status PutDbaseFile(Handle h, string filename)
        {
            return KmfPutDbaseFile(h, filename);
        }

        unsafe public static Status KmfPutDbaseFile(Handle h, string filename)
        {
            return (Status)(KvmlibNative.kvmKmfPutDbaseFile(h.handle, filename));
        }

        [Obsolete("use KmfEraseDbaseFile instead")]
        unsafe public static Status EraseDbaseFile(Handle h, int filenumber)
        {
            return (Status)(KvmlibNative.kvmKmfEraseDbaseFile(h.handle));
        }

        unsafe public static Status KmfEraseDbaseFile(Handle h, int filenumber)
        {
            return (Status)(KvmlibNative.kvmKmfEraseDbaseFile(h.handle));
        }

        unsafe public static Handle KmeOpenFile(string filename, out Status status, int fileType)
        {
            int s;
            Handle h = new Handle();
            // fileType goes through unchanged; the FILE_TYPE_KME constants are the values defined
            // for it.
            h.handle = KvmlibNative.kvmKmeOpenFile(filename, out s, fileType);
            status = (Status)s;
            return h;
        }

        unsafe public static Status KmeCloseFile(Handle h)
        {
            return (Status)(KvmlibNative.kvmKmeCloseFile(h.handle));
        }
    }
}
