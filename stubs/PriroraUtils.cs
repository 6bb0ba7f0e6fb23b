// Stand-in for the console platform's PRIRORA.PriroraUtils: the hardware platform the software runs
// on and the development-mode flag, set by the host.
namespace PRIRORA.PriroraUtils
{
    public enum HardwarePlatform
    {
        Live,
        Oasis,
        Solsa
    }

    public static class HardwarePlatformExtensions
    {
        /// <summary>
        /// True for the console hardware; Solsa is the software on a PC.
        /// </summary>
        public static bool IsEmbedded(this HardwarePlatform platform)
        {
            return platform != HardwarePlatform.Solsa;
        }
    }

    public static class ProcessUtil
    {
        public static HardwarePlatform HardwarePlatform { get; set; }

        public static bool IsInDevelopmentMode { get; set; }
    }
}
