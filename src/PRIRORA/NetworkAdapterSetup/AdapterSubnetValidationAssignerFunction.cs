/*
 * An output-only assigner function named "<id>.SubnetValidationInfo". Whenever the attached subnet
 * validation reports a clash change, it sends that object's current clash state and message to
 * displays; input from controls is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;

namespace PRIRORA.NetworkAdapterSetup
{
    public class AdapterSubnetValidationAssignerFunction : AssignerFunction
    {
        public AdapterSubnetValidationAssignerFunction(NetAdapterId adapterId)
            : base(adapterId + ".SubnetValidationInfo", AssignerRegularity.C, 0, 0,
                  DisplayAs.Text, new SubnetValidationValueEventArgs(), InputValidity.Ascii,
                  OutputValidity.AsIs, DisplayUnits.UnsignedInteger, LedColourType.Red, true)
        {
        }

        /// <summary>
        /// The handler is moved from the old validation object to the new one, so a replaced
        /// instance can no longer push stale results. Passing null throws when subscribing.
        /// </summary>
        public void AssignAdapterSubnetValidationSetup(AdapterSubnetValidation adapterSubnetValidation)
        {
            if (m_adapterSubnetValidation != null)
            {
                m_adapterSubnetValidation.IpSubnetIsClashingChange -= OnIpSubnetIsClashingChange;
            }

            m_adapterSubnetValidation = adapterSubnetValidation;
            m_adapterSubnetValidation.IpSubnetIsClashingChange += OnIpSubnetIsClashingChange;
        }

        private void OnIpSubnetIsClashingChange(object sender, TextValueEventArgs eventArgs)
        {
            SendToDisplays(new SubnetValidationValueEventArgs
            {
                SubnetIsClashing = m_adapterSubnetValidation.SubnetValidationState,
                SubnetClashErrorStr = m_adapterSubnetValidation.SubnetValidationMessage
            });
        }

        /// <summary>
        /// Left empty so that controls cannot set this function's value.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        private AdapterSubnetValidation m_adapterSubnetValidation;
    }
}
