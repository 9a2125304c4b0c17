/*
 * Wraps native port input/output calls from inpout32.dll in stateless static methods that turn any
 * exception into a false return, so callers test a bool; IsInpOutDriverAvailable can be checked
 * before Read or Write.
 */
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace PortIO
{
    public class Inpout
    {
         //32 bit
        [DllImport("inpout32.dll", EntryPoint = "IsInpOutDriverOpen")]
        static extern uint IsInpOutDriverOpen();
        [DllImport("inpout32.dll", EntryPoint = "Out32")]
        static extern void Out32(short PortAddress, short Data);
        [DllImport("inpout32.dll", EntryPoint = "Inp32")]
        static extern short Inp32(short PortAddress);
        [DllImport("inpout32.dll", EntryPoint = "DlPortWritePortUshort")]
        static extern void DlPortWritePortUshort(short PortAddress, ushort Data);
        [DllImport("inpout32.dll", EntryPoint = "DlPortReadPortUshort")]
        static extern ushort DlPortReadPortUshort(short PortAddress);

        public static bool IsInpOutDriverAvailable()
        {
            try
            {

                // Zero from the driver check means unavailable; any nonzero value counts as open.
                if (IsInpOutDriverOpen() == 0)
                    return false;
            }
            catch
            {
                // A missing DLL or entry point throws at call time and is reported here as
                // unavailable.
                return false;
            }

            return true;
        }

        public static bool Write(short portAddr, short data)
        {

            try
            {
                // True only means no exception occurred, since Out32 returns no status.
                Out32(portAddr, data);
            }
            catch
            {
                return false;
            }
            return true;
        }
        public static bool Read(short portAddr, out short data)
        {
            // The out parameter must be set first, so a failed read yields 0.
            data = 0;
            try
            {
                data = Inp32(portAddr);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
    
}
