namespace Ixvevio.GevServer
{
    using System;

    /// <summary>
    /// Represents the GenICam version of camera device.
    /// The 'Major.Minor.SubMinor' is the GenICam interface version of the camera device.
    /// This structure is a part of streaming channel structure.
    /// </summary>
    public struct GenICamVersion
    {
        /// <summary>
        /// A default struct skips the constructor and setters, so it holds 0.0.0, which passes the
        /// same checks.
        /// </summary>
        private short _major;
        private short _minor;
        private short _subMinor;

        /// <summary>
        /// Specifies the GenICam major version of devices.
        /// </summary>
        public short Major
        {
            get
            {
                return _major;
            }
            set
            {
                // Zero is allowed despite the message wording; only negative numbers are rejected.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", value, "Major version number must be larger than 0");
                _major = value;
            }
        }

        /// <summary>
        /// Specifies the GenICam minor version of devices.
        /// </summary>
        public short Minor
        {
            get
            {
                return _minor;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", value, "Minor version number must be larger than 0");
                _minor = value;
            }
        }

        /// <summary>
        /// Specifies the GenICam sub-minor version of devices.
        /// </summary>
        public short SubMinor
        {
            get
            {
                return _subMinor;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", value, "Sub-minor version number must be larger than 0");
                _subMinor = value;
            }
        }

        /// <summary>
        /// Constructs object with major, minor and sub-minor version of GenICam.
        /// </summary>
        /// <param name="major">Major GenICam version number</param>
        /// <param name="minor">Minor GenICam version number</param>
        /// <param name="subMinor">SubMinor GenICam version number</param>
        public GenICamVersion(short major, short minor, short subMinor)
        {
            // The checks run before any field is set, so a rejected call never leaves a partly
            // filled version.
            if (major < 0)
                throw new ArgumentOutOfRangeException("major", major, "Major version number must be larger than 0");
            if (minor < 0)
                throw new ArgumentOutOfRangeException("minor", minor, "Minor version number must be larger than 0");
            if (subMinor < 0)
                throw new ArgumentOutOfRangeException("subMinor", subMinor, "Sub-minor version number must be larger than 0");
            _major = major;
            _minor = minor;
            _subMinor = subMinor;
        }

        /// <hidden/>
        public override string ToString()
        {
            // Formats as Major.Minor.SubMinor with no padding, e.g. 3.1.0.
            return Major.ToString() + '.' + Minor.ToString() + '.' + SubMinor.ToString();
        }
    }
}
