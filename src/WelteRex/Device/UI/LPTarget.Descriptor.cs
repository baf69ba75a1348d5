using System;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// Target Descriptors allow the application layer to supply and request information directly from the 
    /// device driver. These descriptors are set by the Driver and can be queried based on a command set
    /// </summary>
    class LPTARGET_DESCRIPTOR
    {
        #region //Descriptor Names

        public byte Version;
        public byte CmdCount;
        public byte PIDLen;
        public byte[] PID;
        public byte ROPE;
        public byte ROPD;
        /// <summary>
        /// Each flag records whether the target supports one bootloader command, and Clone copies
        /// them all as plain values.
        /// </summary>
        public bool GET_CMD;                        //Gets current version and allowable commands
        public bool GET_VER_ROPS_CMD;               //Gets the version and r/o protection status
        public bool GET_ID_CMD;                     //Gets the device's PID
        public bool SET_SPEED_CMD;                  //Used to change baud rate on initial connect
        public bool READ_CMD;                       //Used to read 1 to 256 bytes of memory
        public bool GO_CMD;                         //Jumps to code in memory specified by supplied address
        public bool WRITE_CMD;                      //Programs RAM or Flash once erased
        public bool ERASE_CMD;                      //Used to erase flash or data flash
        public bool ERASE_EXT_CMD;                  //Used to erase flash or data flash in two byte formats
        public bool WRITE_PROTECT_CMD;              //Used to write protect one or more sectors
        public bool WRITE_TEMP_UNPROTECT_CMD;       //Disables write protect on all sectors until reset
        public bool WRITE_PERM_UNPROTECT_CMD;       //Disables write protect on all sectors forever
        public bool READOUT_PERM_PROTECT_CMD;       //Enables readout protection on all sectors forever
        public bool READOUT_TEMP_UNPROTECT_CMD;     //Disables readout temporarily
        public bool READOUT_PERM_UNPROTECT_CMD;     //Disables readout permanently

        #endregion
        
        /// <summary>
        /// Creates a copy of this object
        /// </summary>
        /// <returns>copy of object</returns>
        public LPTARGET_DESCRIPTOR Clone()
        {
            // MemberwiseClone copies every value field, but PID would still point at this
            // instance's array.
            LPTARGET_DESCRIPTOR copy = (LPTARGET_DESCRIPTOR)this.MemberwiseClone();
            // A null PID stays null in the copy; no empty array is made.
            if (this.PID != null)
            {
                // A fresh array means changing the copy's PID bytes leaves this descriptor
                // untouched, and the reverse.
                copy.PID = new byte[this.PID.Length];
                System.Array.Copy(this.PID, copy.PID, this.PID.Length);
            }
            return copy;
        }
    }
}
