/*
 * Switches the LED setting by writing page 0x08, index 0x22 and a data byte to ports 0xA00–0xA02,
 * framed by page 0xFF writes, while holding LEDMutex; 0x00 enables and 0x80 disables.
 */
using PortIO;
using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
	public class HDDLEDUtil
	{
		const short PageAddress = 0xA00;
		const short IndexAddress = 0xA01;
		const short DataAddress = 0xA02;

		public static void SetHDDLEDEnable(bool isEnable)
		{
			try
			{
				LEDMutex.Acquire();
				Inpout.Write(PageAddress, 0xFF);
				Inpout.Write(PageAddress, 0x08);
				Inpout.Write(IndexAddress, 0x22);
				if (isEnable == true)
				{
					Inpout.Write(DataAddress, 0x00);
				}
				else
				{
					Inpout.Write(DataAddress, 0x80);
				}
				Inpout.Write(PageAddress, 0xFF);
			}
			catch
			{
			}
			finally
			{
				LEDMutex.Release();
			}
		}

	}
}
