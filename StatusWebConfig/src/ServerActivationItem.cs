using ActivationFlags = SPILicenseLib.SPILicense.Activations_Flags;
using SPIBase = LandaRia.SPIBase;

namespace StatusWebConfig
{
    /// <summary>One row of the licence grid: a licensed or requesting machine of a product, and the user's ticks.</summary>
    public class ServerActivationItem
    {
        public SPIBase.ProductIds ProductId { get; set; }
        public string Key { get; set; }
        public string ComputerName { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public bool FromPrimaryLicense { get; set; }
        public ActivationFlags ActivationFlags { get; set; }
        public bool IsActivated { get; set; }
        public string ExpirationString { get; set; }
        public string DaysRemaining { get; set; }
        public string BytesRemaining { get; set; }
        /// <summary>Only a machine not yet activated can be ticked for activation.</summary>
        public bool AllowActivate => !IsActivated;
        public bool RequestActivation { get; set; }
        public bool RequestDeactivation { get; set; }
    }
}
