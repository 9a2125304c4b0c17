using System.Threading;
using PortIO;

namespace PortIOLibrary
{
    /// <summary>
    /// SMBus host controller access through the port I/O driver. Registers sit at the base
    /// address set by SetBaseAddress: host status +0, host control +2, host command +3, slave
    /// address +4 and data 0 +5.
    /// </summary>
    public class SMbusUtility
    {
        const int HostStatus = 0;
        const int HostControl = 2;
        const int HostCommand = 3;
        const int SlaveAddress = 4;
        const int HostData0 = 5;

        const short ClearStatus = 0xFF;
        // Byte-data protocol (0x08) with the start bit (0x40).
        const short StartByteData = 0x48;
        const short StatusDone = 0x02;
        // Device error, bus collision and failed.
        const short StatusError = 0x1C;
        const int MaxPolls = 100;

        private static int BaseAddress;

        public static void SetBaseAddress(int baseAddress)
        {
            BaseAddress = baseAddress;
        }

        /// <summary>
        /// Writes one data byte to a command register of the slave. Returns false when the
        /// controller reports an error or does not finish within the poll limit.
        /// </summary>
        public static bool WriteByte(uint slave, uint command, uint data)
        {
            Write(HostStatus, ClearStatus);
            Write(SlaveAddress, (short)((slave << 1) & 0xFE));
            Write(HostCommand, (short)(command & 0xFF));
            Write(HostData0, (short)(data & 0xFF));
            Write(HostControl, StartByteData);

            for (int i = 0; i < MaxPolls; i++)
            {
                short status;
                if (!Inpout.Read(Port(HostStatus), out status) || (status & StatusError) != 0)
                    return false;
                if ((status & StatusDone) != 0)
                    return true;
                Thread.Sleep(1);
            }
            return false;
        }

        private static short Port(int offset)
        {
            return unchecked((short)(BaseAddress + offset));
        }

        private static void Write(int offset, short value)
        {
            Inpout.Write(Port(offset), value);
        }
    }
}
