/*
 * Drives LEDs on a microcontroller at SMBus address 0x52 by writing register bytes through
 * SMbusUtility, after Init has picked the SMBus base address. Colours go to registers 0xE0–0xE3
 * for every LED at once, or to a four-register block per LED. The IsThreadAudio flag is set by
 * Audio mode or SetThreadAudio and cleared by each SwitchMode; while set, it makes SetColor use
 * the all-LED registers instead of the saved per-LED colours.
 */
using System;
using System.Collections.Generic;
using PortIOLibrary;
using LEDBarLibrary.Interface;
using System.Windows.Media;

namespace LEDBarLibrary
{
	class MCULED : IMCU_LED
	{
		const int SMBusBaseAddr = 0xF040;
		const int SMBusBaseAddr_SupportVGA = 0xF000;
		const uint MCU_ID = 0x52;
		bool IsThreadAudio = false;
		private string Chiptype = "Renesas";


		public void Init(bool IsSupportVGA)
		{
			if (IsSupportVGA == true)
			{
				SMbusUtility.SetBaseAddress(SMBusBaseAddr_SupportVGA);
			}
			else
			{
				SMbusUtility.SetBaseAddress(SMBusBaseAddr);
			}
		}

		public string ChipType()
		{
			return Chiptype;
		}

		public void SetThreadAudio()
		{
			IsThreadAudio = true;
		}

		public void SetColor(short r, short g, short b)
		{
			// Selecting all LEDs takes priority over IsThreadAudio and the saved list.
			if (LEDBarSetting.GetLedSelectAll())
			{
				SMbusUtility.WriteByte(MCU_ID, 0xE0, (uint)r);
				SMbusUtility.WriteByte(MCU_ID, 0xE1, (uint)g);
				SMbusUtility.WriteByte(MCU_ID, 0xE2, (uint)b);
				SMbusUtility.WriteByte(MCU_ID, 0xE3, 0x3F);
				return;
			}
			if (IsThreadAudio)
			{
				SMbusUtility.WriteByte(MCU_ID, 0xE0, (uint)r);
				SMbusUtility.WriteByte(MCU_ID, 0xE1, (uint)g);
				SMbusUtility.WriteByte(MCU_ID, 0xE2, (uint)b);
				SMbusUtility.WriteByte(MCU_ID, 0xE3, 0x3F);
			}
			else
			{
				// The r, g, b arguments are unused here. Each saved entry has a 1-based LED number
				// as key and a colour string that ColorConverter parses; an unparsable string
				// throws.
				LEDBarSetting.LoadLEDNumList();
				foreach (KeyValuePair<string, string> kvp in LEDBarSetting.LEDNumList)
				{
					int ledNum = Convert.ToInt32(kvp.Key) - 1;
					System.Windows.Media.Color setColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(kvp.Value);
					DynamicSetColor(ledNum, setColor);
				}
			}
		}
		public void DynamicSetColor(int ledNumber, System.Windows.Media.Color setColor)
		{
			if (ledNumber == 0xE0) //for all LED
			{
				SMbusUtility.WriteByte(MCU_ID, 0xE0, setColor.R);
				SMbusUtility.WriteByte(MCU_ID, 0xE1, setColor.G);
				SMbusUtility.WriteByte(MCU_ID, 0xE2, setColor.B);
				SMbusUtility.WriteByte(MCU_ID, 0xE3, 0x3F);
				return;
			}

			// Each LED owns 16 register addresses, of which four are written; for example, key "2"
			// gives ledNumber 1 and writes R, G, B to 0x10–0x12 and 0x3F to 0x13.
			var begAddr = ledNumber << 4;
			var addr_R = begAddr + 0x00;
			var addr_G = begAddr + 0x00 + 1;
			var addr_B = begAddr + 0x00 + 2;
			var addr_EN = begAddr + 0x03;

			SMbusUtility.WriteByte(MCU_ID, (uint)addr_R, setColor.R);
			SMbusUtility.WriteByte(MCU_ID, (uint)addr_G, setColor.G);
			SMbusUtility.WriteByte(MCU_ID, (uint)addr_B, setColor.B);
			SMbusUtility.WriteByte(MCU_ID, (uint)addr_EN, 0x3F);
		}

		public void SwitchMode(Mode Mode)
		{
			// Every mode change starts with this 0xE4 write, the same one TurnOffLED sends.
			SMbusUtility.WriteByte(MCU_ID, 0xE4, 0x00);
			IsThreadAudio = false;
			switch (Mode)
			{
				case Mode.Breath:
					SMbusUtility.WriteByte(MCU_ID, 0xE0, 0xFF);
					SMbusUtility.WriteByte(MCU_ID, 0xE1, 0x00);
					SMbusUtility.WriteByte(MCU_ID, 0xE2, 0x00);
					SMbusUtility.WriteByte(MCU_ID, 0xE3, 0x3F);
					SMbusUtility.WriteByte(MCU_ID, 0xE5, 0x0A);
					break;
				case Mode.Random:
					SMbusUtility.WriteByte(MCU_ID, 0xE6, 0x00);
					break;
				case Mode.Rainbow:
					SMbusUtility.WriteByte(MCU_ID, 0xE7, 0x00);
					break;
				case Mode.RGB_Meteor_shower:
					SMbusUtility.WriteByte(MCU_ID, 0xED, 0x0F);
					SMbusUtility.WriteByte(MCU_ID, 0xD0, 0x01);
					break;
				case Mode.RGB_lightning:
					SMbusUtility.WriteByte(MCU_ID, 0xEE, 0x07);
					break;
				case Mode.RGB_Marquee:
					SMbusUtility.WriteByte(MCU_ID, 0xE0, 0xFF);
					SMbusUtility.WriteByte(MCU_ID, 0xE1, 0x00);
					SMbusUtility.WriteByte(MCU_ID, 0xE2, 0x00);
					SMbusUtility.WriteByte(MCU_ID, 0xE3, 0x3F);
					SMbusUtility.WriteByte(MCU_ID, 0xEF, 0x00);
					break;
				case Mode.Audio:
					IsThreadAudio = true;
					break;
				// Color, GradientColor and any unlisted Mode get only that first write.
				case Mode.Color:
					break;
				case Mode.GradientColor:
					break;

			}
		}

		/// <summary>
		/// S3Modeoff is ignored.
		/// </summary>
		public void TurnOffLED(bool S3Modeoff)
		{
			SMbusUtility.WriteByte(MCU_ID, 0xE4, 0x00);
		}

		public void PutPeak(int peakValue)
		{
		}

		public void KeepSetting()
		{
		}


	}
}
