namespace LEDBarLibrary.LEDRemote
{
    public class LEDRemoteFactory
    {
        /// <summary>
        /// The remote is offered only where this PC has an LED bar of either kind.
        /// </summary>
        public static bool CheckModelSupported()
        {
            return LEDUtil.IsSupport() || LEDUtil.IsSupportMCU();
        }
    }
}
