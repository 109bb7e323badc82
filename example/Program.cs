// Opens the KMF disk file named on the command line, validates it, prints its events and closes it.
using System;
using static Kvaser.Kvmlib.Kvmlib;

Initialize();
Status status;
// The disk path comes from the first command-line argument.
Handle h = KmfOpen(args[0], out status, DeviceType.kvmDEVICE_MHYDRA);
// A failed open prints the status and exits with code 1 before the handle is used.
if (status != Status.OK)
{
    Console.WriteLine("open: " + status);
    return 1;
}
// The validation result is only printed; reading goes on whatever it says.
Console.WriteLine("validate: " + KmfValidate(h));
Log e;
// The loop ends at the first status other than OK, such as EOF after the last event.
while (LogFileReadEvent(h, out e) == Status.OK)
{
    // Event kinds that match no case below print nothing.
    switch (e)
    {
        case LogMsg m:
            // flags is cast to MsgFlags so enum names print, and data prints as uppercase hex.
            Console.WriteLine($"MSG timeStamp {m.timeStamp} channel {m.channel} id {m.id} flags {(MsgFlags)m.flags} dlc {m.dlc} data {Convert.ToHexString(m.data)}");
            break;
        case LogRtcClock c:
            Console.WriteLine($"CLOCK timeStamp {c.timeStamp} calendarTime {c.calendarTime}");
            break;
        case LogTrigger t:
            Console.WriteLine($"TRIGGER timeStamp {t.timeStamp} type {t.type} preTrigger {t.preTrigger} postTrigger {t.postTrigger} trigMask {t.trigMask}");
            break;
        case LogVersion v:
            Console.WriteLine($"VERSION lio {v.lioMajor}.{v.lioMinor} firmware {v.fwMajor}.{v.fwMinor}.{v.fwBuild} serialNumber {v.serialNumber} ean {v.eanHi} {v.eanLo}");
            break;
    }
}
Close(h);
return 0;
