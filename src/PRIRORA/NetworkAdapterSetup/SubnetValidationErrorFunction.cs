using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkAdapterSetup
{
    /// <summary>
    /// This class specifically deals with displaying any error relating to the adapter not returning a valid subnet mask.
    /// </summary>
    public class SubnetValidationErrorFunction : AssignerFunction
    {
        /// <summary>
        /// Holds at most one validation source at a time so the LED follows a single adapter.
        /// </summary>
        AdapterSubnetValidation m_adapterSubnetValidation;

        /// <summary>
        /// Named per adapter, read-only from the surface, with the LED starting off.
        /// </summary>
        public SubnetValidationErrorFunction(NetAdapterId id) :
            base($"{id.ToString()}.SubnetValidationErrorStatus",
                AssignerRegularity.Continuous,
                0,
                0,
                DisplayAs.Unsigned,
                LedValueEventArgs.Off,
                InputValidity.ReadOnly,
                OutputValidity.Normal,
                DisplayUnits.Integer,
                LedColourType.Green,
                true)
        {
        }

        public void AssignAdapterSubnetValidationInstance(AdapterSubnetValidation adapterSubnetValidation)
        {
            // Unsubscribes the previous source first, or its clash events would keep driving this
            // LED.
            if (m_adapterSubnetValidation != null)
            {
                m_adapterSubnetValidation.IpSubnetIsClashingChange -= OnIpSubnetIsClashingChange;
                m_adapterSubnetValidation = null;
            }

            // The argument must not be null, since the subscription below dereferences it.
            m_adapterSubnetValidation = adapterSubnetValidation;

            // When candidate IP gets subnet clashing, we need to display the fact, and stop consuming commands
            m_adapterSubnetValidation.IpSubnetIsClashingChange += OnIpSubnetIsClashingChange;
        }

        void OnIpSubnetIsClashingChange(object sender, TextValueEventArgs eventArgs)
        {
            // Reads the current clash flag rather than the event text, so the LED is on only while
            // the clash persists.
            SendToDisplays(m_adapterSubnetValidation.IpSubnetIsClashing ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Left empty because the function is read-only and accepts no input.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
