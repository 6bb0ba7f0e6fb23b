// (host) Resets the stand-in platform to a new process's state, for tests that each need a clean one.
using PRIRORA.AssignerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA
{
    public static class StandIns
    {
        public static void Reset()
        {
            Assigner.TheAssigner = new Assigner();
            StatusBar.Reset();
            Singleton<NetworkAdapters>.Reset();
            Options.Options.IsLiveFamily = false;
            Options.Options.IsBroadcastFamily = false;
            PriroraUtils.ProcessUtil.HardwarePlatform = default;
            PriroraUtils.ProcessUtil.IsInDevelopmentMode = false;
            TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware = false;
            TempestUtils.ProcessUtil.IsOnAConsole = false;
            TempestUtils.ProcessUtil.PretendOnAConsole = false;
        }
    }
}
