namespace LEDBarLibrary
{
    /// <summary>
    /// Reads the CPU temperature from the Nuvoton chip: a command register turns the chip's
    /// temperature reading on or off, and the reading is one register in degrees Celsius.
    /// </summary>
    public class CPUTempHelper
    {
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
            return ChipPort.Write(TempPage, CommandIndex, (short)cmd);
        }

        public static int ReadCpuTemp()
        {
            return ChipPort.Read(TempPage, TemperatureIndex);
        }
    }
}
