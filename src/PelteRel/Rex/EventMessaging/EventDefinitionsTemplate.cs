namespace PelteRel.Rex.EventMessaging
{
    /// <summary>
    /// Used to setup your events, make a class for each event category,
    /// Make sure to mark each event cateogry with the EventDefinition attribute
    /// </summary>
    public class EventDefinitionsTemplate
    {
        /// <summary>
        /// Example enum for category, messaging system events
        /// </summary>
        [EventDefinition]
        public enum MessageEvents
        {
            /// <summary>
            /// IDs use member names, so reordering is harmless but renaming changes the event ID.
            /// </summary>
            statusOne,
            statusThree,
            statusTwo,
        }


        /// <summary>
        /// Example enum for category, user interface events
        /// </summary>
        [EventDefinition]
        public enum UIEvents
        {
            OnButtonPressed,
            OnToggleChanged,
            OnValueChanged
        }
    }
}
