/*
 * Records, in a per-role text file, the IP settings of the adapter bound to this role. A missing
 * identifier or an unknown adapter is traced and leaves any existing file as it is. A mutex makes
 * the write-and-replace one step for every caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
    public partial class AdapterSetupFuncs
    {
        /// <summary>
        /// Writes the IP settings of the adapter now bound to this role to "&lt;id&gt;.IpSettings" in the
        /// NetworkAdapterSettings folder beside the program. The settings go to a new file first, which
        /// then replaces the role's file, so a reader never sees half a file.
        /// </summary>
        private void AdapterIpSettingsFileReplacement(string adapterUniqueIdentifier)
        {
            // Null or empty means no adapter is bound to this role.
            if (string.IsNullOrEmpty(adapterUniqueIdentifier))
            {
                s_trace.TraceEvent(TraceEventType.Information,
                    "AdapterIpSettingsFileReplacement: no adapter selected for {0}, no settings file written", m_id);
                return;
            }

            // A null result means there are no settings to write; the check below handles it.
            var adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterUniqueIdentifier);
            if (adapterConfig == null)
            {
                s_trace.TraceEvent(TraceEventType.Information,
                    "AdapterIpSettingsFileReplacement: no configuration for adapter {0} of {1}, no settings file written",
                    adapterUniqueIdentifier, m_id);
                return;
            }

            var settingsFolder = Path.Combine(AppContext.BaseDirectory, "NetworkAdapterSettings");
            var settingsFile = Path.Combine(settingsFolder, m_id + ".IpSettings");

            // WaitOne blocks until no other caller holds the mutex, so two writers can't share the
            // ".new" file.
            m_adapterIpSettingsReplacementMutex.WaitOne();
            try
            {
                // This does nothing if the folder exists. On the first run it keeps WriteAllLines
                // from failing.
                Directory.CreateDirectory(settingsFolder);
                // Each line is key=value. Mode is the enum name, so a DHCP adapter gives
                // "Mode=Dhcp".
                File.WriteAllLines(settingsFile + ".new", new[]
                {
                    "UniqueIdentifier=" + adapterConfig.UniqueIdentifier,
                    "ConnectionName=" + adapterConfig.ConnectionName,
                    "Mode=" + (adapterConfig.DhcpMode ? AdapterAddressMode.Dhcp : AdapterAddressMode.Fixed),
                    "IpAddress=" + adapterConfig.IpAddress,
                    "SubnetMask=" + adapterConfig.SubNetmask,
                    "Gateway=" + adapterConfig.Gateway
                });
                // The true argument overwrites the existing role file. Without it, every write
                // after the first would fail.
                File.Move(settingsFile + ".new", settingsFile, true);

                // This trace runs only after a successful move. If the write or move throws, the
                // exception passes up to the caller.
                s_trace.TraceEvent(TraceEventType.Information,
                    "AdapterIpSettingsFileReplacement: {0} written for adapter {1}", settingsFile, adapterUniqueIdentifier);
            }
            finally
            {
                // The release sits in finally, so a failed write or move can't leave the mutex
                // held.
                m_adapterIpSettingsReplacementMutex.ReleaseMutex();
            }
        }
    }
}
