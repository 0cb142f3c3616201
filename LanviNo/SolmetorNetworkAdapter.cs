/*
 * Wraps a native network adapter handle in managed calls into solmetorDriverLib.dll covering
 * adapter identity, driver state, IPv4 settings and NIC tuning values. Every public method first
 * compares the stored handle with IntPtr.Zero and, if it is zero, returns null, false, 0 or a
 * tuple of those. Otherwise it calls the matching StdCall export, casts the int result to
 * SOLMETOR_DRIVER_ERROR and throws on any non-OK code the method does not map to a return value.
 * String getters decode, with code page 949, the byte count the driver reports into a 255-byte
 * buffer. IP reads query a count before fetching pointer lists.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LanviNo
{
    /// <summary>
    /// Holds one adapter handle and passes it as the first argument of every native call; besides
    /// the handle, the only instance state is the two cached strings.
    /// </summary>
    public class SolmetorNetworkAdapter
    {
        #region Dll Import Functions

        // ----------------------------------------------------------
        // Import Functions from SolmetorDriverLib.dll
        // ----------------------------------------------------------
        // Network adapter information
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetNetworkAdapterName(IntPtr NetworkAdapter, Byte[] Name, ref UInt32 pSize);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetNetworkAdapterUniqueId(IntPtr NetworkAdapter, byte[] UniqueId, ref UInt32 pSize);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetNetworkAdapterConnectionID(IntPtr NetworkAdapter, byte[] ConnectionID, ref UInt32 pSize);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetNetworkAdapterMACAddress(IntPtr NetworkAdapter, byte[] MACAddress, ref UInt32 pSize);
        
        /// <summary>
        /// A ref bool uses the default Win32 BOOL marshaling, a four-byte value, so the export
        /// writes an int-sized flag rather than a single byte.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsNetworkAdapterRebootNeeded(IntPtr NetworkAdapter, ref bool RebootNeeded);
        
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsEBusDriverInstalled(IntPtr NetworkAdapter, ref bool IsInstalled);

        /// <summary>
        /// Enable is passed by value as a four-byte BOOL; the wrapper maps two error codes from
        /// this call to a false return instead of throwing.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetDriverEnabled(IntPtr NetworkAdapter, bool Enable);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetDriverEnabled(IntPtr NetworkAdapter, ref bool Enable);

        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int ShowDevicePropertiesDialog(IntPtr NetworkAdapter, IntPtr hParent);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int ShowIPv4PropertiesDialog(IntPtr NetworkAdapter, IntPtr hParent);

        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetDynamicIpAddress(IntPtr NetworkAdapter);

        /// <summary>
        /// Both strings are marshaled as null-terminated ANSI char pointers because of the LPStr
        /// attributes.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetStaticIpAddress(IntPtr NetworkAdapter, [MarshalAs(UnmanagedType.LPStr)] string ip, [MarshalAs(UnmanagedType.LPStr)] string subnet);
        /// <summary>
        /// count tells the export how many entries each array holds; the wrapper only calls this
        /// after checking that both arrays are non-null and of equal length.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetStaticIpAddresses(IntPtr NetworkAdapter, string[] ipList, string[] subnetList, uint count);
        /// <summary>
        /// This overload receives the two list pointers as out parameters and is used for the fetch
        /// step once the count is known to be non-zero.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetIpAddresses(IntPtr NetworkAdapter, out IntPtr ipList, out IntPtr subnetList, ref UInt32 count);
        /// <summary>
        /// This overload passes the list pointers by value so IntPtr.Zero can be sent for both
        /// during the count query; the wrapper reads count back after it returns.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetIpAddresses(IntPtr NetworkAdapter, IntPtr ipList, IntPtr subnetList, ref UInt32 count);


        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsJumboPacketAvailable(IntPtr NetworkAdapter, ref bool IsAvailable);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetJumboPacketEnabled(IntPtr NetworkAdapter, ref bool Enabled);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetJumboPacketEnabled(IntPtr NetworkAdapter, bool Enabled);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetJumboPacketValue(IntPtr NetworkAdapter, ref UInt32 Value);

        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsReceiveBuffersAvailable(IntPtr NetworkAdapter, ref bool IsAvailable);
        /// <summary>
        /// Reports the default, minimum and maximum receive buffer setting through three ref
        /// values, which the wrapper returns together as a tuple.
        /// </summary>
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetReceiveBuffersValues(IntPtr NetworkAdapter, ref UInt32 defVal, ref UInt32 minVal, ref UInt32 maxVal);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetReceiveBuffersValue(IntPtr NetworkAdapter, UInt32 val);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetReceiveBuffersValue(IntPtr NetworkAdapter, ref UInt32 Value);

        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsTransmitBuffersAvailable(IntPtr NetworkAdapter, ref bool IsAvailable);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetTransmitBuffersValues(IntPtr NetworkAdapter, ref UInt32 defVal, ref UInt32 minVal, ref UInt32 maxVal);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int SetTransmitBuffersValue(IntPtr NetworkAdapter, UInt32 val);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetTransmitBuffersValue(IntPtr NetworkAdapter, ref UInt32 Value);
        #endregion


        /// <summary>
        ///     Network adapter device pointer.
        ///     Do NOT use this externally.
        /// </summary>
        private readonly IntPtr adapterPtr;
        /// <summary>
        /// Cache behind Name, filled through GetName; it stays null when the handle is zero because
        /// GetName returns null then.
        /// </summary>
        private string _name;
        /// <summary>
        /// Cache behind ConnectionID, filled through GetConnectionID under the same rules as the
        /// name cache.
        /// </summary>
        private string _connectionID;

        /// <summary>
        ///  Retrieves the friendly name (also known as the connection name) of a network adapter device. The returned value is decoded from EUC-KR
        /// </summary>
        public string Name
        {
            get
            {
                // A null, empty or whitespace-only cached value triggers a driver query, so a
                // blank name is fetched again on every read rather than kept; a driver error
                // propagates as an exception and leaves the cache unchanged.
                if (string.IsNullOrWhiteSpace(_name))
                {
                    _name = GetName();
                }
                return _name; 
            }
        }

        /// <summary>
        /// Retrieves the id (also known as the connection GUID) of a network adapter device. 
        /// </summary>
        public string ConnectionID
        {
            get
            {
                // Only a non-blank ID is kept, so a zero handle or a blank driver result leads to
                // another GetConnectionID call on the next read.
                if(string.IsNullOrWhiteSpace(_connectionID))
                {
                    _connectionID = GetConnectionID();
                }
                return _connectionID;
            }
        }

        /// <summary>
        ///     Constructs a new SolmetorNetworkAdapter object from a network adapter device pointer.
        ///     
        /// </summary>
        /// <param name="ptr">Network adapter device pointer.</param>
        public SolmetorNetworkAdapter(IntPtr ptr)
        {
            // The handle is stored as given without a check here; the zero test happens inside
            // each method, and this class has no code that releases the handle.
            this.adapterPtr = ptr;
        }
        
        /// <summary>
        ///     Retrieves the friendly name (also known as the connection name) of a network adapter device. Returned value is decoded from EUC-KR
        /// </summary>
        /// <returns>The friendly name of the network adapter device.</returns>
        public string GetName()
        {
            if (this.adapterPtr == IntPtr.Zero) return null;

            try
            {
                // The size starts at the 255-byte buffer capacity; after the call it holds the
                // byte count that is decoded below.
                UInt32 stringSize = 255;
                Byte[] str = new Byte[stringSize];

                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetNetworkAdapterName(this.adapterPtr, str, ref stringSize);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    // Any non-OK code becomes a plain Exception whose message carries the enum
                    // member name, or the number if the value has no member.
                    throw new Exception(string.Format("Failed to get network adapter name: {0}", ret));
                }
                // Decodes only the first stringSize bytes; for example, if the driver reports 12,
                // bytes 0 to 11 are decoded and the rest of the 255-byte buffer is ignored. A
                // reported size above 255 makes GetString throw ArgumentOutOfRangeException.
                return Encoding.GetEncoding(949).GetString(str, 0, (int)stringSize);
            }
            catch(Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Retrieves the unique ID of a network adapter device. Returned value is decoded from EUC-KR
        /// </summary>
        /// <returns>The unique id of the network adapter device.</returns>
        public string GetUniqueId()
        {
            if (this.adapterPtr == IntPtr.Zero) return null;

            try
            {
                // Same 255-byte buffer and size exchange as GetName; the result is not cached, so
                // every call queries the driver.
                UInt32 stringSize = 255;
                byte[] str = new Byte[stringSize];

                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetNetworkAdapterUniqueId(this.adapterPtr, str, ref stringSize);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get network adapter unique ID: {0}", ret));
                }
                return Encoding.GetEncoding(949).GetString(str, 0, (int)stringSize);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the id (also known as the connection GUID) of a network adapter device. Returned value is decoded from EUC-KR
        /// </summary>
        /// <returns>The id of the network adapter device.</returns>
        public string GetConnectionID()
        {
            if (this.adapterPtr == IntPtr.Zero) return null;

            try
            {
                UInt32 stringSize = 255;
                byte[] str = new Byte[stringSize];

                // This is the method ConnectionID calls on a cache miss, so its exceptions surface
                // through that property too.
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetNetworkAdapterConnectionID(this.adapterPtr, str, ref stringSize);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get network adapter connection ID: {0}", ret));
                }
                return Encoding.GetEncoding(949).GetString(str, 0, (int)stringSize);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the MAC address as the text the driver writes, decoded the same way as the other
        /// string getters; no parsing or reformatting happens here.
        /// </summary>
        public string GetMacAddress()
        {
            if (this.adapterPtr == IntPtr.Zero) return null;

            try
            {
                UInt32 stringSize = 255;
                byte[] str = new Byte[stringSize];

                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetNetworkAdapterMACAddress(this.adapterPtr, str, ref stringSize);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get network adapter MAC address: {0}", ret));
                }
                return Encoding.GetEncoding(949).GetString(str, 0, (int)stringSize);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A zero handle returns false here, so callers cannot tell a missing handle apart from a
        /// driver answer that no reboot is needed.
        /// </summary>
        public bool IsRebootNeeded()
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            
            try
            {
                bool needed = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)IsNetworkAdapterRebootNeeded(this.adapterPtr, ref needed);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to check if reboot is needed: {0}", ret));
                }
                return needed;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The nullable result lets a zero handle (null) be told apart from a driver answer of
        /// false.
        /// </summary>
        public bool? IsEBusDriverInstalled()
        {
            if (this.adapterPtr == IntPtr.Zero) return null;
            
            try
            {
                bool installed = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)IsEBusDriverInstalled(this.adapterPtr, ref installed);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to check if EBus driver is installed: {0}", ret));
                }
                return installed;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false for a zero handle and also for SOLMETOR_DRIVER_ERR_NOT_INITIALIZED or
        /// SOLMETOR_DRIVER_ERR_GENERIC_ERROR, true only for OK, and throws for any other code.
        /// </summary>
        public bool SetDriverEnabled(bool enable)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetDriverEnabled(this.adapterPtr, enable);
                if(ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_NOT_INITIALIZED || ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_GENERIC_ERROR)
                {
                    return false;
                }
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set driver enabled state: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Null is returned only when the handle is zero.
        /// </summary>
        public bool? GetDriverEnabled()
        {
            if (this.adapterPtr == IntPtr.Zero) return null;
            
            try
            {
                bool enable = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetDriverEnabled(this.adapterPtr, ref enable);
                // A GENERIC_ERROR result is reported as false, the same as a disabled driver,
                // instead of throwing; other non-OK codes still throw.
                if (ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_GENERIC_ERROR)
                {
                    return false;
                }
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get driver enabled state: {0}", ret));
                }
                return enable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// hParent is passed to the export unchanged; the result is false only for a zero handle.
        /// </summary>
        public bool ShowDevicePropertiesDialog(IntPtr hParent)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;

            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)ShowDevicePropertiesDialog(this.adapterPtr, hParent);
                // NOT_INITIALIZED and GENERIC_ERROR return true just as OK does, so the return
                // value alone cannot tell these cases from success; only other non-OK codes throw.
                if (ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_NOT_INITIALIZED || ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_GENERIC_ERROR)
                {
                    return true;
                }
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to show device properties dialog: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same result mapping as ShowDevicePropertiesDialog: true for OK and the two
        /// mapped codes, an exception for any other code.
        /// </summary>
        public bool ShowIPv4PropertiesDialog(IntPtr hParent)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;

            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)ShowIPv4PropertiesDialog(this.adapterPtr, hParent);
                if (ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_NOT_INITIALIZED || ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_GENERIC_ERROR)
                {
                    return true;
                }
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to show device properties dialog: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true on OK and throws otherwise; false comes back only when the handle is zero.
        /// </summary>
        public bool SetDynamicIpAddress()
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetDynamicIpAddress(this.adapterPtr);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set dynamic IP address: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// ip and subnet are passed as given with no format check in managed code, so any
        /// validation depends on the result code from the export.
        /// </summary>
        public bool SetStaticIpAddress(string ip, string subnet)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetStaticIpAddress(this.adapterPtr, ip, subnet);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set static IP address: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool SetStaticIpAddresses(string[] ipList, string[] subnetList)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                // Matching lengths keep count accurate for both arrays; two empty arrays pass this
                // check and send a count of 0. The ArgumentException is rethrown by the catch
                // below the same way as driver errors.
                if (ipList == null || subnetList == null || ipList.Length != subnetList.Length)
                {
                    throw new ArgumentException("IP and subnet lists must be non-null and of the same length.");
                }

                // Length is never negative, so the cast keeps its value; for example, three
                // entries send a count of 3.
                UInt32 count = (UInt32)ipList.Length;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetStaticIpAddresses(this.adapterPtr, ipList, subnetList, count);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set static IP addresses: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Returns parallel arrays where ips[i] pairs with subnets[i]; (null, null) for a zero
        /// handle and two empty arrays when the driver reports no addresses.
        /// </summary>
        public (string[] ips, string[] subnets) GetIpAddresses()
        {    
            if (this.adapterPtr == IntPtr.Zero) return (null, null);

            UInt32 count = 0;

            // Query count first
            try
            {
                // Passing IntPtr.Zero for both lists selects the by-value overload and asks only
                // for the count; this call must come first so a zero count can return before any
                // list pointers are requested.
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetIpAddresses(this.adapterPtr, IntPtr.Zero, IntPtr.Zero, ref count);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get IP addresses: {0}", ret));
                }
            }
            catch(Exception)
            {
                throw;
            }

            // With no addresses the method returns here, before the second call, so the finally
            // block that frees the lists is never reached in that case.
            if (count == 0)
                return (new string[0], new string[0]);

            // The driver hands out both pointer lists, one slot per address, and the caller frees
            // them below.
            IntPtr ipListPtr = IntPtr.Zero;
            IntPtr subnetListPtr = IntPtr.Zero;

            try
            {
                // count goes in holding the value from the query and comes back by ref; the arrays
                // below are sized from its value after this call.
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetIpAddresses(this.adapterPtr, out ipListPtr, out subnetListPtr, ref count);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get IP addresses: {0}", ret));
                }

                string[] ips = new string[count];
                string[] subnets = new string[count];

                // Each list is an array of pointers IntPtr.Size bytes wide; entry i sits at offset
                // i * IntPtr.Size, so entry 2 is at offset 16 in a 64-bit process and 8 in a
                // 32-bit one.
                for (int i = 0; i < count; i++)
                {
                    IntPtr ipPtr = Marshal.ReadIntPtr(ipListPtr, i * IntPtr.Size);
                    IntPtr subPtr = Marshal.ReadIntPtr(subnetListPtr, i * IntPtr.Size);
                    // Each entry points at a null-terminated ANSI string; PtrToStringAnsi copies
                    // it into a managed string and returns null for a zero entry.
                    ips[i] = Marshal.PtrToStringAnsi(ipPtr);
                    subnets[i] = Marshal.PtrToStringAnsi(subPtr);
                }

                return (ips, subnets);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure alike; if the fetch threw before setting the
                // pointers, they are still IntPtr.Zero, and FreeHGlobal does nothing for a zero
                // pointer.
                Marshal.FreeHGlobal(ipListPtr);
                Marshal.FreeHGlobal(subnetListPtr);
            }
        }

        /// <summary>
        /// False both when the handle is zero and when the driver reports the feature as
        /// unavailable.
        /// </summary>
        public bool IsJumboPacketAvailable()
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                bool available = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)IsJumboPacketAvailable(this.adapterPtr, ref available);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to check if Jumbo Packet is available: {0}", ret));
                }
                return available;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// False for a zero handle as well as for a driver answer of disabled; only a non-OK code
        /// throws.
        /// </summary>
        public bool GetJumboPacketEnabled()
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                bool enabled = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetJumboPacketEnabled(this.adapterPtr, ref enabled);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get Jumbo Packet enabled state: {0}", ret));
                }
                return enabled;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool SetJumboPacketEnabled(bool enabled)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetJumboPacketEnabled(this.adapterPtr, enabled);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set Jumbo Packet enabled state: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns 0 for a zero handle, which cannot be told apart from a driver value of 0.
        /// </summary>
        public UInt32 GetJumboPacketValue()
        {
            if (this.adapterPtr == IntPtr.Zero) return 0;
            try
            {
                UInt32 value = 0;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetJumboPacketValue(this.adapterPtr, ref value);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get Jumbo Packet value: {0}", ret));
                }
                return value;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool IsReceiveBuffersAvailable()
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                bool available = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)IsReceiveBuffersAvailable(this.adapterPtr, ref available);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to check if receive buffers are available: {0}", ret));
                }
                return available;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// All three values come from one driver call; (0, 0, 0) is also what a zero handle
        /// returns.
        /// </summary>
        public (UInt32 defVal, UInt32 minVal, UInt32 maxVal) GetReceiveBuffersValues()
        {
            if (this.adapterPtr == IntPtr.Zero) return (0, 0, 0);
            UInt32 defVal = 0, minVal = 0, maxVal = 0;
            
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetReceiveBuffersValues(this.adapterPtr, ref defVal, ref minVal, ref maxVal);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get receive buffers values: {0}", ret));
                }
                return (defVal, minVal, maxVal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// val is passed unchanged without a check against the minimum and maximum from
        /// GetReceiveBuffersValues, so a caller that needs the range must read it first.
        /// </summary>
        public bool SetReceiveBuffersValue(UInt32 val)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetReceiveBuffersValue(this.adapterPtr, val);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set receive buffers value: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the current receive buffer setting, or 0 when the handle is zero.
        /// </summary>
        public UInt32 GetReceiveBuffersValue()
        {
            if (this.adapterPtr == IntPtr.Zero) return 0;
            try
            {
                UInt32 value = 0;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetReceiveBuffersValue(this.adapterPtr, ref value);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get receive buffers value: {0}", ret));
                }
                return value;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool IsTransmitBuffersAvailable()
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                bool available = false;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)IsTransmitBuffersAvailable(this.adapterPtr, ref available);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to check if transmit buffers are available: {0}", ret));
                }
                return available;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirrors GetReceiveBuffersValues for the transmit side, with the same (0, 0, 0) result
        /// for a zero handle.
        /// </summary>
        public (UInt32 defVal, UInt32 minVal, UInt32 maxVal) GetTransmitBuffersValues()
        {
            if (this.adapterPtr == IntPtr.Zero) return (0, 0, 0);
            try
            {
                UInt32 defVal = 0, minVal = 0, maxVal = 0;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetTransmitBuffersValues(this.adapterPtr, ref defVal, ref minVal, ref maxVal);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get transmit buffers values: {0}", ret));
                }
                return (defVal, minVal, maxVal);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// As with SetReceiveBuffersValue, val is not checked here against the range from
        /// GetTransmitBuffersValues.
        /// </summary>
        public bool SetTransmitBuffersValue(UInt32 val)
        {
            if (this.adapterPtr == IntPtr.Zero) return false;
            try
            {
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)SetTransmitBuffersValue(this.adapterPtr, val);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to set transmit buffers value: {0}", ret));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the current transmit buffer setting, or 0 when the handle is zero.
        /// </summary>
        public UInt32 GetTransmitBuffersValue()
        {
            if (this.adapterPtr == IntPtr.Zero) return 0;
            try
            {
                UInt32 value = 0;
                SOLMETOR_DRIVER_ERROR ret = (SOLMETOR_DRIVER_ERROR)GetTransmitBuffersValue(this.adapterPtr, ref value);
                if (ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
                {
                    throw new Exception(string.Format("Failed to get transmit buffers value: {0}", ret));
                }
                return value;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
