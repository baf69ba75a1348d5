using log4net;
using System;
using System.IO.Ports;
using System.Threading;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// Flashes the CC1310 radio chip (1.BIN, 3.BIN) through its ROM serial bootloader: 115200 8N1, sync 0x55 0x55,
    /// packets [size][checksum][command, data], answered by ACK 0x00 0xCC or NACK 0x00 0x33.
    /// </summary>
    public class CC1310Flash : FlashBase
    {
        private const int baudRate = 115200;
        private const uint FLASH_BASE_ADDRESS = 0x00000000;
        private const uint SECTOR_SIZE = 4096;
        private const int MAX_DATA_SIZE = 248; // at most 252 per packet, a multiple of 4

        private const byte COMMAND_DOWNLOAD = 0x21;
        private const byte COMMAND_GET_STATUS = 0x23;
        private const byte COMMAND_SEND_DATA = 0x24;
        private const byte COMMAND_SECTOR_ERASE = 0x26;
        private const byte COMMAND_RET_SUCCESS = 0x40;
        private const byte ACK = 0xCC;
        private const int SUCCESS = 0;

        #region Overrides
        /// <summary>
        /// Waits for the chip to start its bootloader after the reset, then opens the port with empty buffers.
        /// </summary>
        public override int InitCommunication(SerialPort myPort)
        {
            Thread.Sleep(1000);
            myPort.Open();
            myPort.DiscardInBuffer();
            myPort.DiscardOutBuffer();
            return SUCCESS;
        }

        /// <summary>
        /// Sets the port to the bootloader's 115200 8N1, holds BOOT low and pulses RESET so the chip starts its bootloader.
        /// </summary>
        public override void GPIOForStart(SerialPort myPort, ILog logger)
        {
            if (myPort.IsOpen)
                myPort.Close();
            myPort.BaudRate = baudRate;
            myPort.ReadTimeout = 1000;
            myPort.Parity = Parity.None;
            myPort.Open();

            IntPtr comHandle = ComHandle(myPort);
            SetGPIO(comHandle, 1, false); // BOOT low: bootloader backdoor
            Thread.Sleep(500);
            SetGPIO(comHandle, 0, false); // RESET
            Thread.Sleep(500);
            SetGPIO(comHandle, 0, true);
            Thread.Sleep(500);
            myPort.Close();
        }

        /// <summary>
        /// Syncs the bootloader's baud rate and erases the 4 KB sectors that memSize covers.
        /// </summary>
        public override int flashErase(SerialPort myPort, uint memSize)
        {
            myPort.Write(new byte[] { 0x55, 0x55 }, 0, 2);
            if (!ReadAck(myPort))
                return -1;

            myPort.ReadTimeout = 15000;
            uint sectors = (memSize + SECTOR_SIZE - 1) / SECTOR_SIZE;
            for (uint i = 0; i < sectors; i++)
            {
                if (!SendCommand(myPort, COMMAND_SECTOR_ERASE, Address(FLASH_BASE_ADDRESS + i * SECTOR_SIZE)))
                    return -1;
                OnRaiseProgressEvent(new ProgressEventArgs((int)(100 * (i + 1) / sectors)));
            }
            return SUCCESS;
        }

        /// <summary>
        /// Announces the image (address, size) with DOWNLOAD, then sends it in SEND_DATA blocks, each checked by GET_STATUS.
        /// </summary>
        public override int flashWrite(SerialPort myPort, byte[] pvWrite)
        {
            byte[] download = new byte[8];
            Array.Copy(Address(FLASH_BASE_ADDRESS), download, 4);
            Array.Copy(Address((uint)pvWrite.Length), 0, download, 4, 4);
            if (!SendCommand(myPort, COMMAND_DOWNLOAD, download))
                return -1;

            for (int offset = 0; offset < pvWrite.Length; offset += MAX_DATA_SIZE)
            {
                byte[] block = new byte[Math.Min(MAX_DATA_SIZE, pvWrite.Length - offset)];
                Array.Copy(pvWrite, offset, block, 0, block.Length);
                if (!SendCommand(myPort, COMMAND_SEND_DATA, block))
                    return -1;
                OnRaiseProgressEvent(new ProgressEventArgs((offset + block.Length) * 100 / pvWrite.Length));
            }
            return SUCCESS;
        }

        /// <summary>
        /// Releases BOOT and resets the chip so it starts the written application, then closes the port.
        /// </summary>
        public override void GPIOForFinish(SerialPort myPort)
        {
            IntPtr comHandle = ComHandle(myPort);
            SetGPIO(comHandle, 1, true);
            Thread.Sleep(500);
            SetGPIO(comHandle, 0, false);
            Thread.Sleep(500);
            SetGPIO(comHandle, 0, true);
            Thread.Sleep(500);
            myPort.Close();
        }

        /// <summary>
        /// After a failed step: opens the port if needed and restarts the chip from flash.
        /// </summary>
        public override void restoreRestart(SerialPort myPort)
        {
            if (!myPort.IsOpen)
                myPort.Open();
            GPIOForFinish(myPort);
        }
        #endregion

        #region Privates Methods
        private static byte[] Address(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Sends one packet and, once it is acknowledged, asks GET_STATUS whether the command succeeded.
        /// </summary>
        private static bool SendCommand(SerialPort port, byte command, byte[] data)
        {
            if (!SendPacket(port, command, data))
                return false;
            if (!SendPacket(port, COMMAND_GET_STATUS, new byte[0]))
                return false;
            // the status comes as a packet [size][checksum][status], which is acknowledged
            int size = ReadNonZero(port);
            byte checksum = (byte)port.ReadByte();
            byte status = (byte)port.ReadByte();
            for (int i = 3; i < size; i++)
                port.ReadByte();
            port.Write(new byte[] { 0x00, ACK }, 0, 2);
            return size >= 3 && checksum == status && status == COMMAND_RET_SUCCESS;
        }

        private static bool SendPacket(SerialPort port, byte command, byte[] data)
        {
            byte[] packet = new byte[data.Length + 3];
            packet[0] = (byte)packet.Length;
            packet[2] = command;
            Array.Copy(data, 0, packet, 3, data.Length);
            for (int i = 2; i < packet.Length; i++)
                packet[1] += packet[i];
            port.Write(packet, 0, packet.Length);
            return ReadAck(port);
        }

        private static bool ReadAck(SerialPort port)
        {
            return ReadNonZero(port) == ACK;
        }

        private static int ReadNonZero(SerialPort port)
        {
            int b;
            while ((b = port.ReadByte()) == 0)
                ;
            return b;
        }
        #endregion
    }
}
