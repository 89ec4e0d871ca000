namespace Ixvevio.GevServer
{
    /// <summary>
    /// Provides triggers for frame grabbing or camera hardware in some functions.
    /// </summary> 
    public interface ICommandNode :
        INode
    {
        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets status of the command node value to one if the operation complete.
        /// Command completion should be requested immediately using Execute() but some cameras need some time.
        /// This method checks if a command was processed correctly.
        /// </summary>
        bool IsDone
        {
            // This may be false for a short time after Execute, while the camera processes the
            // command.
            get;
        }

        /// <summary>
        /// Execute Command nodes to process their commands.
        /// </summary>
        void Execute();

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the polling time in milliseconds which can be used from the consumer to update the Node.
        /// </summary>
        long PollingTime
        {
            // The polling time is in milliseconds.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the value of command synchronizing the node state when you set 1 will write the 1 to the node otherwise 0.
        /// </summary>
        Choice<IInteger, long> CommandValueConfig
        {
            // This is the integer written to the value target on Execute.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets value from an integer node e.g. hardware register associated with the command node state when command node access want to set 1 will write the integer value <see cref="CommandValueConfig"/> to the node otherwise 0.
        /// </summary>
        Choice<IInteger, long> ValueConfig
        {
            // This is the target that receives the command value, either a node or a constant.
            get;
            set;
        }
    }
}
