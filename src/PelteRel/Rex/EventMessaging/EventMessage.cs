/*
 * Stores an event category and name in serialized fields and rebuilds the dotted category.name ID
 * from them on each read.
 */
using UnityEngine;
using System;
using PelteRel.Rex.EventMessaging;

namespace PelteRel.Rex.EventMessaging
{
    [Serializable]
    public class EventMessage
    {
        public string EventID { get { return EventUtility.CreateEventID(eventCategory, eventName); } private set { } }

        [SerializeField]
        private string eventCategory;
        [SerializeField]
        private string eventName;
    }
}
