/*
 * Runs subnet-clash validation for one adapter against every adapter of higher priority, and only
 * on embedded network hardware. It listens to this adapter's own "AdapterSelection" function. For
 * each higher-priority adapter it also listens to that adapter's selection and to its
 * "AdaptersList" of IP settings. An own-selection change rebuilds the AdapterSubnetValidation and
 * rechecks all dependencies. A dependency's selection is only stored, and an IP list only
 * refreshes a cache keyed by unique adapter identifier. CheckSubnetValidity joins the two: it
 * takes the dependency's selected name, looks up the cached settings and builds an IpSettings for
 * the validation object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
    public class AdapterSubnetValidationInformation
    {
        public string ConfigurationErrorString
        {
            get;
            set;
        }

        public string IpAddress
        {
            get;
            set;
        }

        public string SubnetMask
        {
            get;
            set;
        }
    }

    public class IpSubnetValidationSetup
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "IpSubnetValidationSetup", SourceLevels.Information);
        private AdapterSubnetValidation m_subnetValidation;
        private SubnetValidationErrorFunction m_subnetValidationErrorFunction;
        private readonly AdapterSubnetValidationAssignerFunction m_adapterSnvAssignerFunction;
        private readonly NetAdapterId m_netAdapterId;

        /// <summary>
        /// Maps each higher-priority adapter ID to its currently selected adapter's unique
        /// identifier; the value is empty until a selection arrives.
        /// </summary>
        private readonly Dictionary<NetAdapterId, string> m_dependencies = new Dictionary<NetAdapterId, string>();
        /// <summary>
        /// Settings from every received adapters list, keyed by unique adapter identifier. Entries
        /// are overwritten but never removed.
        /// </summary>
        private readonly Dictionary<string, AdapterSubnetValidationInformation> m_latestNetworkAdaptersInfo
            = new Dictionary<string, AdapterSubnetValidationInformation>();

        public IpSubnetValidationSetup(NetAdapterId id, AdapterSubnetValidationAssignerFunction adapterSnvAssignerFunction)
        {
            // Returning here registers no listeners, so this instance stays inert.
            if (!TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Subnet validation is active only for embedded hardware.");
                return;
            }

            m_netAdapterId = id;
            m_adapterSnvAssignerFunction = adapterSnvAssignerFunction;
            var assignerFunctionLocation = NetAdapterIdUtils.GetAssignerFunctionLocation(m_netAdapterId);

            var control = new AutoEventAssignerControl("Automatic", AssignerRegularity.R, 0, 0);
            control.DisplayChanged += (sender, e) => AdapterSelectionControlOnDisplayChanged(sender, e, m_netAdapterId);
            Assigner.TheAssigner.AssignByName(control, m_netAdapterId + " AdapterSelection",
                AssignerRegularity.C, 0, 0, assignerFunctionLocation);

            // In a Live build, adapter D yields A then C, and adapter A yields none. An ID outside
            // the order throws on enumeration, which happens in Any(), not in the call itself.
            var priorityAdapterIds = NetAdapterIdUtils.GetHigherPriorityAdapterIds(m_netAdapterId);
            // When there are no dependencies, only the own-selection listener exists; it can still
            // build the validation objects, but nothing is checked against it.
            if(priorityAdapterIds == null || !priorityAdapterIds.Any())
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "{0} adapter cannot be used for subnet validation.", m_netAdapterId);
                return;
            }

            priorityAdapterIds.ForEach((NetAdapterId priorityAdapterId) =>
            {
                // Each ID occurs once in the priority order, so Add cannot meet a duplicate. The
                // empty value makes CheckSubnetValidity skip this adapter until its selection is
                // known.
                m_dependencies.Add(priorityAdapterId, string.Empty);

                // for dependency - adapter selection
                const string adaptersListName = "AdaptersList";
                var controlSelection = new AutoEventAssignerControl("Automatic", AssignerRegularity.R, 0, 0);
                controlSelection.DisplayChanged += (sender, e) =>
                    AdapterSelectionControlOnDisplayChanged(sender, e, priorityAdapterId);

                Assigner.TheAssigner.AssignByName(controlSelection, priorityAdapterId + " AdapterSelection",
                    AssignerRegularity.C, 0, 0, NetAdapterIdUtils.GetAssignerFunctionLocation(priorityAdapterId));

                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} as dependency of {1} is now listening to {2} on {3}.",
                    priorityAdapterId, m_netAdapterId, priorityAdapterId + " AdapterSelection",
                    NetAdapterIdUtils.GetAssignerFunctionLocation(priorityAdapterId));

                // for dependency - adapter configuration
                var controlConfig = new AutoEventAssignerControl("Automatic", AssignerRegularity.R, 0, 0);
                controlConfig.DisplayChanged += (sender, e) =>
                    AdapterConfigurationControlOnDisplayChanged(sender, e, priorityAdapterId);

                // The IP settings list is read from the dependency's own function location, so a
                // Remote adapter is read remotely.
                Assigner.TheAssigner.AssignByName(controlConfig, adaptersListName, AssignerRegularity.C, 0, 0,
                    NetAdapterIdUtils.GetAssignerFunctionLocation(priorityAdapterId));

                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} as dependency of {1} is now listening to {2} on {3}.",
                    priorityAdapterId, m_netAdapterId, adaptersListName,
                    NetAdapterIdUtils.GetAssignerFunctionLocation(priorityAdapterId));
            });
        }

        /// <summary>
        /// id is captured per listener; it tells an own-selection change apart from a dependency's.
        /// A value that is not text is treated as an empty name.
        /// </summary>
        private void AdapterSelectionControlOnDisplayChanged(object sender, ValueEventArgs e, NetAdapterId id)
        {
            var adapterName = (e as TextValueEventArgs)?.TxtValue ?? string.Empty;

            if (id == m_netAdapterId)
            {
                // Discarding the old instance forces UpdateSubnetValidationFunction to build a new
                // one for the newly selected adapter.
                m_subnetValidation = null;
                UpdateSubnetValidationFunction(adapterName);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} as dependency of {1} is now updated with {2} in the list.",
                    id, m_netAdapterId, adapterName);

                // Only records the name; the check runs on this dependency's next IP list update
                // or on the next own-selection change.
                m_dependencies[id] = adapterName;
            }
        }

        private void UpdateSubnetValidationFunction(string adapterUniqueIdentifier)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "UpdateSubnetValidationFunction invoked for {0}",
                m_netAdapterId);

            if (m_subnetValidation == null)
            {
                m_subnetValidation = new AdapterSubnetValidation(m_netAdapterId);
            }

            if (m_subnetValidationErrorFunction == null)
            {
                // Created once and reused; each new validation instance is attached to it.
                m_subnetValidationErrorFunction = new SubnetValidationErrorFunction(m_netAdapterId);
            }

            // If the configuration cannot be applied, wiring and checks stop here. The new
            // instance stays in m_subnetValidation, though, so later IP list updates still reach
            // it.
            if (!m_subnetValidation.UpdateAdapterConfiguration(adapterUniqueIdentifier)) return;

            m_subnetValidationErrorFunction.AssignAdapterSubnetValidationInstance(m_subnetValidation);
            m_adapterSnvAssignerFunction.AssignAdapterSubnetValidationSetup(m_subnetValidation);

            // A new own adapter must be checked again against every dependency's last known
            // settings.
            m_dependencies.ForEach(adapterDpd => CheckSubnetValidity(adapterDpd.Key));
        }

        private void AdapterConfigurationControlOnDisplayChanged(object sender, ValueEventArgs e, NetAdapterId id)
        {
            var ipSettingsEventArgs = e as IpSettingsListValueEventArgs;
            if (ipSettingsEventArgs == null)
            {
                return;
            }

            // Every adapter in the list is cached, not just the dependency's selected one, so a
            // later selection change can find its settings.
            ipSettingsEventArgs.AdapterSettingsData.ForEach(arg =>
            {
                var adapterInformation = new AdapterSubnetValidationInformation
                {
                    ConfigurationErrorString = arg.ConfigurationErrorString,
                    IpAddress = arg.IpAddress,
                    SubnetMask = arg.SubnetMask
                };

                if (m_latestNetworkAdaptersInfo.ContainsKey(arg.UniqueAdapterIdentifier))
                {
                    m_latestNetworkAdaptersInfo[arg.UniqueAdapterIdentifier] = adapterInformation;
                }
                else
                {
                    m_latestNetworkAdaptersInfo.Add(arg.UniqueAdapterIdentifier, adapterInformation);
                }
            });

            // Only the dependency whose list arrived is rechecked.
            CheckSubnetValidity(id);
        }

        private void CheckSubnetValidity(NetAdapterId id)
        {
            // Happens when a dependency's IP list arrives before this adapter's first selection.
            if (m_subnetValidation == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "{0} subnet validation function is not defined", m_netAdapterId);
                return;
            }

            // Both callers pass a dependency ID, so this key always exists.
            var adapterName = m_dependencies[id];
            if (string.IsNullOrEmpty(adapterName))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} adapter dependency: {1} adapter selection is not available.",
                    m_subnetValidation.Id, id);
                return;
            }

            AdapterSubnetValidationInformation adapterSettings;
            if (!m_latestNetworkAdaptersInfo.TryGetValue(adapterName, out adapterSettings))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} adapter dependency: {1} adapter configuration is null.",
                    m_subnetValidation.Id, id);
                return;
            }

            var ipAddress = adapterSettings.IpAddress;
            var ipSettings = new IpSettings(ipAddress)
            {
                NetMask = adapterSettings.SubnetMask,
                IpEnabled = !ipAddress.Equals("0.0.0.0")
            };

            m_subnetValidation.PriorityAdapterIpSettingsChanged(adapterName, id, ipSettings);
        }
    }
}
