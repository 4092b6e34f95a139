namespace ViewProp.Properties
{
    /// <summary>
    /// Message texts of the program.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// {0} is the queue count, {1} the action of the dropped work item.
        /// </summary>
        public static string WorkItemEnqueueTimeout
        {
            get { return "Work item queue full ({0} items); {1} request dropped after waiting."; }
        }
    }
}
