using PortIO;
using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
    /// <summary>
    /// Reads the CPU temperature from the Nuvoton chip: a command register turns the chip's
    /// temperature reading on or off, and the reading is one register in degrees Celsius.
    /// </summary>
    public class CPUTempHelper
    {
        const short PageAddress = 0xA00;
        const short IndexAddress = 0xA01;
        const short DataAddress = 0xA02;
        const short ClosePage = 0xFF;
        const short TempPage = 0x07;
        const short CommandIndex = 0xF0;
        const short TemperatureIndex = 0xF1;

        public enum CMDType
        {
            CMD_READ_CPU_TEMPERATURE_OFF = 0,
            CMD_READ_CPU_TEMPERATURE_ON = 1,
        }

        public static bool SendCommand(CMDType cmd)
        {
            try
            {
                LEDMutex.Acquire();
                return Inpout.Write(PageAddress, ClosePage)
                    && Inpout.Write(PageAddress, TempPage)
                    && Inpout.Write(IndexAddress, CommandIndex)
                    && Inpout.Write(DataAddress, (short)cmd)
                    && Inpout.Write(PageAddress, ClosePage);
            }
            finally
            {
                LEDMutex.Release();
            }
        }

        public static int ReadCpuTemp()
        {
            short temp;
            try
            {
                LEDMutex.Acquire();
                Inpout.Write(PageAddress, ClosePage);
                Inpout.Write(PageAddress, TempPage);
                Inpout.Write(IndexAddress, TemperatureIndex);
                Inpout.Read(DataAddress, out temp);
                Inpout.Write(PageAddress, ClosePage);
            }
            finally
            {
                LEDMutex.Release();
            }
            return temp;
        }
    }
}
