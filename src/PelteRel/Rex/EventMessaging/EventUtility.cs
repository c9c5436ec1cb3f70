namespace PelteRel.Rex.EventMessaging
{
    /// <summary>
    /// Utility class for the Event Messaging system
    /// </summary>
    public static class EventUtility
    {
        /// <summary>
        /// Creates and Event ID of the form [CATEGORY].[NAME]
        /// </summary>
        public static string CreateEventID(string category, string name)
        {
            // Example: category "LoginEvents" and name "ButtonLogin" give
            // "LoginEvents.ButtonLogin"; a dot in either part makes IDs ambiguous.
            return category + "." + name;
        }
    }
}
