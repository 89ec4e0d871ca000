namespace Ixvevio.GevServer
{
    /// <summary>
    /// Contains information about the access mode of the node on a device.
    /// </summary>
    public enum AccessMode :
        int
    {
        /// <summary>
        /// Indicates that the access mode of a node is not available.
        /// </summary>
        None = -1,

        /// <summary>
        /// Indicates the read and write allowed.
        /// </summary>
        RW,

        /// <summary>
        /// Indicates the read only allowed.
        /// </summary>
        RO,

        /// <summary>
        /// Indicates the write only allowed.
        /// </summary>
        WO,
    }

}
