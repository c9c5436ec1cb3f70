using System;

namespace PelteRel.Rex.EventMessaging {
    /// <summary>
    /// Turns an enum member into an event ID of the form "Category.Name", using the enum type name
    /// as the category.
    /// </summary>
    public static class EventDefinitionEnumExtension
    {
        /// <summary>
        /// Get the event name as a string
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="enumVariable">The enum</param>
        /// <returns>The event name</returns>
        public static string GetEventName<T>(this T enumVariable)
        {
            Validate<T>(enumVariable);
            return enumVariable.ToString();
        }

        /// <summary>
        /// Get the event category as a string
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="enumVariable">The enum</param>
        /// <returns>The event category</returns>
        public static string GetEventCategory<T>(this T enumVariable)
        {
            Validate<T>(enumVariable);
            return enumVariable.GetType().Name;
        }

        /// <summary>
        /// Get the event ID as a string
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="enumVariable">The enum</param>
        /// <returns>The event ID</returns>
        public static string GetEventID<T>(this T enumVariable)
        {
            Validate<T>(enumVariable);
            return EventUtility.CreateEventID(enumVariable.GetEventCategory<T>(), enumVariable.GetEventName<T>());
        }

        /// <summary>
        /// Validates an enum for use as an event definition enum
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="enumVariable">The enum</param>
        private static void Validate<T>(T enumVariable)
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            // ReflectedType is the declaring class for a nested enum, so enums declared anywhere
            // else, including the template class, are rejected.
            if (enumVariable.GetType().ReflectedType != typeof(EventDefinitions))
            {
                throw new ArgumentException(enumVariable.GetType().Name + "." + enumVariable.ToString() + " must be defined in the \"EventDefinitions\" class");
            }

            if (typeof(T).GetCustomAttributes(typeof(EventDefinition), false).Length <= 0)
            {
                throw new ArgumentException("Enum must have \"EventDefinition\" Attribute");
            }
        }
    }
}
