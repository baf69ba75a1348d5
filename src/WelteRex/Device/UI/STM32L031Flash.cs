/*
 * Erases and programs a microcontroller's flash through its serial bootloader protocol.
 * GPIOForStart sets up the port (115200 baud, even parity), steps SetGPIO with long pauses and
 * leaves the port closed, and InitCommunication reopens and flushes it. flashErase binds that port
 * to the static Cur_COM, sends the 0x7F init byte to learn the ACK variant, asks for the supported
 * commands and chip id, and erases 128-byte pages one at a time. flashWrite then sends the image
 * in 256-byte Write Memory frames over the same Cur_COM. GPIOForFinish and restoreRestart step
 * SetGPIO again and close the port. Cur_COM, Target, pCmds, family, ACK and NACK are static, so
 * every instance shares them, and each protocol step waits for the chip's ACK before the next part
 * goes out.
 */
using log4net;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// Fills FlashBase's hooks: some drive the base class's ComHandle and SetGPIO, the rest speak
    /// the bootloader protocol over Cur_COM, and progress goes out as a percentage through
    /// OnRaiseProgressEvent.
    /// </summary>
    public class STM32L031Flash : FlashBase
    {


        /// <summary>
        /// GPIOForStart applies this with even parity and a 1000 ms read timeout; InitCommunication
        /// reopens the port without changing these settings.
        /// </summary>
        private int baudRate = 115200; // la vitesse de communication
        /// <summary>
        /// Milliseconds; flashErase puts it on both ReadTimeout and WriteTimeout before erasing,
        /// until ExtendedErase lowers the read timeout to 3000.
        /// </summary>
        private int timeout = 15000;  // le timeout 

        //les adresses à lire 
        private uint ADDR_F1_OPB = (0x1FFFF800);
        private uint ADDR_F2_OPB = (0x1FFFF800 - 14336);
        private uint ADDR_L1_OPB = (0x1ff80000);

        private uint ADDR_USER_OPB = (0x1FFFF800);   // USER data
        private uint ADDR_DATA_OPB = (0x1FFFF800 + 4); // DATA0, DATA1

        private uint ADDR_RDP_OPB = (0x1FFFF800);  // RDP (Read protection)

        private uint ADDR_WRP0_OPB = (0x1FFFF800 + 8);  // WRP0 (Writing protection), 

        private uint ADDR_WRP2_OPB = (0x1FFFF800 + 12);   // WRP2 (Writing protection)

        /// <summary>
        /// One less than the largest block: WriteMemory splits data into MAX_DATA_SIZE + 1 = 256
        /// byte blocks, and a 256-byte block goes on the wire with count byte 255.
        /// </summary>
        private uint MAX_DATA_SIZE = 256 - 1;

        /* STBL returned values */
        public const byte INIT_CON = 0x7F; // Init communication character which is sent to the target
        private const byte GET_CMD = 0x00; // GET command (used to read product ID)
        private const byte GET_VER_ROPS_CMD = 0x01; // GET version & Read Protection Status commande    
        private const byte GET_ID_CMD = 0x02; // GET ID command (used to read product ID)
        private const byte SET_SPEED_CMD = 0x03; // not implemented
        private const byte READ_CMD = 0x11; // Read Memory command. Used to read from the user flash, SRAM, SYSTEM memories and option bytes
        private const byte GO_CMD = 0x21; // GO command
        private const byte WRITE_CMD = 0x31; // Write Memory command. Used to write in the RAM or user flash memories area.
        private const byte ERASE_CMD = 0x43; // Erase command or Extended Erase command.
        private const byte ERASE_EXT_CMD = 0x44; // Erase command or Extended Erase command.
        private const byte WRITE_PROTECT_CMD = 0x63; // Write protection command (global set/reset protection on some device)
        private const byte WRITE_TEMP_UNPROTECT_CMD = 0x71; // Write temporary unprotection command (global reset protection )
        private const byte WRITE_PERM_UNPROTECT_CMD = 0x73; // Write permanent unprotection command (global reset protection )
        private const byte READOUT_PROTECT_CMD = 0x82; // Readout protection command (global and individual set/reset protection)
        private const byte READOUT_TEMP_UNPROTECT_CMD = 0x91; // Readout temporary unprotection command
        private const byte READOUT_PERM_UNPROTECT_CMD = 0x92; // Readout permanent unprotection command 
        /// <summary>
        /// The byte-returning helpers (Send_RQ, STBL_Init_BL, STBL_GET, STBL_GET_ID) report SUCCESS
        /// or one of the codes below, while the int-returning methods report SUCCESS or -1.
        /// </summary>
        private const byte SUCCESS = 0x00;
        private const byte ERROR_OFFSET = 0x00;
        private const byte COM_ERROR_OFFSET = 0x00;
        private const byte NO_CON_AVAILABLE = 0x01; // no serial communicaton available
        private const byte COM_ALREADY_OPENED = 0x02; // serial communicaton already opened
        private const byte CANT_OPEN_COM = 0x03;  // can't open serial communicaton 
        private const byte SEND_FAIL = 0x04; // send failed
        private const byte READ_FAIL = 0x05; // read failed
        private const byte SYS_MEM_ERROR_OFFSET = 0x10; // system memory error offset
        private const byte CANT_INIT_BL = 0x11; // can't init bootloader 
        private const byte UNREOGNIZED_DEVICE = 0x12; // unrecognized device
        private const byte CMD_NOT_ALLOWED = 0x13; // command not allowed
        private const byte CMD_FAIL = 0x14; // command fail
        private const byte PROGRAM_ERROR_OFFSET = 0x20; // programming error offset
        private const byte INPUT_PARAMS_ERROR = 0x21; // input parameters error
        private const byte INPUT_PARAMS_MEMORY_ALLOCATION_ERROR = 0x22; // input parameters memory allocation error
        private const byte LIB_LOADING_ERROR = 0x23; // library loading error
        /* Default values */
        private static byte ACK = 0x79;
        /// <summary>
        /// ACK and NACK are static, so every instance sees the values that STBL_Init_BL stored
        /// last; each acknowledgement check in this class compares against ACK.
        /// </summary>
        private static byte NACK = 0x1F;
        /// <summary>
        /// Per-instance protocol variant set by STBL_Init_BL; it decides whether command
        /// complements and checksums are sent and how long the frames in Send_RQ are.
        /// </summary>
        private ACKS ACK_VALUE = ACKS.ST79;

        /// <summary>
        /// The port every protocol method uses. flashErase assigns it, so flashWrite, which ignores
        /// its own port argument, depends on flashErase having run first.
        /// </summary>
        private static SerialPort Cur_COM;
        /// <summary>
        /// Descriptor from the last answered GET, GET_ID or GET version exchange in Send_RQ; later
        /// commands start from a clone of it, so the command flags found by GET carry over.
        /// </summary>
        private static LPTARGET_DESCRIPTOR Target;
        /// <summary>
        /// Family number that STBL_GET_ID picks from the chip id; an id not in its table leaves it
        /// unchanged.
        /// </summary>
        private static int family;

        private const bool SHOW_OK = true;
        private const bool SHOW_KO = true;

        /// <summary>
        /// One flag per bootloader command code, set when the connected chip listed that code in
        /// its GET reply.
        /// </summary>
        private struct Commands
        {
            public bool GET_CMD;
            public bool GET_VER_ROPS_CMD;
            public bool GET_ID_CMD;
            public bool SET_SPEED_CMD;
            public bool READ_CMD;
            public bool GO_CMD;
            public bool WRITE_CMD;
            public bool ERASE_CMD;
            public bool ERASE_EXT_CMD;
            public bool WRITE_PROTECT_CMD;
            public bool WRITE_TEMP_UNPROTECT_CMD;
            public bool WRITE_PERM_UNPROTECT_CMD;
            public bool READOUT_PROTECT_CMD;
            public bool READOUT_TEMP_UNPROTECT_CMD;
            public bool READOUT_PERM_UNPROTECT_CMD;

        }
        /// <summary>
        /// Filled by STBL_GET and read by ErasePage to choose between the plain and the extended
        /// erase.
        /// </summary>
        private static Commands pCmds = new Commands();




        #region Overrides
        /// <summary>
        /// Waits 3.5 s in all, opens the port and empties both buffers, so bytes left from the
        /// reset phase are not later read as an ACK. SerialPort.Open throws if the port is already
        /// open; GPIOForStart closes it before returning. Returns SUCCESS whenever Open succeeds.
        /// </summary>
        public override int InitCommunication(SerialPort myPort)
        {
            Thread.Sleep(2000);
            Thread.Sleep(1500); // TIR3 low duration required to exit bootloader 
                                //* then bootloader will perform power-on reset
                                //* wait for target power-on-reset
            myPort.Open();
            myPort.DiscardInBuffer();
            myPort.DiscardOutBuffer();

            return SUCCESS;
        }

        /// <summary>
        /// Closes the port if it is open, applies baud rate, parity and read timeout, reopens it
        /// and steps SetGPIO with pauses, then closes it for InitCommunication to reopen. The
        /// sleeps add up to 12.2 seconds.
        /// </summary>
        public override void GPIOForStart(SerialPort myPort, ILog logger)
        {
            if (myPort.IsOpen)
                myPort.Close();
            myPort.BaudRate = baudRate;
            myPort.ReadTimeout = 1000;
            myPort.Parity = Parity.Even;
            myPort.Open();

            Thread.Sleep(2000);

            // GPIO - RESET/BOOT - exit bootloader
            IntPtr comHandle = ComHandle(myPort);

            Thread.Sleep(2000);
            SetGPIO(comHandle, 1, false);

            // 2nd phase : set flash mode and start application
            Thread.Sleep(2000);

            SetGPIO(comHandle, 0, false); // Boot= 0b

            Thread.Sleep(2000); // TIR3 low duration required to reboot in flash mode

            Thread.Sleep(2000);

            SetGPIO(comHandle, 0, true);

            Thread.Sleep(2000);

            Thread.Sleep(200);  // Prevent issue with incorrect reading on first Get command
            myPort.Close();
        }

        /// <summary>
        /// Binds myPort as Cur_COM, sends the init byte, reads the supported-command list and chip
        /// id, then erases page by page. memSize is in bytes and is rounded up to whole 128-byte
        /// pages numbered from 0. Returns -1 if GET fails or any page fails; a GET failure closes
        /// the port, while a page failure leaves it open.
        /// </summary>
        public override int flashErase(SerialPort myPort, uint memSize)
        {
            Cur_COM = myPort;

            // Sets ACK_VALUE and ACK from the chip's first reply; STBL_GET sends GET only when
            // this found the 0x79 variant, and otherwise returns SUCCESS with pCmds unchanged.
            STBL_Init_BL();

            byte version = 0;
            byte result = STBL_GET(ref version, ref pCmds);
            // Runs before the GET result is tested and relies on Target filled by the GET exchange
            // above; its effect here is setting family.
            STBL_GET_ID();

            if (result != SUCCESS)
            {

                if (Cur_COM.IsOpen)
                {
                    Cur_COM.Close();
                }

                return -1;
            }

            Cur_COM.ReadTimeout = timeout;
            Cur_COM.WriteTimeout = timeout;

            uint SectorSize = 128;

            // Page count is memSize / 128 rounded up: memSize 1000 gives 7 with remainder 104, so
            // 8 pages, numbered 0 to 7.
            uint Nbsectors = memSize / SectorSize;
            if (memSize % SectorSize != 0)
            {
                Nbsectors++;
            }

            for (uint Cur_j = 0; Cur_j < Nbsectors; Cur_j++)
            {
                if (ErasePage(Cur_j) == -1)
                {
                    return -1;
                }

                // Percent of pages done, by integer division: with 8 pages the first erase reports
                // 12 and the last 100.
                OnRaiseProgressEvent(new ProgressEventArgs((int)(100 * (Cur_j + 1) / Nbsectors)));
            }

            // Raised even when memSize is 0 and the loop erased nothing.
            OnRaiseProgressEvent(new ProgressEventArgs(100));

            return SUCCESS;
        }


        public override int flashWrite(SerialPort myPort, byte[] pvWrite)
        {
            // The image is written from this address upward with no further offset.
            uint FLASH_BASE_ADDRESS = 0x08000000;// 134217728, // 0x8000000
            // Writes through Cur_COM, not myPort, so the port and ACK set up by flashErase are
            // what this call uses.
            return WriteMemory(FLASH_BASE_ADDRESS, pvWrite, 0, pvWrite.Length);
        }
        #endregion

        #region Privates Methods

        /// <summary>
        /// Builds the chip id from the GET_ID reply, first byte most significant, and maps it to
        /// family. It asks twice, first with no buffer to learn the length and then to copy the
        /// bytes, and each call sends its own GET_ID command. Example: reply bytes 0x04, 0x17 give
        /// id 0x0417 and family 4. Returns 0 if the first request fails.
        /// </summary>
        private uint STBL_GET_ID()
        {
            byte len = 0;

            if (STBL_GET_ID(out len, null) != SUCCESS)
                return 0;

            byte[] pid = new byte[len];

            if (STBL_GET_ID(out len, pid) != SUCCESS)
                return pid[0];

            uint id = 0;
            for (int i = 0; i < len; i++)
            {
                // Shifting before adding keeps earlier bytes in the high end; an id longer than
                // four bytes pushes its first bytes out of the uint.
                id <<= 8;
                id += pid[i];
            }

            switch (id)
            {
                case 0x25966041:
                    family = 3;
                    break;
                case 0x416:
                case 0x436:
                case 0x427:
                case 0x429:
                case 0x437:
                case 0x417:
                case 0x447:
                case 0x425:
                case 0x457:
                    family = 4;
                    break;
                case 0x411:
                case 0x413:
                case 0x419:
                case 0x423:
                case 0x433:
                case 0x443:
                case 0x421:
                case 0x441:
                case 0x434:
                case 0x458:
                case 0x449:
                case 0x451:
                    family = 5;
                    break;
                case 0x440:
                case 0x432:
                case 0x422:
                case 0x444:
                case 0x448:
                case 0x438:
                case 0x445:
                case 0x439:
                case 0x446:
                case 0x442:
                    family = 6;
                    break;
                case 0x415:
                    family = 7;
                    break;
            }

            return id;
        }

        /// <summary>
        /// Steps SetGPIO with 1 s pauses between calls, three seconds of sleeps in all, then closes
        /// the port.
        /// </summary>
        public override void GPIOForFinish(SerialPort myPort)
        {
            IntPtr comHandle = ComHandle(myPort);

            // 3rd phase : set flash mode and start application
            SetGPIO(comHandle, 1, true);

            // RESET Target
            Thread.Sleep(1000);
            SetGPIO(comHandle, 0, false);
            Thread.Sleep(1000);
            SetGPIO(comHandle, 0, true);
            Thread.Sleep(1000);
            myPort.Close();
        }

        /// <summary>
        /// Opens the port if needed, steps SetGPIO four times 1 s apart and closes the port; no
        /// bootloader command is sent.
        /// </summary>
        public override void restoreRestart(SerialPort myPort)
        {
            // 1st phase : start and force boot in flash mode
            if (!myPort.IsOpen)
            {
                myPort.Open();
            }
            // GPIO - RESET/BOOT - exit bootloader
            IntPtr comHandle = ComHandle(myPort);

            SetGPIO(comHandle, 1, true);   // Boot= 1b
            Thread.Sleep(1000); // 50ms min duration
            SetGPIO(comHandle, 2, true);   // Boot= x1b pour n'avoir que RESET
            Thread.Sleep(1000);

            // 2nd phase : set flash mode and start application
            SetGPIO(comHandle, 0, false); // Boot= 0b
            Thread.Sleep(1000); // TIR3 low duration required to reboot in flash mode
            SetGPIO(comHandle, 0, true);
            Thread.Sleep(1000); ;

            myPort.Close();
        }

        /// <summary>
        /// Sends one GET_ID request and reports the id length in size; when pID is given the id
        /// bytes are copied into it, so it must hold at least size bytes. size stays 0 on any
        /// failure.
        /// </summary>
        private byte STBL_GET_ID(out byte size, byte[] pID)
        {
            size = 0;

            if (!Cur_COM.IsOpen)
            {
                return NO_CON_AVAILABLE;
            }

            // Relies on Target from an earlier GET exchange, which flashErase runs first; if GET
            // did not list GET_ID nothing is sent.
            if (Target.GET_ID_CMD == false)
            {
                return CMD_NOT_ALLOWED;
            }

            // Send_RQ replaces this fresh descriptor with a clone of Target and writes PID and
            // PIDLen into that clone.
            var rQ = new LPSTBL_Request();
            rQ._target = new LPTARGET_DESCRIPTOR();
            rQ._cmd = GET_ID_CMD;

            var status = Send_RQ(rQ);

            if (status != SUCCESS)
            {
                return status;
            }

            size = rQ._target.PIDLen;

            if (pID != null)
            {
                System.Array.Copy(rQ._target.PID, pID, size);
            }

            return SUCCESS;
        }

        /// <summary>
        /// Sends one bootloader command and handles its reply by pRQ._cmd, reading _address,
        /// _length, _data, _nbSectors or _wbSectors as that command needs. Each send or expected
        /// byte ends the call at the first mismatch with SEND_FAIL, READ_FAIL, CMD_NOT_ALLOWED or
        /// CMD_FAIL, and the rest of the exchange is not sent. Answered GET, GET_ID and GET version
        /// replies replace the static Target.
        /// </summary>
        private byte Send_RQ(LPSTBL_Request pRQ)
        {
            byte datalen = 1;
            byte[] rQ_Buffer;

            uint i;

            if (!Cur_COM.IsOpen)
            {
                return NO_CON_AVAILABLE;
            }

            // Created on first use so the branches below can clone it.
            if (Target == null)
                Target = new LPTARGET_DESCRIPTOR();

            rQ_Buffer = new byte[2];
            rQ_Buffer[0] = pRQ._cmd;

            // In the 0x79 variant the command byte goes out with its complement, e.g. GET_ID 0x02
            // is sent as 0x02 0xFD; otherwise only the command byte is sent.
            if (ACK_VALUE == ACKS.ST79)
            {
                rQ_Buffer[1] = (byte)~pRQ._cmd; // CFR AN2606
                datalen = 2;
            }

            if (Cur_COM_sendData(datalen, 0, rQ_Buffer) != datalen)
            {
                return SEND_FAIL;
            }

            datalen = 1;
            // The first ACK is skipped only for GET version in the 0x75 variant; for every other
            // command a byte other than ACK gives CMD_NOT_ALLOWED.
            if (pRQ._cmd != GET_VER_ROPS_CMD || ACK_VALUE != ACKS.ST75)
            {
                rQ_Buffer = new byte[1];

                if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                {
                    return READ_FAIL;
                }

                if (rQ_Buffer[0] != ACK)
                {
                    return CMD_NOT_ALLOWED;
                }
            }

            switch (pRQ._cmd)
            {
                // Reply: number of command codes, bootloader version, that many codes, then ACK.
                // Each known code sets its flag on the descriptor and unknown codes are ignored.
                case GET_CMD:
                    rQ_Buffer = new byte[1];

                    /* Number of bytes */
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }
                    pRQ._target.CmdCount = rQ_Buffer[0];

                    /* Version */
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }
                    pRQ._target.Version = rQ_Buffer[0];

                    rQ_Buffer = new byte[pRQ._target.CmdCount];

                    if (Cur_COM_receiveData(pRQ._target.CmdCount, rQ_Buffer) != pRQ._target.CmdCount)
                    {
                        return READ_FAIL;
                    }
                    for (i = 0; i < pRQ._target.CmdCount; i++)
                    {
                        switch (rQ_Buffer[i])
                        {
                            case GET_CMD:
                                pRQ._target.GET_CMD = true;
                                break;
                            case GET_VER_ROPS_CMD:
                                pRQ._target.GET_VER_ROPS_CMD = true;
                                break;
                            case GET_ID_CMD:
                                pRQ._target.GET_ID_CMD = true;
                                break;
                            case READ_CMD:
                                pRQ._target.READ_CMD = true;
                                break;
                            case GO_CMD:
                                pRQ._target.GO_CMD = true;
                                break;
                            case WRITE_CMD:
                                pRQ._target.WRITE_CMD = true;
                                break;
                            case ERASE_CMD:
                                pRQ._target.ERASE_CMD = true;
                                break;
                            case ERASE_EXT_CMD:
                                pRQ._target.ERASE_EXT_CMD = true;
                                break;
                            case WRITE_PROTECT_CMD:
                                pRQ._target.WRITE_PROTECT_CMD = true;
                                break;
                            case WRITE_TEMP_UNPROTECT_CMD:
                                pRQ._target.WRITE_TEMP_UNPROTECT_CMD = true;
                                break;
                            case WRITE_PERM_UNPROTECT_CMD:
                                pRQ._target.WRITE_PERM_UNPROTECT_CMD = true;
                                break;
                            case READOUT_PROTECT_CMD:
                                pRQ._target.READOUT_PERM_PROTECT_CMD = true;
                                break;
                            case READOUT_TEMP_UNPROTECT_CMD:
                                pRQ._target.READOUT_TEMP_UNPROTECT_CMD = true;
                                break;
                            case READOUT_PERM_UNPROTECT_CMD:
                                pRQ._target.READOUT_PERM_UNPROTECT_CMD = true;
                                break;
                        }
                    }

                    /* ACK */
                    rQ_Buffer = new byte[1];

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }
                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    // copy to struct target
                    Target = pRQ._target.Clone();

                    break;
                // Reply: version, two bytes stored as ROPE and ROPD, then ACK, all kept on a clone
                // of Target.
                case GET_VER_ROPS_CMD:
                    pRQ._target = Target.Clone();
                    rQ_Buffer = new byte[1];

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }
                    pRQ._target.Version = rQ_Buffer[0];

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }
                    pRQ._target.ROPE = rQ_Buffer[0];

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    pRQ._target.ROPD = rQ_Buffer[0];

                    /* ACK */
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    // copy to struct target
                    Target = pRQ._target.Clone();

                    break;
                case GET_ID_CMD:
                    pRQ._target = Target.Clone();
                    rQ_Buffer = new byte[1];

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    // The length byte is one less than the number of id bytes that follow: 0x01
                    // means two bytes.
                    pRQ._target.PIDLen = (byte)(rQ_Buffer[0] + 1);

                    rQ_Buffer = new byte[pRQ._target.PIDLen];
                    if (Cur_COM_receiveData(pRQ._target.PIDLen, rQ_Buffer) != pRQ._target.PIDLen)
                    {
                        return READ_FAIL;
                    }

                    pRQ._target.PID = new byte[pRQ._target.PIDLen];
                    System.Array.Copy(rQ_Buffer, pRQ._target.PID, pRQ._target.PIDLen);

                    /* ACK */
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    // copy to struct target
                    Target = pRQ._target.Clone();

                    break;

                // Sends the address as four bytes, most significant first, plus their XOR in the
                // 0x79 variant, then the byte count minus one and its complement, and reads
                // _length bytes into _data, which must be at least that long.
                case READ_CMD:
                    pRQ._target = Target.Clone();

                    if (ACK_VALUE == ACKS.ST79)
                    {
                        datalen = 5;
                    }
                    else
                    {
                        datalen = 4;
                    }
                    rQ_Buffer = new byte[5];

                    /* Target address */
                    rQ_Buffer[0] = (byte)((pRQ._address >> 24) & 0xFF);
                    // Example: address 0x1234 goes out as 00 00 12 34 with checksum 0x12 ^ 0x34 =
                    // 0x26.
                    uint readAddressChecksum = (uint)(0 ^ rQ_Buffer[0]);
                    rQ_Buffer[1] = (byte)((pRQ._address >> 16) & 0xFF);
                    readAddressChecksum = readAddressChecksum ^ rQ_Buffer[1];
                    rQ_Buffer[2] = (byte)((pRQ._address >> 8) & 0xFF);
                    readAddressChecksum = readAddressChecksum ^ rQ_Buffer[2];
                    rQ_Buffer[3] = (byte)((pRQ._address >> 0) & 0xFF);
                    readAddressChecksum = readAddressChecksum ^ rQ_Buffer[3];
                    rQ_Buffer[4] = (byte)(readAddressChecksum & 0xFF);

                    if (Cur_COM_sendData(datalen, 0, rQ_Buffer) != datalen)
                    {
                        return SEND_FAIL;
                    }

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    /* N + 1 byte */
                    rQ_Buffer[0] = (byte)(pRQ._length - 1);

                    /* inverse N + 1 byte */
                    rQ_Buffer[1] = (byte)~(pRQ._length - 1);

                    // In the 0x79 variant both count and complement go out and another ACK is
                    // awaited; otherwise only the count is sent and the data follows directly.
                    if (ACK_VALUE == ACKS.ST79)
                    {
                        datalen = 2;
                    }
                    else
                    {
                        datalen = 1;
                    }

                    if (Cur_COM_sendData(datalen, 0, rQ_Buffer) != datalen)
                    {
                        return SEND_FAIL;
                    }

                    if (ACK_VALUE == ACKS.ST79)
                    {
                        if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                        {
                            return READ_FAIL;
                        }

                        if (rQ_Buffer[0] != ACK)
                        {
                            return CMD_FAIL;
                        }
                    }

                    /* read data */
                    if (Cur_COM_receiveData(pRQ._length, pRQ._data) != pRQ._length)
                    {
                        return READ_FAIL;
                    }

                    break;
                // Sends the start address framed as in READ and reads one reply byte; only a
                // failed read is reported, because the byte's value is not compared with ACK.
                case GO_CMD:
                    pRQ._target = Target.Clone();
                    uint goAddressChecksum = 0;

                    if (ACK_VALUE == ACKS.ST79)
                    {
                        datalen = 5;
                    }
                    else
                    {
                        datalen = 4;
                    }
                    rQ_Buffer = new byte[5];

                    /* Target address */
                    rQ_Buffer[0] = (byte)((pRQ._address >> 24) & 0xFF);
                    goAddressChecksum = (uint)(0 ^ rQ_Buffer[0]);
                    rQ_Buffer[1] = (byte)((pRQ._address >> 16) & 0xFF);
                    goAddressChecksum = goAddressChecksum ^ rQ_Buffer[1];
                    rQ_Buffer[2] = (byte)((pRQ._address >> 8) & 0xFF);
                    goAddressChecksum = goAddressChecksum ^ rQ_Buffer[2];
                    rQ_Buffer[3] = (byte)((pRQ._address >> 0) & 0xFF);
                    goAddressChecksum = goAddressChecksum ^ rQ_Buffer[3];
                    rQ_Buffer[4] = (byte)(goAddressChecksum & 0xFF);

                    if (Cur_COM_sendData(datalen, 0, rQ_Buffer) != datalen)
                    {
                        return SEND_FAIL;
                    }

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    break;
                // Address frame and ACK as in READ, then count minus one, the data and, in the
                // 0x79 variant, a checksum, followed by a last ACK.
                case WRITE_CMD:
                    pRQ._target = Target.Clone();
                    uint writeAddressChecksum = 0;
                    if (ACK_VALUE == ACKS.ST79)
                    {
                        datalen = 5;
                    }
                    else
                    {
                        datalen = 4;
                    }
                    rQ_Buffer = new byte[5];

                    /* Target address */
                    rQ_Buffer[0] = (byte)((pRQ._address >> 24) & 0xFF);
                    writeAddressChecksum = (uint)(0 ^ rQ_Buffer[0]);
                    rQ_Buffer[1] = (byte)((pRQ._address >> 16) & 0xFF);
                    writeAddressChecksum = writeAddressChecksum ^ rQ_Buffer[1];
                    rQ_Buffer[2] = (byte)((pRQ._address >> 8) & 0xFF);
                    writeAddressChecksum = writeAddressChecksum ^ rQ_Buffer[2];
                    rQ_Buffer[3] = (byte)((pRQ._address >> 0) & 0xFF);
                    writeAddressChecksum = writeAddressChecksum ^ rQ_Buffer[3];
                    rQ_Buffer[4] = (byte)(writeAddressChecksum & 0xFF);

                    if (Cur_COM_sendData(datalen, 0, rQ_Buffer) != datalen)
                    {
                        return SEND_FAIL;
                    }

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    byte checksum = 0;

                    /* N + 1 data */
                    rQ_Buffer[0] = (byte)(pRQ._length - 1);
                    // The checksum starts from the count byte and, in the 0x79 variant, takes in
                    // every data byte by XOR: data 01 02 gives count 0x01 and checksum 0x01 ^ 0x01
                    // ^ 0x02 = 0x02.
                    checksum = rQ_Buffer[0];

                    /* send N */
                    if (Cur_COM_sendData(1, 0, rQ_Buffer) != 1)
                    {
                        return SEND_FAIL;
                    }

                    if (ACK_VALUE == ACKS.ST79)
                    {
                        for (i = 0; i < pRQ._length; i++)
                        {
                            checksum ^= pRQ._data[i];
                        }
                    }

                    /* send data */
                    if (Cur_COM_sendData(pRQ._length, 0, pRQ._data) != pRQ._length)
                    {
                        return SEND_FAIL;
                    }

                    /* send cksum */
                    if (ACK_VALUE == ACKS.ST79)
                    {
                        rQ_Buffer[0] = checksum;
                        if (Cur_COM_sendData(1, 0, rQ_Buffer) != 1)
                        {
                            return SEND_FAIL;
                        }
                    }

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    break;

                case ERASE_EXT_CMD:
                    // A _wbSectors whose high byte is 0xFF selects a global erase, sent as its two
                    // bytes plus their XOR; any other value is a page count followed by the page
                    // numbers from _data.
                    pRQ._target = Target.Clone();

                    /* special erase commands - not (st7, st70, and st75) */
                    /* special */
                    if ((pRQ._wbSectors & 0x0000FF00) != 0x0000FF00)
                    {
                        /* checksum divided by two*/
                        byte crc = (byte)((pRQ._wbSectors - 1) >> 8);
                        crc = (byte)(crc ^ (pRQ._wbSectors - 1));
                        // Sized for _length two-byte page numbers plus two count bytes and the
                        // checksum; slots not written stay 0xFF.
                        rQ_Buffer = Enumerable.Repeat((byte)0xFF, pRQ._length * 2 + 3).ToArray();
                        rQ_Buffer[0] = (byte)((pRQ._wbSectors - 1) >> 8);
                        rQ_Buffer[1] = (byte)(pRQ._wbSectors - 1);
                        // _data holds each 16-bit page number low byte first; the loop swaps each
                        // pair so it goes out high byte first and XORs both into crc. Example: one
                        // page with _data 05 00 gives 00 00 00 05 and crc 0x05.
                        for (int j = 2; j <= pRQ._wbSectors * 2; j += 2)
                        {
                            rQ_Buffer[j] = pRQ._data[j - 1];
                            rQ_Buffer[j + 1] = pRQ._data[j - 2];
                            crc ^= pRQ._data[j - 1];
                            crc ^= pRQ._data[j - 2];
                        }
                        rQ_Buffer[pRQ._wbSectors * 2 + 2] = crc;
                    }
                    /* global */
                    else
                    {
                        rQ_Buffer = new byte[3];
                        rQ_Buffer[0] = (byte)(pRQ._wbSectors >> 8);
                        rQ_Buffer[1] = (byte)(pRQ._wbSectors);
                        rQ_Buffer[2] = (byte)(rQ_Buffer[0] ^ rQ_Buffer[1]);
                    }

                    if (ACK_VALUE == ACKS.ST79)
                    {
                        datalen = 3;
                    }
                    else
                    {
                        datalen = 1;
                    }

                    // Sends two bytes per page plus 3 in the 0x79 variant or 1 otherwise; for a
                    // global erase _length must be 0 so only the three-byte buffer is sent.
                    if (Cur_COM_sendData(pRQ._length * 2 + datalen, 0, rQ_Buffer) != (pRQ._length * 2 + datalen))
                    {
                        return SEND_FAIL;
                    }

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    break;

                case ERASE_CMD:
                    // _nbSectors 0xFF is a global erase sent as 0xFF 0x00; any other value sends
                    // count minus one, the page bytes from _data and their XOR.
                    pRQ._target = Target.Clone();

                    /* erase commands (st7, st70, and st75) */
                    /* special */
                    if (pRQ._nbSectors != 0xFF)
                    {
                        // Example: pages 3 and 4 give count byte 0x01 and crc 0x01 ^ 0x03 ^ 0x04 =
                        // 0x06.
                        byte crc = (byte)(pRQ._nbSectors - 1);

                        rQ_Buffer = Enumerable.Repeat((byte)0xFF, pRQ._length + 2).ToArray();
                        rQ_Buffer[0] = (byte)(pRQ._nbSectors - 1);
                        for (int j = 1; j <= pRQ._nbSectors; j++)
                        {
                            rQ_Buffer[j] = pRQ._data[j - 1];
                            crc ^= pRQ._data[j - 1];
                        }
                        rQ_Buffer[pRQ._nbSectors + 1] = crc;
                    }
                    /* global */
                    else
                    {
                        rQ_Buffer = new byte[2];
                        rQ_Buffer[0] = pRQ._nbSectors;
                        rQ_Buffer[1] = (byte)~pRQ._nbSectors;
                    }

                    if (ACK_VALUE == ACKS.ST79)
                    {
                        datalen = 2; /* includes checksum with ACK_VALUE=st79 */
                    }
                    else { datalen = 1; }

                    // Sends _length plus 2 in the 0x79 variant or plus 1 otherwise; for a global
                    // erase _length must be 0 so only the two-byte buffer goes out.
                    if (Cur_COM_sendData(pRQ._length + datalen, 0, rQ_Buffer) != (pRQ._length + datalen))
                    {
                        return SEND_FAIL;
                    }

                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }

                    break;


                // Framed like the page list of ERASE, but the checksum is always sent and exactly
                // _length + 2 bytes go out, whatever the variant.
                case WRITE_PROTECT_CMD:
                    {
                        pRQ._target = Target.Clone();
                        byte crc = (byte)(0 ^ (pRQ._nbSectors - 1));

                        rQ_Buffer = new byte[pRQ._length + 2];
                        rQ_Buffer[0] = (byte)(pRQ._nbSectors - 1);
                        for (int j = 1; j <= pRQ._nbSectors; j++)
                        {
                            rQ_Buffer[j] = pRQ._data[j - 1];
                            crc ^= pRQ._data[j - 1];
                        }
                        rQ_Buffer[pRQ._nbSectors + 1] = crc;

                        if (Cur_COM_sendData(pRQ._length + 2, 0, rQ_Buffer) != (pRQ._length + 2))
                        {
                            return SEND_FAIL;
                        }

                        if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                        {
                            return READ_FAIL;
                        }

                        if (rQ_Buffer[0] != ACK)
                        {
                            return CMD_FAIL;
                        }
                    }
                    break;

                // These commands expect only a second ACK after the first one.
                case WRITE_TEMP_UNPROTECT_CMD:
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }
                    break;

                case WRITE_PERM_UNPROTECT_CMD:
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }
                    break;

                case READOUT_PROTECT_CMD:
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }
                    break;

                case READOUT_TEMP_UNPROTECT_CMD:
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }
                    break;

                case READOUT_PERM_UNPROTECT_CMD:
                    if (Cur_COM_receiveData(1, rQ_Buffer) != 1)
                    {
                        return READ_FAIL;
                    }

                    if (rQ_Buffer[0] != ACK)
                    {
                        return CMD_FAIL;
                    }
                    break;
                default:
                    break;
            }

            return SUCCESS;
        }

        /// <summary>
        /// Sends GET only in the 0x79 variant and copies the supported-command flags into pCmds and
        /// the version into Version; in any other variant it returns SUCCESS and leaves both
        /// unchanged. SET_SPEED_CMD is never set, since the GET reply handling has no case for it.
        /// </summary>
        private byte STBL_GET(ref byte Version, ref Commands pCmds)
        {
            if (!Cur_COM.IsOpen)
            {
                return NO_CON_AVAILABLE;
            }

            if (ACK_VALUE == ACKS.ST79)
            {
                LPSTBL_Request rQ = new LPSTBL_Request();

                rQ._target = new LPTARGET_DESCRIPTOR();
                rQ._cmd = GET_CMD;
                var status = Send_RQ(rQ);

                if (status != SUCCESS)
                {
                    return status;
                }

                Version = rQ._target.Version;
                pCmds.GET_CMD = rQ._target.GET_CMD;
                pCmds.GET_VER_ROPS_CMD = rQ._target.GET_VER_ROPS_CMD;
                pCmds.GET_ID_CMD = rQ._target.GET_ID_CMD;
                pCmds.READ_CMD = rQ._target.READ_CMD;
                pCmds.GO_CMD = rQ._target.GO_CMD;
                pCmds.WRITE_CMD = rQ._target.WRITE_CMD;
                pCmds.ERASE_CMD = rQ._target.ERASE_CMD;
                pCmds.ERASE_EXT_CMD = rQ._target.ERASE_EXT_CMD;
                pCmds.WRITE_PROTECT_CMD = rQ._target.WRITE_PROTECT_CMD;
                pCmds.WRITE_TEMP_UNPROTECT_CMD = rQ._target.WRITE_TEMP_UNPROTECT_CMD;
                pCmds.WRITE_PERM_UNPROTECT_CMD = rQ._target.WRITE_PERM_UNPROTECT_CMD;
                pCmds.READOUT_PROTECT_CMD = rQ._target.READOUT_PERM_PROTECT_CMD;
                pCmds.READOUT_TEMP_UNPROTECT_CMD = rQ._target.READOUT_TEMP_UNPROTECT_CMD;
                pCmds.READOUT_PERM_UNPROTECT_CMD = rQ._target.READOUT_PERM_UNPROTECT_CMD;
            }
            return SUCCESS;
        }


        private static void write_debug_info(string msg, int page, uint addr, float size, string status)
        {
            // The short form is chosen when page, addr and size are all zero, the form with page,
            // hex address and size otherwise; [OK] appears only when status is exactly "OK".
            if ((page == 0) && (addr == 0) && (size == 0))
            {
                if (status == "OK")
                {
                    string str = string.Format("{0} \t\t\t\t [OK] \n", msg);
                }
                else
                {
                    string str = string.Format("{0} \t\t\t\t [KO] \n", msg);
                }
            }
            else
            {
                if (status == "OK")
                {
                    string str = string.Format("{0} \t page/sector {1} \t @0x {2:X8} \t size {3:F2}(KB) \t [OK] \n", msg, page, addr, size);
                }
                else
                {
                    string str = string.Format("{0} \t page/sector {1} \t @0x {2:X8} \t size {3:F2}(KB) \t [KO] \n", msg, page, addr, size);
                }
            }
        }

        /// <summary>
        /// Sends 0x7F once and reads the chip's answer to pick the protocol variant, skipping a
        /// first reply of 0x00 and using the next byte. 0x75 and 0x79 set ACK_VALUE, ACK and NACK;
        /// any other byte sets ACK_VALUE to UNDEFINED, stores that byte as ACK and returns
        /// UNREOGNIZED_DEVICE.
        /// </summary>
        private byte STBL_Init_BL()
        {
            byte[] txBuffer;


            if (!Cur_COM.IsOpen)
            {
                return NO_CON_AVAILABLE;
            }

            /* INIT_CON_CHAR (since bootloaded initialization) */
            txBuffer = new byte[1];
            txBuffer[0] = INIT_CON;
            if (Cur_COM_sendData(1, 0, txBuffer) != 1)
            {
                return SEND_FAIL;
            }

            if (Cur_COM_receiveData(1, txBuffer) != 1)
            {
                return READ_FAIL;
            }

            if (txBuffer[0] == 0x00)
            {
                /* version err or val */
                if (Cur_COM_receiveData(1, txBuffer) != 1)
                {
                    return READ_FAIL;
                }
            }

            switch (txBuffer[0])
            {
                case 0x75:
                    ACK_VALUE = ACKS.ST75;
                    ACK = 0x75;
                    NACK = 0x3F;
                    break;

                case 0x79:
                    ACK_VALUE = ACKS.ST79;
                    ACK = 0x79;
                    NACK = 0x1F;
                    break;

                default:
                    ACK_VALUE = ACKS.UNDEFINED;
                    ACK = txBuffer[0];
                    return UNREOGNIZED_DEVICE;
            }

            return SUCCESS;
        }

        /// <summary>
        /// Uses the plain erase if pCmds lists it, else the extended one; returns -1 when pCmds has
        /// neither flag.
        /// </summary>
        private int ErasePage(uint pageNumber)
        {
            if (pCmds.ERASE_CMD)
            {
                if (Erase(pageNumber) == -1)
                {
                    return -1;
                }
            }
            else if (pCmds.ERASE_EXT_CMD)
            {
                if (ExtendedErase(pageNumber) == -1)
                {
                    return -1;
                }
            }
            else
                return -1;

            return SUCCESS;
        }

        /// <summary>
        /// Erases one page with the extended erase: command and complement, ACK, then count 0x0000
        /// for one page, the page number as 16 bits high byte first and their XOR, then ACK. Page
        /// numbers above 0xFFFF lose their high bits.
        /// </summary>
        private int ExtendedErase(uint pageNumber)
        {
            byte[] Erase = new byte[7];
            byte[] buffer = new byte[1];
            Erase[0] = ERASE_EXT_CMD;
            // ComputeChecksum starts from 0xFF, so for the single byte 0x44 it yields 0xBB, the
            // complement.
            Erase[1] = ComputeChecksum(Erase, 0, 1);
            Erase[2] = 0x00;
            Erase[3] = 0x00;

            //tbs ce sont les adresses demandées par l'utilisateur
            Erase[4] = (byte)(pageNumber >> 8);
            Erase[5] = (byte)(pageNumber);
            // Inverting cancels the 0xFF start and leaves the plain XOR of bytes 2 to 5: page
            // 0x0102 gives 00 00 01 02 and checksum 0x03.
            Erase[6] = (byte)~ComputeChecksum(Erase, 2, 5);

            try
            {
                //Step 1.
                Cur_COM_sendData(2, 0, Erase);
                //Step 2.
                Cur_COM_receiveData(1, buffer);
                if (buffer[0] != ACK)
                {
                    return -1;
                }
                // Bytes 2 to 6: count, page number and checksum.
                Cur_COM_sendData(5, 2, Erase);
                // Stays on the port after return, so later reads, later pages included, use 3000
                // ms instead of the 15000 set in flashErase.
                Cur_COM.ReadTimeout = 3000;
                //Step 4
                if (Cur_COM_receiveData(1, buffer) != 1 || buffer[0] != ACK)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                // Rethrows unchanged; Cur_COM_sendData and Cur_COM_receiveData already catch port
                // exceptions and return -1, and a failed read leaves buffer[0] at 0, which fails
                // the ACK test for either known ACK value.
                throw;
            }

            return SUCCESS;
        }


        /// <summary>
        /// XOR of count bytes from offset, starting from 0xFF, so the result is the complement of
        /// the plain XOR; callers apply ~ when they need the plain XOR.
        /// </summary>
        private byte ComputeChecksum(byte[] data, int offset, int count)
        {
            byte checksum = 0xFF;

            for (int i = offset; i < (count + offset); i++)
            {
                checksum ^= data[i]; // same as C code
            }

            return checksum;
        }



        /// <summary>
        /// Writes buf consecutively from address in blocks of at most 256 bytes, moving the address
        /// and the offset forward by the same amount after each block. Stops with -1 at a block that fails.
        /// </summary>
        public int WriteMemory(uint address, byte[] buf, int offset, int size)
		{
			// nbytes keeps the starting size for the progress percentage while size is counted
			// down.
			int written = 0;
			int nbytes = size;

			while (size > 0)
			{
				// Example: 600 bytes go as 256, 256 and 88, reporting 42, 85 and 100 percent. A
				// size of 0 writes nothing and raises no progress.
				int toWrite = (int)System.Math.Min(size, MAX_DATA_SIZE + 1);

				if (Write(address, buf, offset, toWrite) == -1)
					return -1;

				size -= toWrite;
				offset += toWrite;
				address += (uint)toWrite;

				written += toWrite;

				OnRaiseProgressEvent(new ProgressEventArgs(written * 100 / nbytes));
			}
			return SUCCESS;
		}


        /// <summary>
        /// Sends one Write Memory frame: command byte and complement, four address bytes with
        /// checksum, then N-1, the data and a closing checksum. Each step waits for the ACK the
        /// bootloader returns before the next part is sent; a missing ACK ends the call with -1.
        /// </summary>
        private int Write(uint address, byte[] data, int offset, int length)
        {
            // Frame layout: [0] command, [1] complement, [2..5] address high byte first, [6]
            // address XOR, [7] count minus one, [8] checksum over count and data.
            byte[] Begin_write = new byte[9];
            byte[] Ack = new byte[1];
            Begin_write[0] = WRITE_CMD;
            // For 0x31 this gives 0xCE.
            Begin_write[1] = ComputeChecksum(Begin_write, 0, 1);
            Begin_write[2] = (byte)((address >> 24) & 0xff);
            Begin_write[3] = (byte)((address >> 16) & 0xff);
            Begin_write[4] = (byte)((address >> 8) & 0xff);
            Begin_write[5] = (byte)((address >> 0) & 0xff);
            // The ~ cancels ComputeChecksum's 0xFF start, so for 0x08000000 the checksum is 0x08.
            Begin_write[6] = (byte)~ComputeChecksum(Begin_write, 2, 4);
            Begin_write[7] = (byte)((length - 1) & 0xff);
            // The same cancellation leaves the XOR of byte 7 and every data byte, e.g. count 0x01
            // with data 01 02 gives 0x02. length must be 1 to 256 for byte 7 to carry length - 1.
            Begin_write[8] = (byte)(~(ComputeChecksum(data, offset, length) ^ Begin_write[7]) & 0xff);

            try
            {
                //Step 1.
                Cur_COM_sendData(2, 0, Begin_write);
                //Step 2.
                Cur_COM_receiveData(1, Ack);
                // A failed read leaves Ack[0] at 0, which is not ACK for either known variant, so
                // a timeout also ends with -1.
                if (Ack[0] != ACK)
                {
                    return -1;
                }

                //Step 3.
                Cur_COM_sendData(5, 2, Begin_write);

                //Step 4
                if (Cur_COM_receiveData(1, Ack) != 1 || Ack[0] != ACK)
                {
                    return -1;
                }

                //Step 5.
                Cur_COM_sendData(1, 7, Begin_write);

                //Step 6.
                Cur_COM_sendData(length, offset, data);

                //Step 7.  
                Cur_COM_sendData(1, 8, Begin_write);

                //Step 8.  
                if (Cur_COM_receiveData(1, Ack) != 1 || Ack[0] != ACK)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return SUCCESS;
        }

        /// <summary>
        /// Erases one page with the plain erase: command and complement, ACK, then count byte 0 for
        /// one page, the page number and its checksum, then ACK. Only the low 8 bits of pageNumber
        /// are sent.
        /// </summary>
        private int Erase(uint pageNumber)
        {
            byte[] Erase = new byte[5];
            byte[] Acknowledge = new byte[1];
            Erase[0] = ERASE_CMD;
            Erase[1] = ComputeChecksum(Erase, 0, 1);
            Erase[2] = 0x00;
            Erase[3] = (byte)(pageNumber);
            // ComputeChecksum over 00 and the page byte, inverted, equals the page byte itself:
            // page 5 gives checksum 0x05.
            Erase[4] = (byte)~ComputeChecksum(Erase, 2, 2);
            try
            {
                //Step 1.
                Cur_COM_sendData(2, 0, Erase);
                //Step 2.
                Cur_COM_receiveData(1, Acknowledge);
                if (Acknowledge[0] != ACK)
                {
                    return -1;
                }
                // Bytes 2 to 4: count, page and checksum.
                Cur_COM_sendData(3, 2, Erase);

                //Step 4
                if (Cur_COM_receiveData(1, Acknowledge) != 1 || Acknowledge[0] != ACK)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return SUCCESS;
        }

        #endregion

        #region COMMUNICATION

        /// <summary>
        /// Returns len when Write completes and -1 when it throws, e.g. on a write timeout; callers
        /// compare the result with the count they expect.
        /// </summary>
        private int Cur_COM_sendData(int len, int offset, byte[] rQ_Buffer)
        {
            try
            {
                Cur_COM.Write(rQ_Buffer, offset, len);
            }
            catch (Exception ex)
            {
                return -1;
            }

            return len;
        }

        /// <summary>
        /// Returns the count SerialPort.Read delivered, 0 for a null buffer, or -1 when Read
        /// throws, such as on a read timeout. Read can deliver fewer bytes than lg, and Send_RQ
        /// treats any count other than the one asked for as READ_FAIL.
        /// </summary>
        private int Cur_COM_receiveData(uint lg, byte[] data)
        {
            int i = 0;

            if (lg < 0 || data == null)
            {
                return 0;
            }

            try
            {
                i = Cur_COM.Read(data, 0, (int)lg);
            }
            catch (Exception ex)
            {
                return -1;
            }

            return i;
        }

        #endregion
    }

    /// <summary>
    /// Parameters and result of one Send_RQ call: command code, address, byte count, page counts
    /// for the erase and write-protect frames, data buffer, and the descriptor the reply is stored
    /// in.
    /// </summary>
    internal class LPSTBL_Request
    {
        public byte _cmd;
        /// <summary>
        /// 16 bits wide, so the two high address bytes Send_RQ sends for READ, GO and WRITE are
        /// always 0.
        /// </summary>
        public ushort _address;
        /// <summary>
        /// Byte count for READ and WRITE, sent as count minus one; for the erase and write-protect
        /// frames it sizes the buffer and the number of bytes sent.
        /// </summary>
        public ushort _length;
        /// <summary>
        /// Page count for ERASE and WRITE_PROTECT, sent as count minus one; 0xFF selects the global
        /// ERASE.
        /// </summary>
        public byte _nbSectors;
        public LPTARGET_DESCRIPTOR _target;
        public byte[] _data;
        /// <summary>
        /// Page count for the extended erase, or a global code when its high byte is 0xFF.
        /// </summary>
        public ushort _wbSectors;
    }
}
