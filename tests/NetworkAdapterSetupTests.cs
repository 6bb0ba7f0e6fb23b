/*
 * Tests that start the network adapter setup module through Program.Start with a chosen set of
 * found adapters, then use it the way a surface would, by assigning controls to its functions by
 * name and sending them input. Everything the module shows through the Start callback is recorded
 * in m_shown, so messages and returned lists can be checked in the order they were shown. Each
 * test follows the same order: the constructor resets the platform, the test calls Start, and only
 * then are controls assigned and requests sent. The last two tests call the role priority helpers
 * directly and never start the module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using Xunit;

// The stand-in platform keeps its state in statics: one test at a time, each on a clean platform.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRORA.NetworkAdapterSetup.Tests
{
    /// <summary>
    /// The module started as the console starts it (example/Program.Start), used and read back
    /// through surface controls.
    /// </summary>
    public class NetworkAdapterSetupTests
    {
        /// <summary>
        /// Holds each (function name, value) pair passed to the Start callback, in order; Messages
        /// and AssertRefused read it.
        /// </summary>
        private readonly List<(string Name, ValueEventArgs Value)> m_shown = new List<(string, ValueEventArgs)>();
        /// <summary>
        /// eth0 to eth3 at indexes 0 to 3. The detection errors show that index 0 is OCP Primary, 1
        /// is Dante Primary, 2 is Dante Secondary and 3 is Client. This field initializer runs
        /// before the constructor body, so these adapters are built before StandIns.Reset.
        /// </summary>
        private readonly AdapterConfig[] m_adapters = Program.ConsoleAdapters();

        public NetworkAdapterSetupTests()
        {
            StandIns.Reset();
        }

        /// <summary>
        /// Tests pass a subset of m_adapters to stand for hardware that was not found.
        /// </summary>
        private void Start(params AdapterConfig[] foundAdapters)
        {
            Program.Start((name, value) => m_shown.Add((name, value)), foundAdapters);
        }

        /// <summary>
        /// Status and error messages both derive from MsgAssignerArgs, but neither derives from the
        /// other, so OfType keeps the two kinds apart.
        /// </summary>
        private string[] Messages<T>() where T : MsgAssignerArgs
        {
            return m_shown.Select(shown => shown.Value).OfType<T>().Select(message => message.Message).ToArray();
        }

        /// <summary>
        /// The handler is attached before AssignByName because the first value is displayed during
        /// assignment. The role selection test relies on this: it sees "eth1" at assignment, before
        /// its own input.
        /// </summary>
        private static AutoEventAssignerControl Control(string functionName, Action<ValueEventArgs> onDisplay = null)
        {
            var control = new AutoEventAssignerControl("Test", AssignerRegularity.R);
            control.DisplayChanged += (sender, value) => onDisplay?.Invoke(value);
            Assigner.TheAssigner.AssignByName(control, functionName, AssignerRegularity.R, 0, 0, AssignerFunctionLocation.Surface);
            return control;
        }

        /// <summary>
        /// The value comes from the display made while the control is assigned, with later displays
        /// overwriting earlier ones. It stays null if nothing is displayed.
        /// </summary>
        private static ValueEventArgs Shown(string functionName)
        {
            ValueEventArgs shown = null;
            Control(functionName, value => shown = value);
            return shown;
        }

        /// <summary>
        /// A null gateway falls back to the adapter's current one, so a request changes only the
        /// values it is given.
        /// </summary>
        private static void Request(AdapterConfig adapter, AdapterAddressMode mode, string ipAddress,
            string subnetMask = "255.255.255.0", string gateway = null)
        {
            Control("AdaptersList").SendInput(new IpSettingsValueEventArgs
            {
                UniqueAdapterIdentifier = adapter.UniqueIdentifier,
                Mode = mode,
                IpAddress = ipAddress,
                SubnetMask = subnetMask,
                Gateway = gateway ?? adapter.Gateway
            });
        }

        [Fact]
        public void RoleSelectionFromTheSurfaceIsSavedShownAndWrittenToTheRoleSettingsFile()
        {
            Start(m_adapters);
            var settingsFile = Path.Combine(AppContext.BaseDirectory, "NetworkAdapterSettings", "C.IpSettings");
            // Deleting the file first means the assertion reads what this selection wrote, not
            // what an earlier run left behind.
            File.Delete(settingsFile);
            var selections = new List<string>();

            Control("C AdapterSelection", value => selections.Add(((TextValueEventArgs)value).TxtValue))
                .SendInput(new TextValueEventArgs("eth3"));

            // "eth1" is the value shown when the control is assigned, and "eth3" is the value
            // shown again after the input.
            Assert.Equal(new[] { "eth1", "eth3" }, selections);
            Assert.Equal("eth3", Singleton<NetworkAdapters>.Instance.EmbeddedAdapters.GetCurrentSavedAdapter(NetAdapterId.C).GetAdapterUniqueIdentifier());
            // The role file has one Key=Value line per setting. The address values are the Client
            // adapter's own.
            Assert.Equal(new[] { "UniqueIdentifier=eth3", "ConnectionName=Client", "Mode=Fixed", "IpAddress=192.168.1.20", "SubnetMask=255.255.255.0", "Gateway=192.168.1.1" },
                File.ReadAllLines(settingsFile));
        }

        [Fact]
        public void OnlyTheLiveOcpPrimarySelectionIsMadeFixedAndBoundFirst()
        {
            Start(m_adapters);
            var client = m_adapters[3];
            // Putting the Client adapter in DHCP first makes a later switch to a fixed address
            // visible.
            client.SetDhcpMode();
            // This collection is read again after each selection, so it has to reflect later
            // changes to the binding order.
            var bindingOrder = Singleton<NetworkAdapters>.Instance.EmbeddedAdapters.AvailableAdaptersUniqueIdentifiers;

            // Selecting eth3 for role C leaves both its DHCP mode and the binding order as they
            // were.
            Control("C AdapterSelection").SendInput(new TextValueEventArgs("eth3"));
            Assert.True(client.DhcpMode);
            Assert.Equal("eth0", bindingOrder.First());

            // Selecting the same adapter for role A makes it fixed at its current address and
            // moves it to the front of the binding order.
            Control("A AdapterSelection").SendInput(new TextValueEventArgs("eth3"));
            Assert.False(client.DhcpMode);
            Assert.Equal("192.168.1.20", client.IpAddress);
            Assert.Equal("eth3", bindingOrder.First());
        }

        [Fact]
        public void DetectionReportsEveryInterfaceWorking()
        {
            Start(m_adapters);

            // With all four adapters found there is exactly one status message and no errors.
            Assert.Equal(new[] { "All network interfaces now detected and working." }, Messages<StatusMsgEventArgs>());
            Assert.Empty(Messages<ErrorMsgEventArgs>());
        }

        [Theory]
        [InlineData(new[] { 0, 1, 3 }, new[] { "Failed to detect and configure the Dante Secondary network interface on this console." })]
        [InlineData(new[] { 0, 3 }, new[] { "Failed to detect and configure the Dante Primary network interface on this console.", "Failed to detect and configure the Dante Secondary network interface on this console.", "No working Dante interfaces found: Dante audio routing will not be possible." })]
        [InlineData(new[] { 1, 2, 3 }, new[] { "Failed to detect and configure the OCP Primary network interface on this console.", "No Primary OCP interface detected, DSP control will not be possible." })]
        public void DetectionReportsEachMissingRoleAndTheMissingDanteAndOcpNetworks(int[] found, string[] errors)
        {
            // Each case lists the indexes of the adapters found. For example, { 0, 3 } leaves out
            // Dante Primary and Dante Secondary, which gives one error for each missing role and a
            // final error because no Dante interface is left. Whenever any role is missing, no
            // status message is shown.
            Start(found.Select(i => m_adapters[i]).ToArray());

            Assert.Equal(errors, Messages<ErrorMsgEventArgs>());
            Assert.Empty(Messages<StatusMsgEventArgs>());
        }

        [Fact]
        public void AdaptersListAndLinkStatusShowEveryDetectedAdapter()
        {
            Start(m_adapters);

            var adapters = ((IpSettingsListValueEventArgs)Shown("AdaptersList")).AdapterSettingsData;
            Assert.Equal(new[] { "eth0", "eth1", "eth2", "eth3" }, adapters.Select(adapter => adapter.UniqueAdapterIdentifier));
            Assert.Equal(("Dante Primary", AdapterAddressMode.Fixed, "172.31.1.20", "255.255.255.0", "0.0.0.0"),
                (adapters[1].ConnectionName, adapters[1].Mode, adapters[1].IpAddress, adapters[1].SubnetMask, adapters[1].Gateway));
            var leds = ((AdaptersConnectionStatusListValueEventArgs)Shown("AdaptersConnectionStatusList")).AdapterConnectionStatusData;
            // Every connected adapter shows the shared LedValueEventArgs.On instance, not a copy.
            Assert.All(leds, led => Assert.Same(LedValueEventArgs.On, led.LedValue));

            // A disconnection drops the adapter; a reconnection brings new adapter instances.
            Singleton<NetworkAdapters>.Instance.FinishDetection(m_adapters.Take(3).ToArray());
            adapters = ((IpSettingsListValueEventArgs)Shown("AdaptersList")).AdapterSettingsData;
            Assert.Equal(new[] { "eth0", "eth1", "eth2" }, adapters.Select(adapter => adapter.UniqueAdapterIdentifier));
            leds = ((AdaptersConnectionStatusListValueEventArgs)Shown("AdaptersConnectionStatusList")).AdapterConnectionStatusData;
            Assert.Equal(new[] { "eth0", "eth1", "eth2" }, leds.Select(led => led.AdapterIdentifier));
            // After reconnection the module has to follow the new instances: only a link change on
            // the new eth3 turns its LED off, as the fourth Off shows.
            var reconnected = Program.ConsoleAdapters();
            Singleton<NetworkAdapters>.Instance.FinishDetection(reconnected);
            reconnected[3].SetMediaConnectionStatus(false);
            leds = ((AdaptersConnectionStatusListValueEventArgs)Shown("AdaptersConnectionStatusList")).AdapterConnectionStatusData;
            Assert.Equal(new[] { LedStatus.On, LedStatus.On, LedStatus.On, LedStatus.Off }, leds.Select(led => led.LedValue.Status));
        }

        [Fact]
        public void LinkGoingDownTurnsItsLedOffAndAdapterErrorsReachTheStatusBar()
        {
            Start(m_adapters);

            // The LED list follows adapter order, so eth2 going down turns the third LED off.
            m_adapters[2].SetMediaConnectionStatus(false);
            var leds = ((AdaptersConnectionStatusListValueEventArgs)Shown("AdaptersConnectionStatusList")).AdapterConnectionStatusData;
            Assert.Equal(new[] { LedStatus.On, LedStatus.On, LedStatus.Off, LedStatus.On }, leds.Select(led => led.LedValue.Status));

            // A mask whose one bits are not contiguous is refused, and the error names the adapter
            // by its role.
            Request(m_adapters[3], AdapterAddressMode.Fixed, "192.168.1.20", "255.0.255.0");
            Assert.Equal(new[] { "255.0.255.0 is not a valid subnet mask for the Client adapter" }, Messages<ErrorMsgEventArgs>());
        }

        [Fact]
        public void IpSettingsRequestFromTheSurfaceIsApplied()
        {
            Start(m_adapters);

            Request(m_adapters[3], AdapterAddressMode.Fixed, "192.168.2.30", "255.255.0.0");

            var client = ((IpSettingsListValueEventArgs)Shown("AdaptersList")).AdapterSettingsData[3];
            Assert.Equal(("192.168.2.30", "255.255.0.0"), (client.IpAddress, client.SubnetMask));
        }

        [Fact]
        public void IpSettingsRequestsSetDhcpThenFixedModeWithAGateway()
        {
            Start(m_adapters);
            var client = m_adapters[3];

            // The current address is passed so that only the mode changes.
            Request(client, AdapterAddressMode.Dhcp, client.IpAddress);
            Assert.True(client.DhcpMode);

            // A fixed-mode request takes the new gateway and turns DHCP off.
            Request(client, AdapterAddressMode.Fixed, client.IpAddress, gateway: "192.168.1.254");
            Assert.Equal((false, "192.168.1.254"), (client.DhcpMode, client.Gateway));
        }

        [Fact]
        public void IpSettingsRequestsBreakingARuleAreRefusedWithTheSettingsSentBack()
        {
            Start(m_adapters);
            const string notCompleted = "Could not complete an IP settings change on {0}({1}) interface";
            string clientNotCompleted = string.Format(notCompleted, "eth3", "Client");

            void AssertRefused(int adapter, string ipAddress, params string[] errors)
            {
                // Counts are taken before the request, so each case checks only what its own
                // request added.
                int listsSent = m_shown.Count(shown => shown.Name == "AdaptersList");
                int errorsShown = Messages<ErrorMsgEventArgs>().Length;

                Request(m_adapters[adapter], AdapterAddressMode.Fixed, ipAddress);

                Assert.NotEqual(ipAddress, m_adapters[adapter].IpAddress);
                // On refusal the module sends the adapters list again, exactly once, so the
                // surface falls back to the settings that are in force.
                Assert.Equal(listsSent + 1, m_shown.Count(shown => shown.Name == "AdaptersList"));
                // The case passes exactly the errors this request adds. An empty set means the
                // request must add no error at all.
                Assert.Equal(errors, Messages<ErrorMsgEventArgs>().Skip(errorsShown));
            }

            // A loopback address is refused with only the generic error.
            AssertRefused(3, "127.0.0.5", clientNotCompleted);
            // An address inside the OCP network gets a specific error first and then the generic
            // one.
            AssertRefused(3, "198.51.100.12", "Cannot set IP address of Client adapter to within the OCP network (198.51.100.1.0/16)",
                clientNotCompleted);
            AssertRefused(1, "172.31.0.5", "Cannot set IP address of Dante Primary adapter to within the Dante Primary network (172.31.0.0/16)",
                string.Format(notCompleted, "eth1", "Dante Primary"));

            // Not being on a console refuses the request with the generic error. The flag is set
            // back afterwards so each later case changes only one condition.
            TempestUtils.ProcessUtil.IsOnAConsole = false;
            AssertRefused(3, "192.168.1.50", clientNotCompleted);
            TempestUtils.ProcessUtil.IsOnAConsole = true;

            Options.Options.IsLiveFamily = false;
            // Outside the Live family the request is still not applied, but no error is shown.
            AssertRefused(3, "192.168.1.50");
            Options.Options.IsLiveFamily = true;

            // Once eth3 is no longer among the detected adapters, a request for it is refused.
            Singleton<NetworkAdapters>.Instance.FinishDetection(m_adapters.Take(3).ToArray());
            AssertRefused(3, "192.168.1.50", clientNotCompleted);
        }

        [Fact]
        public void LiveRoleTrackingKnowsTheOcpPrimaryAdapterBeforeItsConfigExists()
        {
            // Started without eth0, so the OCP Primary adapter has no config.
            Start(m_adapters.Skip(1).ToArray());

            Request(m_adapters[3], AdapterAddressMode.Fixed, "192.168.1.50");
            // This is still refused as inside the OCP network, so the OCP network is known without
            // the OCP Primary adapter being present.
            Request(m_adapters[3], AdapterAddressMode.Fixed, "198.51.100.12");

            Assert.Equal("192.168.1.50", m_adapters[3].IpAddress);
            Assert.Contains("Cannot set IP address of Client adapter to within the OCP network (198.51.100.1.0/16)", Messages<ErrorMsgEventArgs>());

            // Without embedded network hardware no role is tracked, so the OCP Primary adapter is unknown.
            TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware = false;
            // The test relies on this new instance, built while the flag is false, to handle the
            // next request. That request is then not applied, so the address stays at
            // 192.168.1.50.
            new AdapterConfigurationChangeFunctions();
            Request(m_adapters[3], AdapterAddressMode.Fixed, "192.168.1.60");
            Assert.Equal("192.168.1.50", m_adapters[3].IpAddress);
        }

        [Fact]
        public void SubnetValidationShowsAClashWithAHigherPriorityRoleUntilItIsResolved()
        {
            Start(m_adapters);

            // The clash is reported against role F, and its text names the higher priority role
            // OCP Primary. The only error shown is that same text, and A's LED stays Off.
            Request(m_adapters[3], AdapterAddressMode.Fixed, "198.51.100.50");
            var info = (SubnetValidationValueEventArgs)Shown("F.SubnetValidationInfo");
            Assert.True(info.SubnetIsClashing);
            Assert.Contains("OCP Primary", info.SubnetClashErrorStr);
            Assert.Equal(new[] { info.SubnetClashErrorStr }, Messages<ErrorMsgEventArgs>());
            Assert.Same(LedValueEventArgs.On, Shown("F.SubnetValidationErrorStatus"));
            Assert.Same(LedValueEventArgs.Off, Shown("A.SubnetValidationErrorStatus"));

            // Moving back to the Client's original address clears F's clash and LED and posts a
            // status message saying the clash is resolved.
            Request(m_adapters[3], AdapterAddressMode.Fixed, "192.168.1.20");
            Assert.False(((SubnetValidationValueEventArgs)Shown("F.SubnetValidationInfo")).SubnetIsClashing);
            Assert.Same(LedValueEventArgs.Off, Shown("F.SubnetValidationErrorStatus"));
            Assert.Equal("Subnet clash now resolved for Client adapter", Messages<StatusMsgEventArgs>().Last());
        }

        [Fact]
        public void CombinedClashLedIsOnWhileAnyRoleClashes()
        {
            Start(m_adapters);
            // The combined LED is Off at start, comes On while role F clashes, and goes Off again
            // once the clash is resolved.
            Assert.Same(LedValueEventArgs.Off, Shown("NetworkIpSubnetClashStatus"));

            Request(m_adapters[3], AdapterAddressMode.Fixed, "198.51.100.50");
            Assert.Same(LedValueEventArgs.On, Shown("NetworkIpSubnetClashStatus"));

            Request(m_adapters[3], AdapterAddressMode.Fixed, "192.168.1.20");
            Assert.Same(LedValueEventArgs.Off, Shown("NetworkIpSubnetClashStatus"));
        }

        [Fact]
        public void LivePriorityOrderGivesTheRolesAboveARoleAndWhereItsFunctionsLive()
        {
            Options.Options.IsLiveFamily = true;

            // The roles above a role are those before it in this order. For D that gives A and C.
            Assert.Equal(new[] { NetAdapterId.A, NetAdapterId.C, NetAdapterId.D, NetAdapterId.F }, NetAdapterIdUtils.GetAdapterPriorityOrder());
            Assert.Equal(new[] { NetAdapterId.A, NetAdapterId.C }, NetAdapterIdUtils.GetHigherPriorityAdapterIds(NetAdapterId.D));
            Assert.Equal(AssignerFunctionLocation.Remote, NetAdapterId.F.GetAssignerFunctionLocation());
        }

        [Fact]
        public void BroadcastOrderPutsFiveRolesAboveGAndARoleOutsideTheOrderThrowsOnEnumeration()
        {
            // Asking is lazy: the call returns without error, and only enumeration throws, because
            // B is not in the Live order.
            var notInLiveOrder = NetAdapterIdUtils.GetHigherPriorityAdapterIds(NetAdapterId.B);
            Assert.Throws<InvalidOperationException>(() => notInLiveOrder.ToList());

            // In the broadcast order the five roles A, B, C, D and F come before G.
            Options.Options.IsBroadcastFamily = true;
            Assert.Equal(new[] { NetAdapterId.A, NetAdapterId.B, NetAdapterId.C, NetAdapterId.D, NetAdapterId.F },
                NetAdapterIdUtils.GetHigherPriorityAdapterIds(NetAdapterId.G));
        }
    }
}
