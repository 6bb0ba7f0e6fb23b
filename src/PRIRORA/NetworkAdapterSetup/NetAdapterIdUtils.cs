/*
 * Gives each network adapter ID a priority order and an assigner function location. Broadcast
 * family builds use the broadcast tables and all others use the Live tables. An adapter's
 * higher-priority IDs are those that come before it in the chosen order.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
    public static class NetAdapterIdUtils
    {
        /// <summary>
        /// The order runs from highest to lowest priority; Live builds have no B or G adapter.
        /// </summary>
        private static readonly NetAdapterId[] s_liveAdapterPriorities = new[]
        {
            NetAdapterId.A,
            NetAdapterId.C,
            NetAdapterId.D,
            NetAdapterId.F
        };

        private static readonly NetAdapterId[] s_broadcastAdapterPriorities = new[]
        {
            NetAdapterId.A,
            NetAdapterId.B,
            NetAdapterId.C,
            NetAdapterId.D,
            NetAdapterId.F,
            NetAdapterId.G
        };

        /// <summary>
        /// F is the only remote adapter in both families.
        /// </summary>
        private static readonly Dictionary<NetAdapterId, AssignerFunctionLocation> s_liveAdapterFuncLocations =
            new Dictionary<NetAdapterId, AssignerFunctionLocation>
            {
                {NetAdapterId.A, AssignerFunctionLocation.Resident},
                {NetAdapterId.C, AssignerFunctionLocation.Resident},
                {NetAdapterId.D, AssignerFunctionLocation.Resident},
                {NetAdapterId.F, AssignerFunctionLocation.Remote}
            };

        private static readonly Dictionary<NetAdapterId, AssignerFunctionLocation> s_broadcastAdapterFuncLocations =
            new Dictionary<NetAdapterId, AssignerFunctionLocation>
            {
                {NetAdapterId.A, AssignerFunctionLocation.Resident},
                {NetAdapterId.B, AssignerFunctionLocation.Resident},
                {NetAdapterId.C, AssignerFunctionLocation.Resident},
                {NetAdapterId.D, AssignerFunctionLocation.Resident},
                {NetAdapterId.F, AssignerFunctionLocation.Remote},
                {NetAdapterId.G, AssignerFunctionLocation.Resident}
            };

        /// <summary>
        /// An ID missing from the chosen table throws KeyNotFoundException, for example B in a Live
        /// build.
        /// </summary>
        public static AssignerFunctionLocation GetAssignerFunctionLocation(this NetAdapterId id)
        {
            return Options.Options.IsBroadcastFamily ? s_broadcastAdapterFuncLocations[id] : s_liveAdapterFuncLocations[id];
        }

        public static NetAdapterId[] GetAdapterPriorityOrder()
        {
            return Options.Options.IsBroadcastFamily ? s_broadcastAdapterPriorities : s_liveAdapterPriorities;
        }

        /// <summary>
        /// Iterator method: the Contains check and its exception run on first enumeration, not at
        /// the call. For example, C in a Broadcast build yields A and B, and A yields nothing.
        /// </summary>
        public static IEnumerable<NetAdapterId> GetHigherPriorityAdapterIds(NetAdapterId thisId)
        {
            var priorities = GetAdapterPriorityOrder();
            if(!priorities.Contains(thisId))
                throw new System.InvalidOperationException("This adapter ID is not in a priority order");
            
            foreach (var id in priorities)
            {
                if (id == thisId)
                    break; //once we reach this id, return what we have so far
                yield return id;
            }

        }
    }
}
