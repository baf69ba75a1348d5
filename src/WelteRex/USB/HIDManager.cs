using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WelteRex.USB {

    /// <summary>
    /// The object that manages access to the HID devices on the system.
    /// </summary>
    /// <remarks>
    /// Call GetInfoSets to obtain a list of HIDInfoSet. Each HIDInfoSet holds the device
    /// path that can be passed to HIDDevice.Init to communicate with the device.
    /// </remarks>
    public class HIDManager {
        /// <summary>
        /// Finds a list of HIDInfoSets that refrence the HID devices on the system.
        /// </summary>
        /// <returns>A List of HIDInfoSets</returns>
        public static IEnumerable<HIDInfoSet> GetInfoSets() {
            // Create a List of HIDInfoSets
            List<HIDInfoSet> list = new List<HIDInfoSet>();

            // Get the HID Guid
            Guid guid;
            // The GUID returned here is used for both the info set query and each interface
            // enumeration. DIGCF_PRESENT limits the set to devices currently attached.
            NativeMethods.HidD_GetHidGuid(out guid);
            // Obtain the Info Set from the Guid. NativeMethods.InvalidHandle means error.
            IntPtr hInfoSet = NativeMethods.SetupDiGetClassDevs(
                ref guid, // The Guid
                null, // An String that specifies the Pnp instance, null if all
                IntPtr.Zero, // Dialog box Handle
                NativeMethods.DIGCF_PRESENT | NativeMethods.DIGCF_DEVICEINTERFACE
            );
            // Throw a Win32Exception if we did not get a valid Handle (Info Set)
            if (hInfoSet == NativeMethods.InvalidHandleValue) throw new Win32Exception();

            // Create a new SP_DEVICE_INTERFACE_DATA object
            NativeMethods.DeviceInterfaceData oInterface = new NativeMethods.DeviceInterfaceData();
            // Set the size for the object
            oInterface.Size = Marshal.SizeOf(oInterface);

            try {
                // Iterate through and enumerate all of the devices interfaces registered in
                //  the Info Set for the HID devices
                for (int i = 0; NativeMethods.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref guid, (uint)i, ref oInterface); i++) {
                    // Get the actual device path.
                    string devicePath = GetDevicePath(hInfoSet, ref oInterface);
                    // Open a Handle to the device
                    IntPtr handle = Open(devicePath);
                    // Only create a new HIDInfoSet object if we have a valid Handle
                    if (handle != NativeMethods.InvalidHandleValue) {
                        // Get the product name
                        string name = GetName(handle);
                        // Get the serial number
                        string serialNumber = GetSerialNumber(handle);

                        // Create a new HIDD_ATTRIBUTES object
                        NativeMethods.HIDD_ATTRIBUTES attributes;
                        // Get the attributes of the device for the Vendor ID, Product ID 
                        // and Version Number
                        try {
                            GetAttr(handle, out attributes);
                        } finally {
                            // The device handle is needed only for the queries above; the HIDInfoSet
                            // keeps the device path, which HIDDevice.Init opens again.
                            NativeMethods.CloseHandle(handle);
                        }

                        // Store the HIDInfoSet
                        list.Add(new HIDInfoSet(
                            name, // Name of the device
                            serialNumber, // Serial number of the device
                            devicePath, // The device path
                            attributes.VendorID, // Vendor ID
                            attributes.ProductID, // Product ID
                            attributes.VersionNumber // Version number
                        ));
                    }
                }
            } catch (Exception) {
                // A device query that fails (e.g. a device unplugged while enumerating) leaves
                // here; the Info Set is released before the exception goes on.
                NativeMethods.SetupDiDestroyDeviceInfoList(hInfoSet);
                throw;
            }
            // Release the Info Set
            if (!NativeMethods.SetupDiDestroyDeviceInfoList(hInfoSet)) {
                // Throw a Win32Exception if there was an error.
                throw new Win32Exception();
            }
            // Return the list of HIDInfoSets.
            return list;
        }

        #region Private Methods

        /// <summary>
        /// Opens a handle to the device.
        /// </summary>
        /// <param name="devicePath">The devicePath to the device.</param>
        /// <returns>A handle to the device</returns>
        private static IntPtr Open(string devicePath) {
            // Create a handle by calling the CreateFile method to the device
            return NativeMethods.CreateFile(
                devicePath, // device path
                NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE, // File read and write access mode
                NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE, // File share mode
                IntPtr.Zero, // SecurityAttibutes, must be IntPtr.Zero
                NativeMethods.OPEN_EXISTING, // How to create the file, use is OPEN_EXISTING
                NativeMethods.FILE_FLAG_OVERLAPPED, // File attributes and flags
                IntPtr.Zero // Handle to Template file, optional, use is NULL
            );
        }


        /// <summary>
        /// Retrieves the feature attributes for the handle (the device).
        /// </summary>
        /// <param name="handle">The device Handle</param>
        /// <param name="attributes">An HIDD_ATTRIBUTES object that will store the values from this method.</param>
        private static void GetAttr(IntPtr handle, out NativeMethods.HIDD_ATTRIBUTES attributes) {
            // Create a blank HIDD_ATTRIBUTES
            attributes = new NativeMethods.HIDD_ATTRIBUTES();
            // Set the size of the structure
            attributes.Size = Marshal.SizeOf(attributes);

            // Call NativeMethods.HidD_GetAttributes to get the device attributes. Throw an error if this fails.
            if (!NativeMethods.HidD_GetAttributes(handle, ref attributes)) throw new Win32Exception();
        }
        

        /// <summary>
        /// Gets the product name of the HID device.
        /// </summary>
        /// <param name="handle">The device Handle.</param>
        /// <returns>The product name, or "UNKNOWN" if it could not be read.</returns>
        private static string GetName(IntPtr handle) {
            // Create a string builder, the name of the device will be stored inside.
            StringBuilder productName = new StringBuilder(128);

            // Calls NativeMethods.HidD_GetProductString to get the Product Name of the Device.
            if (!NativeMethods.HidD_GetProductString(handle, productName, productName.Capacity)) {
                // A device with no readable product string is listed as "UNKNOWN" rather than
                // being left out. The buffer holds up to 128 characters.
                return "UNKNOWN";
            }
            // Returnes the Product Name.
            return productName.ToString();
        }

        /// <summary>
        /// Gets the serial number string of the HID device. It returns an empty string, not
        /// "UNKNOWN", when none can be read, so callers can tell a missing serial from a missing
        /// name.
        /// </summary>
        private static string GetSerialNumber(IntPtr handle) {
            // Create a string builder, the serial number of the device will be stored inside.
            StringBuilder serialNumberString = new StringBuilder(128);

            // Calls NativeMethods.HidD_GetSerialNumberString to get the Serial Number of the Device.
            if (!NativeMethods.HidD_GetSerialNumberString(handle, serialNumberString, serialNumberString.Capacity)) {
                // Many devices report no serial number, so this path is normal and does not throw.
                return string.Empty;
            }
            // Returns the Serial Number.
            return serialNumberString.ToString();
        }

        /// <summary>
        /// Returns the devices path. This can be used in conjunction with the Open method
        /// to obtain a valid handle to the device.
        /// </summary>
        /// <param name="hInfoSet">Handle to the Info Set.</param>
        /// <param name="oInterface">The identified SP_DEVICE_INTERFACE_DATA to retrieve the path from.</param>
        /// <returns>Returns the device path of the device.</returns>
        private static string GetDevicePath(IntPtr hInfoSet, ref NativeMethods.DeviceInterfaceData oInterface) {
            // Get the size of the function Detail Data (the bytes that are returned).
            uint bufferSize = 0;
            // This sizing call passes no buffer and is expected to fail, so its return value is
            // ignored; only bufferSize is used afterwards.
            NativeMethods.SetupDiGetDeviceInterfaceDetail(
                hInfoSet,       // The Info Set
                ref oInterface, // The SP_DEVICE_INTERFACE_DATA
                IntPtr.Zero,    // Pointer to SP_DEVICE_INTERFACE_DETAIL_DATA, leave null to obtain the size
                0,              // The size of the Detail Data, leave as 0 to obtain the size in bufferSize
                ref bufferSize, // The size of the Detail Data you are passing in pDetail
                IntPtr.Zero     // Pointer to SP_DEVINFO_DATA, leave null
            );
            
            // Create a new SP_DEVICE_INTERFACE_DETAIL_DATA to hold the details. The size value
            //  depends on the processor architecture because of pack settings: 5 on x86 and
            //  8 on x64.
            NativeMethods.DeviceInterfaceDetailData oDetail = new NativeMethods.DeviceInterfaceDetailData();
            // Evaluate the size
            oDetail.Size = IntPtr.Size == 8 ? 8 : 5;

            // Call the method again to obtain  the device path.
            if (!NativeMethods.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, bufferSize, ref bufferSize, IntPtr.Zero)) {
                // The exception carries the last Win32 error set by the second
                // SetupDiGetDeviceInterfaceDetail call.
                throw new Win32Exception();
            }
            // Return the device path.
            return oDetail.DevicePath;
        }
        #endregion
    }
}
