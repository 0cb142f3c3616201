using System;

namespace velvaLix
{ 
    /// <summary>
    /// This is the event data class for internal port creation.
    /// </summary>
    public class PortEventArgs : EventArgs
    {
        /// <summary>
        /// Port event type.
        /// </summary>
        public PortEventType EventType
        {
            get;
        }

        /// <summary>
        /// Event Data.
        /// </summary>
        public object Data
        {
            get;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventType">Port event type.</param>
        /// <param name="data">Event Data.</param>
        public PortEventArgs(PortEventType eventType, object data)
        {
            // Both values are fixed at construction. For CamPort errors, Data is a string of the
            // form "(name) message".
            EventType = eventType;
            Data = data;
        }
    }
}
