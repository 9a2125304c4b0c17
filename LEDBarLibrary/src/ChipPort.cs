using PortIO;
using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
    /// <summary>
    /// The Nuvoton chip's registers behind the page/index/data ports, reached the way HDDLEDUtil
    /// reaches the drive light: select the page, write the index, then the data port, and close
    /// with page 0xFF, all under LEDMutex.
    /// </summary>
    class ChipPort
    {
        const short PageAddress = 0xA00;
        const short IndexAddress = 0xA01;
        const short DataAddress = 0xA02;
        const short ClosePage = 0xFF;

        public static bool Write(short page, short index, short value)
        {
            try
            {
                LEDMutex.Acquire();
                return Inpout.Write(PageAddress, ClosePage)
                    && Inpout.Write(PageAddress, page)
                    && Inpout.Write(IndexAddress, index)
                    && Inpout.Write(DataAddress, value)
                    && Inpout.Write(PageAddress, ClosePage);
            }
            finally
            {
                LEDMutex.Release();
            }
        }

        public static short Read(short page, short index)
        {
            short value;
            try
            {
                LEDMutex.Acquire();
                Inpout.Write(PageAddress, ClosePage);
                Inpout.Write(PageAddress, page);
                Inpout.Write(IndexAddress, index);
                Inpout.Read(DataAddress, out value);
                Inpout.Write(PageAddress, ClosePage);
            }
            finally
            {
                LEDMutex.Release();
            }
            return value;
        }
    }
}
