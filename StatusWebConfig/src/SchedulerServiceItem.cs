using SPIComServiceSetLib;

namespace StatusWebConfig
{
    /// <summary>A scheduler (or MFT hub) service the tool knows, reached through its service channel.</summary>
    internal class SchedulerServiceItem
    {
        internal SchedulerServiceItem(ComServiceItem ComService) { this.ComService = ComService; }
        internal ComServiceItem ComService { get; }
    }
}
