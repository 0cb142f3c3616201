using System;

namespace velvaLix
{
    /// <summary>
    /// Exception that is thrown when there is no available device.
    /// </summary>
    public class DeviceNotFoundException : InvalidOperationException
    {
        /// <summary>
        /// Initializes a new instance of DeviceNotFoundException.
        /// </summary>
        /// <returns>
        /// DeviceNotFoundException
        /// </returns>
        public DeviceNotFoundException() : base("There is no available device.") { }

        /// <summary>
        /// Initializes a new instance of DeviceNotFoundException with a specified error message.
        /// </summary>
        /// <param name="message">Message string</param>
        /// <returns>
        /// DeviceNotFoundException
        /// </returns>
        public DeviceNotFoundException(string message) : base(message) { }
    }
}
