// Stand-in for the console platform's PRIRORA.TempestUtils: what the process runs on, set by the
// host.
namespace PRIRORA.TempestUtils
{
    public static class ProcessUtil
    {
        public static bool HasEmbeddedNetworkHardware { get; set; }

        public static bool IsOnAConsole { get; set; }

        public static bool PretendOnAConsole { get; set; }
    }
}
