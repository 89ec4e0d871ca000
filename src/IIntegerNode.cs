namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines a GenICam Integer Node for the Server.
    /// </summary>
    public interface IIntegerNode :
        IInteger,
        ISelectorNode
    {
        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Maximum value of the node.<br/>
        /// The integer value passed will be checked by some rules. The value can also be read from an
        /// external source, for example a static register.
        /// Setting the value can also influence other parameters such as limits in the integer nodes. For example, range <see cref="MaxValue" /> for filter VALUE <see cref="Value" />.
        /// An external integer node which is in a valid state before (VALUE unchanged) could already be incompatible.
        /// This also results for example from the change of cached integer values in the filter, in the case of a <see>GenICamServer</see> without internal caching.
        /// Setting integer configuration, can also cause the values of other nodes change. For example, there may be repercussions in the configuration of a nodes by a <see cref="ISelectorNode"/>
        /// or more complex scenarios such as <see cref="IRegisterNode.InvalidatorNodes"/>. Issues of such as value changes have to be taken into consideration by the user in the application.
        /// </summary>
        Choice<IInteger, long> MaxConfig
        {
            // A node reference makes the maximum follow that node. A constant fixes it.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Minimum value of the node.<br/>
        /// The integer value passed will be checked by some rules. The value can also be read from an external source,
        /// for example a static register.
        /// Setting the value can also influence other parameters such as limits in the integer nodes.
        /// For example, range VALUE <see cref="Value" /> for filter MIN <see cref="MinValue" />.
        /// An external integer node which is in a valid state before (<see cref="MinValue"/> unchanged) could already be incompatible.
        /// This also results for example from the change of cached integer values in the filter, in the case of a <see cref="GevServer"/> without internal caching.
        /// Setting integer configuration, can also cause the values of other nodes change. For example, there may be repercussions in the configuration of a nodes by a <see cref="ISelectorNode"/>
        /// or more complex scenarios such as <see cref="IRegisterNode.InvalidatorNodes"/>. Issues of such as value changes have to be taken into consideration by the user in the application.
        /// </summary>
        Choice<IInteger, long> MinConfig
        {
            // A node reference makes the minimum follow that node. A constant fixes it.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Increment value of the node.<br/>
        /// The integer value passed will be checked by some rules. The value can also be read from an external source,
        /// for example a static register.
        /// Setting the value can also influence other parameters such as limits in the integer nodes.
        /// For example, range VALUE <see cref="Value" /> for filter INC <see cref="Increment" />.
        /// An external integer node which is in a valid state before (VALUE unchanged) could already be incompatible.
        /// This also results for example from the change of cached integer values in the filter, in the case of a <see cref="GevServer"/> without internal caching.
        /// Setting integer configuration, can also cause the values of other nodes change. For example, there may be repercussions in the configuration of a nodes by a <see cref="ISelectorNode"/>
        /// or more complex scenarios such as <see cref="IRegisterNode.InvalidatorNodes"/>. Issues of such as value changes have to be taken into consideration by the user in the application.
        /// </summary>
        Choice<IInteger, long> IncrementConfig
        {
            // A node reference makes the step follow that node. A constant fixes it.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Value from an integer node.<br/>
        /// The integer value passed will be checked by some rules.
        /// The value can also be read from an external source, for example a static register. Setting the value can
        /// also influence other parameters such as limits in the integer nodes. For example, range VALUE <see cref="ValueConfig" /> for filter VALUE <see cref="Value" />.
        /// An external integer node which is in a valid state before (VALUE unchanged) could already be incompatible.
        /// This also results for example from the change of cached integer values in the filter, in the case of a <see cref="GevServer"/> without internal caching.
        /// Setting integer configuration, can also cause the values of other nodes change. For example, there may be repercussions in the configuration of a nodes by a <see cref="ISelectorNode"/>
        /// or more complex scenarios such as <see cref="IRegisterNode.InvalidatorNodes"/>. Issues of such as value changes have to be taken into consideration by the user in the application.
        /// </summary>
        Choice<IInteger, long> ValueConfig
        {
            // Changing this can invalidate the values of selector-dependent or invalidated nodes.
            get;
            set;
        }
    }
}
