namespace Rssdp
{
    /// <summary>
    /// Defines different types of devices related to network communication.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is primarily used to describe whether or not a network supports IPv4 or IPv6, but it may have other uses in the
    /// future.
    /// </para>
    /// </remarks>
    public enum DeviceNetworkType
    {
        /// <summary>
        /// The device uses the IP version 4 protocol, and is therefore only able to communicate using IPv4.
        /// </summary>
        IPv4 = 0,
        /// <summary>
        /// The device uses the IP version 6 protocol, and is therefore only able to communicate using IPv6.
        /// </summary>
        IPv6 = 1,

    }
}
