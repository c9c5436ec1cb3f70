using System.Collections.Generic;
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using UnityEngine;

namespace PelteRel.Rex.EventMessaging
{
    /// <summary>
    /// The Event Mapper
    /// </summary>
    public class EventMapper
    {
        /// <summary>
        /// Represents a category, and its events
        /// </summary>
        public class EventMapping
        {
            /// <summary>
            /// Sets up an EventMapping
            /// </summary>
            /// <param name="category">Name of the category</param>
            /// <param name="events">Name of the Event(s)</param>
            public EventMapping(string category, List<string> events)
            {
                Category = category;
                Events = events;
            }

            /// <summary>
            /// Name of the category
            /// </summary>
            public string Category { get; private set; }
            /// <summary>
            /// Name of the Event(s)
            /// </summary>
            public List<string> Events { get; private set; }

            public override string ToString()
            {
                string result = Category + ":\n";
                foreach (var e in Events)
                {
                    result += "\t" + e + "\n";
                }
                return result;
            }
        }

        /// <summary>
        /// Built once in the static constructor from EventDefinitions by reflection; it lists
        /// category and member names only.
        /// </summary>
        private static readonly List<EventMapping> eventMappings;

        static EventMapper()
        {
            eventMappings = CreateEventMappigns();
        }

        /// <summary>
        /// Prints all event mappings
        /// </summary>
        /// <returns>String representing all event mappings</returns>
        public static string Print()
        {
            string str = string.Empty;
            foreach (var eventMapping in EventMappings)
            {
                str += eventMapping.ToString();
            }
            return str;
        }

        /// <summary>
        /// Returns a List of event mappings
        /// </summary>
        /// <returns>ReadOnlyCollection of EventMapping</returns>
        public static ReadOnlyCollection<EventMapping> EventMappings
        {
            get
            {
                return eventMappings.AsReadOnly();
            }
            // The empty setter makes assignments do nothing; the list is only exposed read-only.
            private set { }
        }

        private static List<EventMapping> CreateEventMappigns()
        {
            List<EventMapping> result = new List<EventMapping>();

            var eventCategories = typeof(EventDefinitions).GetNestedTypes();

            foreach (var e in eventCategories)
            {
                // Nested types without the attribute are logged as errors and left out rather than
                // stopping the build of the list.
                if (e.GetCustomAttributes(typeof(EventDefinition), false).Length <= 0)
                {
                    Debug.LogError(e.Name + " does not have Attribute \"EventDefinition\"");
                    continue;
                }

                List<string> events = new List<string>();

                // Enum members are public static fields, so this gives member names in declaration
                // order.
                var nestedCategoryFields = e.GetFields(BindingFlags.Static
                                                            | BindingFlags.Public);
                foreach (var nestedField in nestedCategoryFields)
                {
                    events.Add(nestedField.Name);
                }

                result.Add(new EventMapping(e.Name, events));
            }

            return result;
        }
    }
}
