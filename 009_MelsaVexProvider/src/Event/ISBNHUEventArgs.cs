/*
 * Carries an event type and an info string to event handlers. Both are set once in the constructor
 * and exposed only through read-only properties, so handlers cannot change them.
 */
using System;

namespace MelsaVex.Provider.Event
{
    public class ISBNHUEventArgs : EventArgs
    {
        private readonly ISBNHUEventType eventType;
        private readonly string eventInfo;

        public ISBNHUEventArgs(ISBNHUEventType type, string info)
        {
            eventType = type;
            eventInfo = info;
        }

        public ISBNHUEventType EventType
        {
            get
            {
                return eventType;
            }
        }
        public string EventInfo
        {
            get
            {
                return eventInfo;
            }
        }
    }
}
