namespace WelteRex.Device
{
    /// <summary>
    /// Specifies available communication types for one TTDevice.
    /// </summary>
    public enum TTCommunicationType : int
    {
        /// <summary>
        /// Member order fixes the int values, RS232 being 0.
        /// </summary>
        RS232,
        MODEM,
        USB,
        TCP
    }
}
