/*
 * Keeps one list of adapter configurations, built from the shared NetworkAdapters singleton,
 * publishes that list's IP settings and link states through two assigner functions, and applies
 * edit requests sent back through the first function. A request passes through
 * AdapterConfigurationChanged, which checks permission, hardware, the address strings and, on LIVE
 * builds, address rules for specific adapters. It then calls ConfigureAdapter, or republishes the
 * current settings so the GUI reverts. Adapter events republish the lists; an availability change
 * unsubscribes, rebuilds the list and resubscribes. On LIVE builds with embedded hardware,
 * selection controls record chosen adapter identifiers, which validation uses when an adapter has
 * no configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Options;
using PRIRORA.Severity;
using PRIRORA.PriroraUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
  /// <summary>
  /// Provides structured access for configuring adapter settings.
  /// </summary>
  public class AdapterConfigurationChangeFunctions
  {
    /// <summary>
    /// Several traces below are written at Verbose, which is below the Information level passed
    /// here.
    /// </summary>
    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AdapterConfigurationChangeFunctions", SourceLevels.Information);

    /// <summary>
    /// Compared with StartsWith against the requested address, and only when the target adapter is
    /// the Dante primary one.
    /// </summary>
    public const string LIVE_DANTE_PRIMARY_INVALID_PREFIX = "172.31.0";
    public const string LIVE_DANTE_SECONDARY_INVALID_PREFIX = "169.254.0";
    /// <summary>
    /// Inclusive bounds on the last octet of a requested address: a last octet from 0 to 16 falls
    /// in the blocked range, and 17 does not.
    /// </summary>
    public const int LIVE_INVALID_IP_RANGE_MIN = 0;
    public const int LIVE_INVALID_IP_RANGE_MAX = 16;

    /// <summary>
    /// One entry per identifier from GetAvailableAdapters, in that order. A null entry is kept
    /// where no configuration exists, so both published lists carry an "Unknown" placeholder at
    /// that position.
    /// </summary>
    private readonly List<AdapterConfig> m_adaptersConfiguration;
    /// <summary>
    /// Publishes the IP settings list. Edits from the GUI reach AdapterConfigurationChanged, which
    /// is passed as this function's last constructor argument.
    /// </summary>
    private readonly AdapterSettingsConfigurationListAssignerFunction m_adapterSettingsListFunction;
    /// <summary>
    /// Read-only function that publishes one link LED entry per adapter.
    /// </summary>
    private readonly ReadOnlyAdapterConnectionStatusListAssignerFunction m_adaptersConnectionStatusFunction;
    /// <summary>
    /// Stays null unless the LIVE hardware branch of the constructor creates it; lookups into it
    /// then give null.
    /// </summary>
    private readonly Dictionary<NetAdapterId, string> m_selectedAdaptersUniqueIds;
    
    /// <summary>
    /// Track and react to adapter setting change requests
    /// </summary>
    /// <param name="networkSetup">Null for GEN & Brum, which cannot change their network structure</param>
    public AdapterConfigurationChangeFunctions(NetworkSetup networkSetup = null)
    {
      m_adapterSettingsListFunction = new AdapterSettingsConfigurationListAssignerFunction("AdaptersList", AssignerRegularity.Regular, 0, 0, new IpSettingsListValueEventArgs(), null, AdapterConfigurationChanged);
      m_adaptersConnectionStatusFunction = new ReadOnlyAdapterConnectionStatusListAssignerFunction("AdaptersConnectionStatusList", AssignerRegularity.Regular, 0, 0, new AdaptersConnectionStatusListValueEventArgs(), null);
      m_adaptersConfiguration = new List<AdapterConfig>();
      // Must run before the two sends, because they iterate m_adaptersConfiguration; run after
      // them, they would publish empty lists.
      CreateCurrentSetup();
      SendCurrentIpConfigurationSetup();
      SendCurrentConnectionSetup();

      // LIVE software and hardware only
      /* NB. Cannot use Options.IsSelectableNetworks because we need this 
       * for setting preferred adapter IDs before hardware firmware has been loaded for LIVE software v5 */
      if (Options.Options.IsLiveFamily && TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware)
      {
        // Created before the controls because CreateLiveAdapterSelectionChangeAssignerControls
        // adds one key per adapter id to it.
        m_selectedAdaptersUniqueIds = new Dictionary<NetAdapterId, string>();
        // On this branch networkSetup must not be null, since its NetAdapterIds is read for each
        // adapter id.
        CreateLiveAdapterSelectionChangeAssignerControls(networkSetup);
      }
    }

    /// <summary>
    /// Handles Interface configuration change requests
    /// </summary>
    private void AdapterConfigurationChanged(IpSettingsValueEventArgs ipArgs)
    {
      // Adapter connection
      AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(ipArgs.UniqueAdapterIdentifier);
      // test-mode override flag useful for IP Remote Assigner debug
      bool adapterConfigAllowed = adapterConfig != null && (PriroraUtils.ProcessUtil.IsInDevelopmentMode || TempestUtils.ProcessUtil.IsOnAConsole || TempestUtils.ProcessUtil.PretendOnAConsole);
      // Computed on its own so the warning can report whether the strings were the cause.
      bool ipSettingsStringsValid = IpSettingsStringsValid(ipArgs);

      // Order matters: adapterConfigAllowed is false whenever adapterConfig is null, so
      // HardwareDetected is only read on a non-null config. The LIVE address rules run last, and
      // only on strings already found valid, which keeps the octet parsing there on well-formed
      // input.
      if (!adapterConfigAllowed || !adapterConfig.HardwareDetected || !ipSettingsStringsValid ||
        (Options.Options.IsLiveFamily && !ConfigurableLiveAdapterAddressIsValid(ipArgs, adapterConfig)))
      {
        // Logs the request and which of the checks failed, and shows a status bar error.
        AdapterConfigurationChangeNotAllowedWarning(adapterConfigAllowed, ipSettingsStringsValid, adapterConfig, ipArgs);

        SendCurrentIpConfigurationSetup(); // Revert to the current configuration in the GUI
        return;
      }

      // IP settings are applied only on broadcast or LIVE builds, or on the Oasis hardware
      // platform.
      if (!Options.Options.IsBroadcastFamily && !Options.Options.IsLiveFamily && PriroraUtils.ProcessUtil.HardwarePlatform != PriroraUtils.HardwarePlatform.Oasis)
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "Cannot set IP settings: unable to identify family type");
        SendCurrentIpConfigurationSetup(); // Revert to the current configuration in the GUI

        return;
      }

      ConfigureAdapter(ipArgs, adapterConfig);
    }

    private bool IpSettingsStringsValid(IpSettingsValueEventArgs e)
    {
      // The address must pass the stricter adapter legality check, while the mask and gateway only
      // need to be well-formed IPv4 strings.
      return IpAddressUtils.IsLegalAdapterIpv4Address(e.IpAddress)
          && IpAddressUtils.ValidIpv4String(e.SubnetMask)
          && IpAddressUtils.ValidIpv4String(e.Gateway);
    }

    /// <summary>
    /// Returns false to reject the request. It rejects when a needed identifier is unknown or when
    /// the address falls in a blocked range. It accepts a request for the OCP primary adapter
    /// itself, any DHCP request, and any address that is not blocked.
    /// </summary>
    private bool ConfigurableLiveAdapterAddressIsValid(IpSettingsValueEventArgs e, AdapterConfig adapterConfig)
    {
      // do not allow OCP net to be changed to match other configured networks (SOLSA/USN/dante/client)
      AdapterConfig ocpPrimaryConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.OcpPrimary);
      // If no config exists for the adapter, the identifier chosen on the surface selection
      // control is used; without the LIVE selection controls it is null, so unavailable.
      string ocpPrimaryUniqueIdentifier = ocpPrimaryConfig == null ? m_selectedAdaptersUniqueIds?[NetAdapterId.OcpPrimary] : ocpPrimaryConfig.UniqueIdentifier;

      // An empty value is the dictionary's starting entry, so every request is rejected until the
      // selection control has reported an identifier.
      if (string.IsNullOrEmpty(ocpPrimaryUniqueIdentifier))
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "OcpPrimary unique identifier is not available");
        return false;
      }
      
      // If we're setting the OCP address, let subsequent rules apply
      if (String.Equals(e.UniqueAdapterIdentifier, ocpPrimaryUniqueIdentifier, StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }
      
      // If we're setting to DHCP, let subsequent rules apply
      if (e.Mode == AdapterAddressMode.Dhcp)
      {
        return true;
      }

      int lastIpAddressOctet = Int32.Parse(e.IpAddress.Substring(e.IpAddress.LastIndexOf('.') + 1));
      bool ipSubnetIsInInvalidRange = lastIpAddressOctet >= LIVE_INVALID_IP_RANGE_MIN && lastIpAddressOctet <= LIVE_INVALID_IP_RANGE_MAX;

      // Builds ".0/16" from the bounds, which is appended to each error message below.
      string invalidIpMessage = "." + LIVE_INVALID_IP_RANGE_MIN.ToString() + "/" + LIVE_INVALID_IP_RANGE_MAX.ToString();

      // Applies to every adapter other than the OCP primary. For example, an address with this
      // prefix ending in .10 has last octet 10 and is rejected, while one ending in .100 has last
      // octet 100 and passes this test.
      if (e.IpAddress.StartsWith("198.51.100.1") && ipSubnetIsInInvalidRange)
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "Cannot set IP settings to same IP subnet as OCP on adapter {0} ({1})", adapterConfig.ConnectionName, e);
        StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
          "Cannot set IP address of " + adapterConfig.ConnectionName +
          " adapter to within the OCP network (198.51.100.1" + invalidIpMessage + ")",
          MsgAssignerArgs.StatusMessageDuration.Short));
        return false;
      }

      // Check DantePrimary
      AdapterConfig danteConfigPrimary = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.DantePrimary);
      // Same fallback as for OCP: when there is no configuration, the identifier comes from the
      // selection control.
      string danteConfigUniqueIdentifierPrimary = danteConfigPrimary == null ? m_selectedAdaptersUniqueIds?[NetAdapterId.DantePrimary] : danteConfigPrimary.UniqueIdentifier;

      // Even a request for an unrelated adapter is rejected while the Dante primary identifier is
      // unknown.
      if (string.IsNullOrEmpty(danteConfigUniqueIdentifierPrimary))
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "DantePrimary unique identifier is not available");
        return false;
      }

      // The Dante primary prefix rule binds only the Dante primary adapter; other adapters may use
      // that prefix.
      if (String.Equals(e.UniqueAdapterIdentifier, danteConfigUniqueIdentifierPrimary, StringComparison.OrdinalIgnoreCase))
      {
        if (e.IpAddress.StartsWith(LIVE_DANTE_PRIMARY_INVALID_PREFIX) && ipSubnetIsInInvalidRange)
        {
          s_trace.TraceEvent(TraceEventType.Warning, 0, "Cannot set IP settings to same IP subnet as DantePrimary on adapter {0} ({1})", adapterConfig.ConnectionName, e);
          StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
            "Cannot set IP address of " + adapterConfig.ConnectionName +
            " adapter to within the Dante Primary network (" + LIVE_DANTE_PRIMARY_INVALID_PREFIX + invalidIpMessage + ")",
            MsgAssignerArgs.StatusMessageDuration.Short));
          return false;
        }
      }

      // Check DanteSecondary
      AdapterConfig danteConfigSecondary = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.DanteSecondary);
      // Same lookup and fallback as for the Dante primary adapter.
      string danteConfigUniqueIdentifierSecondary = danteConfigSecondary == null ? m_selectedAdaptersUniqueIds?[NetAdapterId.DanteSecondary] : danteConfigSecondary.UniqueIdentifier;

      // As above, an unknown identifier blocks every request that reaches this point.
      if (string.IsNullOrEmpty(danteConfigUniqueIdentifierSecondary))
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "DanteSecondary unique identifier is not available");
        return false;
      }

      if (String.Equals(e.UniqueAdapterIdentifier, danteConfigUniqueIdentifierSecondary, StringComparison.OrdinalIgnoreCase))
      {
        if (e.IpAddress.StartsWith(LIVE_DANTE_SECONDARY_INVALID_PREFIX) && ipSubnetIsInInvalidRange)
        {
          s_trace.TraceEvent(TraceEventType.Warning, 0, "Cannot set IP settings to same IP subnet as DanteSecondary on adapter {0} ({1})", adapterConfig.ConnectionName, e);
          StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
            "Cannot set IP address of " + adapterConfig.ConnectionName +
            " adapter to within the Dante Secondary network (" + LIVE_DANTE_SECONDARY_INVALID_PREFIX + invalidIpMessage + ")",
            MsgAssignerArgs.StatusMessageDuration.Short));
          return false;
        }
      }

      // No rule matched, so the request is allowed.
      return true;
    }

    private void AdapterConfigOnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
    {
      SendCurrentIpConfigurationSetup();
    }

    /// <summary>
    /// Hardware settings feed the link LEDs, so only the connection list is republished.
    /// </summary>
    private void AdapterConfigOnHwSettingsChanged(object sender, HwSettingsChangeEventArgs e)
    {
      SendCurrentConnectionSetup();
    }

    private void AdapterConfigOnSettingsChanged(object sender, IpSettingsChangeEventArgs e)
    {
      SendCurrentIpConfigurationSetup();
    }

    /// <summary>
    /// Rebuilding here drops the handlers from the old entries and subscribes to the current ones,
    /// so entries that have become available or unavailable are reflected.
    /// </summary>
    private void AdapterConfigOnAvailabilityChanged(object sender, AdapterAvailabilityEventArgs e)
    {
      CreateCurrentSetup();
      foreach (AdapterConfig config in m_adaptersConfiguration)
      {
        if (config != null && config.HasCriticalSettingsError)
        {
          // Calls the error handler directly. That handler also republishes the IP list, so the
          // list can be sent once per failing adapter and once more below.
          AdapterConfigOnAdapterSettingsError(this, config.LastOperatingSystemSettingsErrorStr);
        }
      }
      SendCurrentIpConfigurationSetup();
      SendCurrentConnectionSetup();
    }

    private void AdapterConfigOnAdapterSettingsError(object sender, string systemSettingError)
    {
      // Shows the operating system error, then republishes the IP list so the GUI shows the
      // settings actually in force.
      StatusBar.SendErrorMessage(new ErrorMsgEventArgs(systemSettingError, MsgAssignerArgs.StatusMessageDuration.Short));
      SendCurrentIpConfigurationSetup();
    }

    private void AdapterConfigOnUserSettingsError(object sender, string lastUISettingErrorStr)
    {
      // Same pattern for a rejected user setting: report the error, then revert the GUI to the
      // current values.
      StatusBar.SendErrorMessage(new ErrorMsgEventArgs(lastUISettingErrorStr, MsgAssignerArgs.StatusMessageDuration.Short));
      SendCurrentIpConfigurationSetup();
    }

    private void AdapterConfigOnIpSubnetIsClashingChange(object sender, TextValueEventArgs adapterUniqueValueArgs)
    {
      // TxtValue is read as the adapter's unique identifier; an unknown identifier does nothing.
      AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterUniqueValueArgs.TxtValue);
      if (adapterConfig != null)
      {
        if (adapterConfig.IpSubnetIsClashing)
        {
          StatusBar.SendErrorMessage(new ErrorMsgEventArgs(adapterConfig.IpSubnetClashErrorStr, MsgAssignerArgs.StatusMessageDuration.Short));
        }
        else
        {
          // Sent whenever the flag is cleared, so each clash is followed by a matching resolved
          // message.
          StatusBar.SendMessage(new StatusMsgEventArgs("Subnet clash now resolved for " + adapterConfig.ConnectionName + " adapter", MsgAssignerArgs.StatusMessageDuration.Short));
        }
        SendCurrentIpConfigurationSetup();
      }
    }

    /// <summary>
    /// Clears the list and its subscriptions, then refills it from the available identifiers. For
    /// each identifier it subscribes to the configuration's events, or stores null if no
    /// configuration exists.
    /// </summary>
    private void CreateCurrentSetup()
    {
      // in case of connected mode disconnection where UI changes previous configured instances doesn't apply
      // with a help of adapter configuration AdapterConfigOnAvailabilityChanged we should reload the adapters list
      // this will cause the remove and re-add of the event handlers
      AdapterEventsUnsubscribeAndClear();
      // Create the active configuration for each adapter
      foreach (string uniqueIdentifier in GetAvailableAdapters())
      {
        AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(uniqueIdentifier);
        if (adapterConfig != null)
        {
          s_trace.TraceEvent(TraceEventType.Verbose, 0, "CreateCurrentSetup: add valid adapter configuration for {0}", uniqueIdentifier);
          // This set of handlers must match the set removed in AdapterEventsUnsubscribeAndClear;
          // otherwise a rebuild would leave duplicate handlers that republish several times per
          // event.
          adapterConfig.AvailabilityChanged += AdapterConfigOnAvailabilityChanged;
          adapterConfig.IpSettingsChanged += AdapterConfigOnSettingsChanged;
          adapterConfig.IpAddressChanged += AdapterConfigOnIpAddressChanged;
          adapterConfig.HwSettingsChanged += AdapterConfigOnHwSettingsChanged;
          adapterConfig.UserSettingsError += AdapterConfigOnUserSettingsError;
          adapterConfig.AdapterSettingsError += AdapterConfigOnAdapterSettingsError;
          adapterConfig.IpSubnetIsClashingChange += AdapterConfigOnIpSubnetIsClashingChange;
          m_adaptersConfiguration.Add(adapterConfig);
        }
        else
        {
          s_trace.TraceEvent(TraceEventType.Warning, 0, "CreateCurrentSetup: adapter configuration for {0} is null", uniqueIdentifier);
          // The null placeholder keeps list positions aligned with the identifiers and yields
          // "Unknown" entries when the lists are published.
          m_adaptersConfiguration.Add(null);
        }
      }
    }

    private void SendCurrentConnectionSetup()
    {
      List<AdapterConnectionStatusLedValueEventArgs> list = new List<AdapterConnectionStatusLedValueEventArgs>();
      // The try wraps the whole loop, so an exception stops the loop and only the entries built so
      // far are sent.
      try
      {
        foreach (AdapterConfig adapterConfig in m_adaptersConfiguration)
        {
          AdapterConnectionStatusLedValueEventArgs connectionStatusValueEventArgs = new AdapterConnectionStatusLedValueEventArgs();

          if (adapterConfig != null)
          {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "SendCurrentConnectionSetup: sending configuration for {0}", adapterConfig.UniqueIdentifier);
            // The LED is on when the media is connected and off otherwise.
            connectionStatusValueEventArgs.SetLedValueEventArgs(adapterConfig.CurrentHwSettings.BoolMediaConnectionStatus ? LedValueEventArgs.On : LedValueEventArgs.Off);
            connectionStatusValueEventArgs.SetAdapterIdentifier(adapterConfig.UniqueIdentifier);
          }
          else
          {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "SendCurrentConnectionSetup: adapter configuration is null. Sending default AdapterConnectionStatusLedValueEventArgs");
            connectionStatusValueEventArgs.SetAdapterIdentifier("Unknown");
            connectionStatusValueEventArgs.SetLedValueEventArgs(LedValueEventArgs.Off);
          }
          list.Add(connectionStatusValueEventArgs);
        }
      }
      catch (Exception e)
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "SendCurrentConnectionSetup: {0}", e);
      }
      // Sent even after an exception, so the GUI always receives a list, possibly a partial one.
      m_adaptersConnectionStatusFunction.SendValue(list);
    }

    /// <summary>
    /// Unlike the connection list, each entry has its own try. An adapter whose properties throw is
    /// skipped by continue, so this list can be shorter than the connection list.
    /// </summary>
    private void SendCurrentIpConfigurationSetup()
    {
      List<IpSettingsValueEventArgs> list = new List<IpSettingsValueEventArgs>();
      foreach (AdapterConfig adapterConfig in m_adaptersConfiguration)
      {
        IpSettingsValueEventArgs ipSettingsValueEventArgs;
        if (adapterConfig != null)
        {
          try
          {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "SendCurrentIpConfigurationSetup: sending configuration for {0}", adapterConfig.UniqueIdentifier);
            // Mode is derived from DhcpMode; the error string carries any subnet clash text.
            ipSettingsValueEventArgs = new IpSettingsValueEventArgs
            {
              UniqueAdapterIdentifier = adapterConfig.UniqueIdentifier,
              ConnectionName = adapterConfig.ConnectionName,
              Mode = adapterConfig.DhcpMode ? AdapterAddressMode.Dhcp : AdapterAddressMode.Fixed,
              IpAddress = adapterConfig.IpAddress,
              SubnetMask = adapterConfig.SubNetmask,
              Gateway = adapterConfig.Gateway,
              ConfigurationErrorString = adapterConfig.IpSubnetClashErrorStr,
              ExternalConnectionOrder = adapterConfig.AdapterPcbOrder
            };
          }
          catch (Exception e)
          {
            s_trace.TraceEvent(TraceEventType.Error, 0, "SendCurrentIpConfigurationSetup: {0}", e);
            continue;
          }
        }
        else
        {
          // A placeholder entry lets the GUI show that hardware is missing at this position.
          ipSettingsValueEventArgs = new IpSettingsValueEventArgs
          {
            UniqueAdapterIdentifier = "Unknown",
            ConfigurationErrorString = "Hardware not found"
          };
          s_trace.TraceEvent(TraceEventType.Warning, 0, "SendCurrentIpConfigurationSetup: adapter configuration for is null. Sending default IpSettingsValueEventArgs");
        }
        list.Add(ipSettingsValueEventArgs);
      }
      m_adapterSettingsListFunction.SendValue(list);
    }

    /// <summary>
    /// Gets the available adapters from the SOLSA or embedded adapter hardware instance
    /// </summary>
    /// <returns>The unique identifiers of available adapters</returns>
    private List<string> GetAvailableAdapters()
    {
      // Stays empty when neither hardware source exists, which leaves the setup with no adapters.
      // SOLSA adapters take precedence when both sources are present.
      List<string> availableAdapters = new List<string>();
      if (Singleton<NetworkAdapters>.Instance.SolsaAdapters != null)
      {
        availableAdapters = Singleton<NetworkAdapters>.Instance.SolsaAdapters.AvailableAdaptersUniqueIdentifiers.ToList();
      }
      else if (Singleton<NetworkAdapters>.Instance.EmbeddedAdapters != null)
      {
        availableAdapters = Singleton<NetworkAdapters>.Instance.EmbeddedAdapters.AvailableAdaptersUniqueIdentifiers.ToList();
      }
      else
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "Unable to identify a valid adapter hardware instance");
      }
      return availableAdapters;
    }

    /// <summary>
    /// Cases: for DHCP requested on a fixed adapter, switch and return. For DHCP on an adapter
    /// already in DHCP, republish only. For a fixed request, apply any changed address or mask,
    /// switch a DHCP adapter to fixed, then apply a changed gateway. An unchanged fixed request
    /// makes no call at all.
    /// </summary>
    private void ConfigureAdapter(IpSettingsValueEventArgs args, AdapterConfig adapterConfig)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "ConfigureAdapter: Ip settings change attempt for " + adapterConfig.UniqueIdentifier + "(" + adapterConfig.ConnectionName + "). " + string.Format("Settings: Mode={0}", args.Mode) + ((args.Mode == AdapterAddressMode.Dhcp) ? "." : (", Ip Address=" + args.IpAddress + ", Mask=" + args.SubnetMask + ", Gateway=" + args.Gateway + ".")));
      if (args.Mode == AdapterAddressMode.Dhcp && !adapterConfig.DhcpMode)
      {
        adapterConfig.SetDhcpMode();
        return;
      }
      if (args.Mode == AdapterAddressMode.Fixed)
      {
        if (!object.Equals(args.IpAddress, adapterConfig.IpAddress) || !object.Equals(args.SubnetMask, adapterConfig.SubNetmask))
        {
          adapterConfig.SetFixedMode(IpAddressUtils.GetValidatedIpString(args.IpAddress, out _), IpAddressUtils.GetValidatedIpString(args.SubnetMask, out _), true);
        }
        else if (adapterConfig.DhcpMode)
        {
          // Address and mask match but the adapter is in DHCP, so only the mode is switched, with
          // null address and mask.
          adapterConfig.SetFixedMode(null, null, true);
        }
        // The gateway is checked separately, so a request changing both the address and the
        // gateway makes two calls.
        if (!object.Equals(args.Gateway, adapterConfig.Gateway))
        {
          adapterConfig.SetFixedGateway(args.Gateway, true);
          return;
        }
      }
      else
      {
        // Reached only for a DHCP request on an adapter already in DHCP; republishing restores the
        // GUI state.
        SendCurrentIpConfigurationSetup();
      }
    }

    /// <summary>
    /// Removes every handler added by CreateCurrentSetup, then empties the list; null placeholders
    /// have nothing to remove.
    /// </summary>
    private void AdapterEventsUnsubscribeAndClear()
    {
      foreach (AdapterConfig adapterConfig in m_adaptersConfiguration)
      {
        if (adapterConfig != null)
        {          
          s_trace.TraceEvent(TraceEventType.Verbose, 0, "AdapterEventsUnsubscribeAndClear. Clearing for {0}", adapterConfig.UniqueIdentifier);
          adapterConfig.AvailabilityChanged -= AdapterConfigOnAvailabilityChanged;
          adapterConfig.IpSettingsChanged -= AdapterConfigOnSettingsChanged;
          adapterConfig.IpAddressChanged -= AdapterConfigOnIpAddressChanged;
          adapterConfig.HwSettingsChanged -= AdapterConfigOnHwSettingsChanged;
          adapterConfig.UserSettingsError -= AdapterConfigOnUserSettingsError;
          adapterConfig.AdapterSettingsError -= AdapterConfigOnAdapterSettingsError;
          adapterConfig.IpSubnetIsClashingChange -= AdapterConfigOnIpSubnetIsClashingChange;
        }
        else
        {
          s_trace.TraceEvent(TraceEventType.Verbose, 0, "AdapterEventsUnsubscribeAndClear: null configuration");
        }
      }
      m_adaptersConfiguration.Clear();
    }

    /// <summary>
    /// Create non-saveable states for our LIVE network adapters selection controls
    /// </summary>
    private void CreateLiveAdapterSelectionChangeAssignerControls(NetworkSetup networkSetup)
    {
      // One selection control and one dictionary key are created per id in this order.
      NetAdapterId[] adapterPriorityOrder = NetAdapterIdUtils.GetAdapterPriorityOrder();

      for (int i = 0; i < adapterPriorityOrder.Length; i++)
      {
        NetAdapterId networkElement = adapterPriorityOrder[i];

        // Ids listed in networkSetup are placed on the surface; all others use the location that
        // the id itself provides.
        AssignerFunctionLocation location = networkSetup.NetAdapterIds.Contains(networkElement) ?
          AssignerFunctionLocation.Surface :
          networkElement.GetAssignerFunctionLocation();

        s_trace.TraceEvent(TraceEventType.Information, 0, "CreateLiveAdapterSelectionChangeAssignerControls: {0} AdapterSelection assigner control at {1}.", networkElement, location);

        // Dictionary.Add throws on a duplicate key, so the priority order must not repeat an id.
        // The empty value means the identifier is unavailable until the control reports one.
        m_selectedAdaptersUniqueIds.Add(networkElement, string.Empty);

        AutoEventAssignerControl adapterDisplayControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.NonSavable);

        // networkElement is declared inside the loop body, so each lambda captures its own id.
        adapterDisplayControl.DisplayChanged += (sender, e) => AdapterSelectionControlOnDisplayChanged(sender, e, networkElement);

        // Registered under the name "<id> AdapterSelection".
        Assigner.TheAssigner.AssignByName(adapterDisplayControl, networkElement + " AdapterSelection", AssignerRegularity.Regular, 0, 0, location);
      }
    }

    private void AdapterSelectionControlOnDisplayChanged(object sender, ValueEventArgs e, NetAdapterId id)
    {
      // Non-text arguments, or a null text value, store an empty string, which validation treats
      // as unavailable.
      m_selectedAdaptersUniqueIds[id] = (e as TextValueEventArgs)?.TxtValue ?? string.Empty;

      s_trace.TraceEvent(TraceEventType.Information, 0, "AdapterSelectionControlOnDisplayChanged for {0} with value {1}.",
                         id, m_selectedAdaptersUniqueIds[id]);
    }

    private void AdapterConfigurationChangeNotAllowedWarning(bool adapterConfigAllowed, bool ipSettingsStringsValid, AdapterConfig adapterConfig, IpSettingsValueEventArgs ipArgs)
    {
      // Falls back to the requested identifier when no configuration exists; the connection name
      // is then null.
      string adapterIdentifier = adapterConfig?.UniqueIdentifier ?? ipArgs.UniqueAdapterIdentifier;
      string connectionName = adapterConfig?.ConnectionName;
      // Defaults to true for a null config, so that case reports only "Adapter configuration not
      // allowed." and not a missing hardware reason.
      bool hardwareDetected = adapterConfig?.HardwareDetected ?? true;
      s_trace.TraceEvent(TraceEventType.Warning, 0,
        "Unable to change settings on adapter " + adapterIdentifier + "(" + connectionName + "). " +
        string.Format("Settings: Mode={0}", ipArgs.Mode) +
        ((ipArgs.Mode == AdapterAddressMode.Dhcp)
          ? "."
          : (", Ip Address=" + ipArgs.IpAddress +
             ", Mask=" + ipArgs.SubnetMask +
             ", Gateway=" + ipArgs.Gateway + ".")) +
        (adapterConfigAllowed ? string.Empty : " Adapter configuration not allowed.") +
        (ipSettingsStringsValid ? string.Empty : " Ip settings are invalid.") +
        (hardwareDetected ? string.Empty : " Hardware not detected.")
        );
      // The status bar gets a short message; the detailed reasons go only to the trace.
      StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
        "Could not complete an IP settings change on " + adapterIdentifier +
        "(" + connectionName + ") interface",
        MsgAssignerArgs.StatusMessageDuration.Short)
        );
    }
  }
}
