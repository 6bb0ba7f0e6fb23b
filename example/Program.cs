// The start: creates the network-adapter setup module the way the console software does, on the
// stand-in platform of stubs/, and prints what the console's surface shows.
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.PriroraUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

/// <summary>
/// Sets the console's platform flags, saves one adapter name per role, runs one adapter detection
/// pass and then builds the network setup functions, printing every value sent to the watched
/// surface names. The surface controls are assigned by name before any functions exist, so each
/// control prints once a function of its name is created and again whenever that function sends.
/// Start must set the platform flags before it saves any role choices.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Every display change of a watched name prints as "name: text".
        Start((name, value) => Console.WriteLine(name + ": " + Describe(value)), ConsoleAdapters());
    }

    /// <summary>
    /// The console's four adapters, one for each LIVE role, in separate subnets.
    /// </summary>
    public static AdapterConfig[] ConsoleAdapters()
    {
        return new[]
        {
            new AdapterConfig("eth0", "OCP", "198.51.100.10", "255.255.255.0", "0.0.0.0", 0),
            new AdapterConfig("eth1", "Dante Primary", "172.31.1.20", "255.255.255.0", "0.0.0.0", 1),
            new AdapterConfig("eth2", "Dante Secondary", "169.254.1.20", "255.255.0.0", "0.0.0.0", 2),
            new AdapterConfig("eth3", "Client", "192.168.1.20", "255.255.255.0", "192.168.1.1", 3)
        };
    }

    /// <summary>
    /// A LIVE console with embedded network hardware whose saved role choices are eth0 to eth3, in
    /// priority order; the detection pass finds the adapters given.
    /// </summary>
    public static void Start(Action<string, ValueEventArgs> show, params AdapterConfig[] foundAdapters)
    {
        PRIRORA.Options.Options.IsLiveFamily = true;
        // The Live platform counts as embedded, so EmbeddedAdapters at the role-saving loop
        // returns the adapter list and not null.
        ProcessUtil.HardwarePlatform = HardwarePlatform.Live;
        PRIRORA.TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware = true;
        PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole = true;

        var roles = NetAdapterIdUtils.GetAdapterPriorityOrder();
        var shownNames = new[] { "StatusBar", "AdaptersList", "AdaptersConnectionStatusList", "NetworkIpSubnetClashStatus" }
            .Concat(roles.Select(id => id + ".SubnetValidationInfo"));
        foreach (var name in shownNames)
        {
            var control = new AutoEventAssignerControl("Surface", AssignerRegularity.R);
            // The handler reads the name of its own loop pass.
            control.DisplayChanged += (sender, value) => show(name, value);
            Assigner.TheAssigner.AssignByName(control, name, AssignerRegularity.R, 0, 0, AssignerFunctionLocation.Surface);
        }

        for (int i = 0; i < roles.Length; i++)
        {
            // Role i is saved as adapter "eth" + i, so the first role in priority order gets eth0.
            Singleton<NetworkAdapters>.Instance.EmbeddedAdapters.AssignCurrentAdapter(roles[i], "eth" + i);
        }

        var networkSetup = new NetworkSetup(roles);
        // Marks each found adapter detected and available for use; without this, every settings
        // change is refused as not available.
        Singleton<NetworkAdapters>.Instance.FinishDetection(foundAdapters);

        new AdapterConfigurationChangeFunctions(networkSetup);
        foreach (var id in roles)
        {
            new IpSubnetValidationSetup(id, new AdapterSubnetValidationAssignerFunction(id));
        }
        new NetworkIpSubnetClashStatus().AssignPerAdapterStatusFunctions(roles);
    }

    private static string Describe(ValueEventArgs value)
    {
        // A null value falls through to the last case and prints as empty text.
        return value switch
        {
            ErrorMsgEventArgs error => "error: " + error.Message,
            MsgAssignerArgs message => message.Message,
            IpSettingsListValueEventArgs list => string.Join("; ", list.AdapterSettingsData),
            AdaptersConnectionStatusListValueEventArgs list => string.Join("; ",
                list.AdapterConnectionStatusData.Select(led => led.AdapterIdentifier + " link " + led.LedValue.Status)),
            SubnetValidationValueEventArgs info => info.SubnetIsClashing ? "clash: " + info.SubnetClashErrorStr : "no clash",
            LedValueEventArgs led => "LED " + led.Status,
            _ => value?.ToString()
        };
    }
}
