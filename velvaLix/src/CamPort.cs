using PvDotNet;
using System;
using System.Linq;

namespace velvaLix
{
    /// <summary>
    /// Optional camera access parameters define.
    /// </summary>
    public class CamPort : ISolmetorPort
    {
        #region Event
        /// <summary>
        /// A port error event.
        /// </summary>
        public event EventHandler<PortEventArgs> PortErrorEvent;
        #endregion

        /// <summary>
        /// This is the raw register and offset for the BU-A040M-30 Height handling. The read
        /// subtracts HEIGHT_OFFSET and the write adds it, so the two stay symmetric.
        /// </summary>
        private const uint HEIGHT_REGISTER_ADDRESS = 0x50004;  // Height register address for workaround
        private const long HEIGHT_OFFSET = 6;                  // Height offset value for workaround

        /// <summary>
        /// PvDevice
        /// </summary>
        private PvDotNet.PvDevice Device { get; set; }

        /// <summary>
        /// PvStream
        /// </summary>
        private PvDotNet.PvStream Stream { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">PvDevice</param>
        /// <param name="stream">PvStream</param>
        public CamPort(PvDotNet.PvDevice device, PvDotNet.PvStream stream)
        {
            Device = device;
            Stream = stream;
        }

        /// <summary>
        /// Determines if the connected device is a specific model that requires special handling.
        /// </summary>
        private bool IsSpecialModel()
        {
            // This is read from the device on every integer get and set, so it costs one GenApi
            // access each time. The match is exact and case-sensitive.
            return Device.Parameters.GetString("DeviceModelName").Value == "BU-A040M-30";
        }

        /// <summary>
        /// Gets the actual Height value with special model compensation
        /// </summary>
        /// <returns>Height value adjusted for special model</returns>
        private long ReadHeightWithModelCompensation()
        {
            // The value starts at zero because only four bytes are read into this eight-byte
            // value. On the little-endian platforms .NET Framework runs on, they fill the low half
            // and the upper half stays zero. Example: a register value of 486 gives a Height of
            // 480.
            long heightValue = 0;
            unsafe
            {
                Device.ReadMemory(HEIGHT_REGISTER_ADDRESS, (byte*)&heightValue, 4);
            }
            return heightValue - HEIGHT_OFFSET;
        }

        /// <summary>
        /// Finds the parameter location (Device or Stream) by searching in both
        /// Device GenApi and Stream GenApi. 
        /// </summary>
        /// <param name="paramName">Parameter name to find</param>
        /// <returns>Parameter location (Device, Stream, or None)</returns>
        private ParamLocation FindParameterLocation(string paramName)
        {
            // Check if parameter exists in Device GenApi
            var deviceParam = Device.Parameters.FirstOrDefault(p => p.Name == paramName);
            // The device wins when a name exists in both trees; the stream tree is searched only
            // when the device has no such name.
            if (deviceParam != null)
            {
                return ParamLocation.Device;
            }

            // Check if parameter exists in Stream GenApi
            var streamParam = Stream.Parameters.FirstOrDefault(p => p.Name == paramName);
            if (streamParam != null)
            {
                return ParamLocation.Stream;
            }

            // None makes every getter return null and every setter do nothing.
            return ParamLocation.None;
        }

        #region Private Methods

        /// <summary>
        /// Get integer parameter value.
        /// </summary>
        /// <param name="Info">parameter information</param>
        /// <returns>
        /// integer value
        /// </returns>
        private object GetIntegerValue(CommParamInfo Info)
        {
            // Special handling for specific models
            if (IsSpecialModel())
            {
                // For this model, Height and PayloadSize bypass the GenApi lookup and the
                // readability check.
                if (Info.Name == "Height")
                {
                    return ReadHeightWithModelCompensation();
                }
                else if (Info.Name == "PayloadSize")
                {
                    // Example: Width 640 and PayloadSize 622080 give 622080 - 6 * 640 * 2 =
                    // 614400.
                    return Device.Parameters.GetIntegerValue("PayloadSize") - (HEIGHT_OFFSET * Device.Parameters.GetIntegerValue("Width") * 2);
                }
            }

            var paramLocation = FindParameterLocation(Info.Name);
            PvGenParameterArray parameters;

            if (paramLocation == ParamLocation.Device)
                parameters = Device.Parameters;
            else if (paramLocation == ParamLocation.Stream)
                parameters = Stream.Parameters;
            else
                return null;

            PvGenInteger param = parameters.GetInteger(Info.Name);
            // An unreadable parameter returns null rather than throwing, and SetValue then skips
            // the write.
            if (param.IsReadable)
                return param.Value;

            return null;
        }

        /// <summary>
        /// Get float parameter value.
        /// </summary>
        /// <param name="Info">parameter information</param>
        /// <returns>
        /// float value
        /// </returns>
        private object GetFloatValue(CommParamInfo Info)
        {
            var paramLocation = FindParameterLocation(Info.Name);
            PvGenParameterArray parameters;

            if (paramLocation == ParamLocation.Device)
                parameters = Device.Parameters;
            else if (paramLocation == ParamLocation.Stream)
                parameters = Stream.Parameters;
            else
                return null;

            PvGenFloat param = parameters.GetFloat(Info.Name);
            if (param.IsReadable)
                return param.Value;

            return null;
        }

        /// <summary>
        /// Get string parameter value.
        /// </summary>
        /// <param name="Info">parameter information</param>
        /// <returns>
        /// string value
        /// </returns>
        private object GetStringValue(CommParamInfo Info)
        {
            var paramLocation = FindParameterLocation(Info.Name);
            PvGenParameterArray parameters;

            if (paramLocation == ParamLocation.Device)
                parameters = Device.Parameters;
            else if (paramLocation == ParamLocation.Stream)
                parameters = Stream.Parameters;
            else
                return null;

            PvGenString param = parameters.GetString(Info.Name);
            if (param.IsReadable)
                return param.Value;

            return null;
        }

        /// <summary>
        /// Get enum(string) parameter value.
        /// </summary>
        /// <param name="Info">parameter information</param>
        /// <returns>
        /// enum string value
        /// </returns>
        private object GetEnumValue(CommParamInfo Info)
        {
            var paramLocation = FindParameterLocation(Info.Name);
            PvGenParameterArray parameters;

            if (paramLocation == ParamLocation.Device)
                parameters = Device.Parameters;
            else if (paramLocation == ParamLocation.Stream)
                parameters = Stream.Parameters;
            else
                return null;

            PvGenEnum param = parameters.GetEnum(Info.Name);
            // This returns the entry's string name, not its integer value; SetEnumValue takes the
            // same form.
            if (param.IsReadable)
                return param.ValueString;

            return null;
        }

        /// <summary>
        /// Get boolean parameter value.
        /// </summary>
        /// <param name="Info">parameter information</param>
        /// <returns>
        /// boolean value
        /// </returns>
        private object GetBooleanValue(CommParamInfo Info)
        {
            var paramLocation = FindParameterLocation(Info.Name);
            PvGenParameterArray parameters;

            if (paramLocation == ParamLocation.Device)
                parameters = Device.Parameters;
            else if (paramLocation == ParamLocation.Stream)
                parameters = Stream.Parameters;
            else
                return null;

            PvGenBoolean param = parameters.GetBoolean(Info.Name);
            if (param.IsReadable)
                return param.Value;

            return null;
        }

        /// <summary>
        /// Get command state.
        /// </summary>
        /// <param name="Info">parameter information</param>
        /// <returns>
        /// command state (1: done, 0: not done)
        /// </returns>
        private object GetCommandState(CommParamInfo Info)
        {
            var paramLocation = FindParameterLocation(Info.Name);

            // The state is boxed as int 1 or 0, not bool.
            if (paramLocation == ParamLocation.Device)
                return Device.Parameters.GetCommand(Info.Name).IsDone ? 1 : 0;
            else if (paramLocation == ParamLocation.Stream)
                return Stream.Parameters.GetCommand(Info.Name).IsDone ? 1 : 0;
            else
                return null;
        }

        /// <summary>
        /// Location of a parameter.
        /// </summary>
        private enum ParamLocation
        {
            None,
            Device,
            Stream
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get camera parameters using GenApi.
        /// </summary>
        /// <param name="Info">The parameter information.</param>
        /// <returns>
        /// Camera parameters
        /// </returns>
        public object GetValue(CommParamInfo Info)
        {
            try
            {
                // Unknown ParamType values fall through to null.
                switch (Info.Type)
                {
                    case ParamType.Integer:
                        return GetIntegerValue(Info);

                    case ParamType.Float:
                        return GetFloatValue(Info);

                    case ParamType.String:
                        return GetStringValue(Info);

                    case ParamType.Enum:
                        return GetEnumValue(Info);

                    case ParamType.Boolean:
                        return GetBooleanValue(Info);

                    case ParamType.Command:
                        return GetCommandState(Info);
                }
            }
            catch (PvException e)
            {
                // Only PvException is caught. It is reported through PortErrorEvent and null is
                // returned, the same value as for a missing or unreadable parameter. Other
                // exceptions reach the caller.
                var errorMessage = string.Format("({0}) {1}", Info.Name, e.Message);
                PortErrorEvent?.Invoke(this, new PortEventArgs(PortEventType.Error, errorMessage));
                return null;
            }

            return null;
        }

        /// <summary>
        /// Set integer(long) parameter value.
        /// </summary>
        /// <param name="paramInfo">parameter information</param>
        /// <param name="writeValue">the value to be set</param>
        /// <returns>
        /// void
        /// </returns>
        private unsafe void SetIntegerValue(CommParamInfo paramInfo, object writeValue)
        {
            // Convert.ToInt64 throws for values that cannot convert, such as a non-numeric string.
            // That is not a PvException, so SetValue lets it through.
            var longValue = Convert.ToInt64(writeValue);

            // Special handling for specific models
            if (IsSpecialModel() && paramInfo.Name == "Height")
            {
                // This adds the same offset the read subtracts, so a requested Height of 480 is
                // written as 486. The write goes straight to the register, skipping GenApi.
                longValue += HEIGHT_OFFSET;
                // The register is four bytes wide, as the read takes it; the low half of the long is
                // written.
                Device.WriteMemory(HEIGHT_REGISTER_ADDRESS, (byte*)&longValue, 4);
                return;
            }

            // A name found in neither tree is ignored without error.
            var paramLocation = FindParameterLocation(paramInfo.Name);
            if (paramLocation == ParamLocation.Device)
                Device.Parameters.SetIntegerValue(paramInfo.Name, longValue);
            else if (paramLocation == ParamLocation.Stream)
                Stream.Parameters.SetIntegerValue(paramInfo.Name, longValue);
        }

        /// <summary>
        /// Set float(double) parameter value. 
        /// </summary>
        /// <param name="paramInfo">parameter information</param>
        /// <param name="writeValue">the value to be set</param>
        /// <returns>
        /// void
        /// </returns>
        private void SetFloatValue(CommParamInfo paramInfo, object writeValue)
        {
            var dbValue = Convert.ToDouble(writeValue);

            var paramLocation = FindParameterLocation(paramInfo.Name);
            if (paramLocation == ParamLocation.Device)
                Device.Parameters.SetFloatValue(paramInfo.Name, dbValue);
            else if (paramLocation == ParamLocation.Stream)
                Stream.Parameters.SetFloatValue(paramInfo.Name, dbValue);
        }

        /// <summary>
        /// Set string parameter value.
        /// </summary>
        /// <param name="paramInfo">parameter information</param>
        /// <param name="writeValue">the value to be set</param>
        /// <returns>
        /// void
        /// </returns>
        private void SetStringValue(CommParamInfo paramInfo, object writeValue)
        {
            // A non-string value becomes null through "as" and is passed on as null.
            var strValue = writeValue as string;

            var paramLocation = FindParameterLocation(paramInfo.Name);
            if (paramLocation == ParamLocation.Device)
                Device.Parameters.SetStringValue(paramInfo.Name, strValue);
            else if (paramLocation == ParamLocation.Stream)
                Stream.Parameters.SetStringValue(paramInfo.Name, strValue);
        }

        /// <summary>
        /// Set enum(string) parameter value.
        /// </summary>
        /// <param name="paramInfo">parameter information</param>
        /// <param name="writeValue">the value to be set</param>
        /// <returns>
        /// void
        /// </returns>
        private void SetEnumValue(CommParamInfo paramInfo, object writeValue)
        {
            var strValue = writeValue as string;

            var paramLocation = FindParameterLocation(paramInfo.Name);
            if (paramLocation == ParamLocation.Device)
                Device.Parameters.SetEnumValue(paramInfo.Name, strValue);
            else if (paramLocation == ParamLocation.Stream)
                Stream.Parameters.SetEnumValue(paramInfo.Name, strValue);
        }

        /// <summary>
        /// Set boolean parameter value.
        /// </summary>
        /// <param name="paramInfo">parameter information</param>
        /// <param name="writeValue">the value to be set</param>
        /// <returns>
        /// void
        /// </returns>
        private void SetBooleanValue(CommParamInfo paramInfo, object writeValue)
        {
            // Convert.ToBoolean accepts bools, numbers (non-zero is true) and the strings "True"
            // and "False".
            var boolValue = Convert.ToBoolean(writeValue);

            var paramLocation = FindParameterLocation(paramInfo.Name);
            if (paramLocation == ParamLocation.Device)
                Device.Parameters.SetBooleanValue(paramInfo.Name, boolValue);
            else if (paramLocation == ParamLocation.Stream)
                Stream.Parameters.SetBooleanValue(paramInfo.Name, boolValue);
        }

        /// <summary>
        /// Execute command parameter.
        /// </summary>
        /// <param name="paramInfo">parameter information</param>
        /// <returns>
        /// void
        /// </returns>
        private void ExecuteCommand(CommParamInfo paramInfo)
        {
            var paramLocation = FindParameterLocation(paramInfo.Name);
            if (paramLocation == ParamLocation.Device)
                Device.Parameters.ExecuteCommand(paramInfo.Name);
            else if (paramLocation == ParamLocation.Stream)
                Stream.Parameters.ExecuteCommand(paramInfo.Name);
        }

        /// <summary>
        /// Set camera parameters using GenApi.
        /// </summary>
        /// <param name="Info">The parameter information.</param>
        /// <param name="WriteValue">The value to write.</param>
        /// <returns>
        /// void
        /// </returns>
        public void SetValue(CommParamInfo Info, object WriteValue)
        {
            try
            {
                switch (Info.Type)
                {
                    case ParamType.Integer:
                        {
                            // The value is read first and written only when it differs. A null
                            // read, for a missing or unreadable parameter, skips the write without
                            // an event. Equals on boxed values also compares types, so an int 480
                            // does not equal the long 480 read here and is written anyway.
                            var readValue = GetIntegerValue(Info);
                            if (readValue == null || readValue.Equals(WriteValue))
                                return;

                            SetIntegerValue(Info, WriteValue);
                            break;
                        }

                    case ParamType.Float:
                        {
                            // A float read is a boxed double, so only a double WriteValue can
                            // match it.
                            var readValue = GetFloatValue(Info);
                            if (readValue == null || readValue.Equals(WriteValue))
                                return;

                            SetFloatValue(Info, WriteValue);
                            break;
                        }

                    case ParamType.String:
                        {
                            var readValue = GetStringValue(Info);
                            if (readValue == null || readValue.Equals(WriteValue))
                                return;

                            SetStringValue(Info, WriteValue);
                            break;
                        }

                    case ParamType.Enum:
                        {
                            var readValue = GetEnumValue(Info);
                            if (readValue == null || readValue.Equals(WriteValue))
                                return;

                            SetEnumValue(Info, WriteValue);
                            break;
                        }

                    case ParamType.Boolean:
                        {
                            var readValue = GetBooleanValue(Info);
                            if (readValue == null || readValue.Equals(WriteValue))
                                return;

                            SetBooleanValue(Info, WriteValue);
                            break;
                        }

                    case ParamType.Command:
                        {
                            // Commands run on every call, without a read.
                            ExecuteCommand(Info);
                            break;
                        }
                }
            }
            catch (PvException e)
            {
                // Reporting works the same as in GetValue, and the caller gets no exception.
                var errorMessage = string.Format("({0}) {1}", Info.Name, e.Message);
                PortErrorEvent?.Invoke(this, new PortEventArgs(PortEventType.Error, errorMessage));
                return;
            }
        }
        #endregion
    }
}
