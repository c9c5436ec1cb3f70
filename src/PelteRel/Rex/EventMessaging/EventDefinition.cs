using System;

namespace PelteRel.Rex.EventMessaging {
    /// <summary>
    /// Used in working with the EventMessaging system
    /// Marks an enum as a usable event category
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, Inherited = false)]
    public class EventDefinition : Attribute
    {

    }
}
