using System;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Contains information about the camera visibility.
    /// </summary>
    public enum Visibility :
        int
    {
        /// <summary>
        /// Not copied from cvGenAPI description xml.
        /// </summary>
        Invisible = -1,

        /// <summary>
        /// Any layer.
        /// </summary>
        Beginner = 0,

        /// <summary>
        /// Advanced users.
        /// </summary>
        Expert = 1,

        /// <summary>
        /// Internal use only.
        /// </summary>
        Guru = 2,
    }

    /// <summary>
    /// Contains information about the node in which domain the node shall be present.
    /// </summary>
    public enum Namespace
    {
        /// <summary>
        /// Indicates standard features that comprise all features that are defined by the Standard Feature Naming Convention.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Indicates custom features that can be defined by device manufactures as defined in GenICam Standard Features Naming Convention.
        /// </summary>
        Custom = 1,

        /// <summary>
        /// Indicates private features that are for internal usage only. The camera device shall not present any register in this domain to the GigE user.
        /// </summary>
        Private = 2
    }

    /// <summary>
    /// Contains information about cache mode of the node on a device.
    /// </summary>
    public enum CachingMode:
        int
    {
        /// <summary>
        /// No readout cache. The feature provides the value to the GenICam extension interface upon each request. Upon a write operation the value is written to the camera device.
        /// </summary>
        NoCache = 0,

        /// <summary>
        /// Readout cache and write-through cache. When written, the value is written to the transport layer interface and to the cache in one call. Upon a read operation the cached value is returned if it is valid. If the cache is not valid the value is read from the transport layer interface and stored in the cache.
        /// </summary>
        WriteThrough = 1,

        /// <summary>
        /// Readout cache and write-around cache. When written, the value is written to the transport layer interface but not into the local cache. Upon a read operation the cached value is returned if it is valid. If the cache is not valid the value is read from the transport layer interface and stored in the cache.
        /// </summary>
        WriteAround = 2
    }

    /// <summary>
    /// Contains information about acquisition mode of the node on a device.
    /// </summary>
    public enum AcquisitionMode :
        int
    {
        /// <summary>
        /// Acquisition mode is undefined for this camera device.
        /// </summary>
        None = -1,

        /// <summary>
        /// Acquisition mode automatic.
        /// </summary>
        Automatic,

        /// <summary>
        /// Acquisition mode manual.
        /// </summary>
        Manual,
    }

    /// <summary>
    /// Contains information about numerical representation of the node on a device.
    /// </summary>
    public enum NumberRepresentation :
        int
    {
        /// <summary>
        /// The value is plain value.
        /// </summary>
        None = -1,

        /// <summary>
        /// The value is linear.
        /// </summary>
        Linear,

        /// <summary>
        /// The value is logarithmic.
        /// </summary>
        Logarithmic,

        /// <summary>
        /// The value is boolean.
        /// </summary>
        Boolean,

        /// <summary>
        /// The value is pure number.
        /// </summary>
        PureNumber,

        /// <summary>
        /// The value is hexa-decimal.
        /// </summary>
        HexNumber,
    }
}
