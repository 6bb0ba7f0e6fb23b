// Stand-in for the console platform's PRIRORA.Options: the product family the software runs as,
// set by the host.
namespace PRIRORA.Options
{
    public static class Options
    {
        public static bool IsLiveFamily { get; set; }

        public static bool IsBroadcastFamily { get; set; }
    }
}
