using System;
using System.Collections.Generic;
using System.Windows.Media;
using PortIOLibrary;
using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
    /// <summary>
    /// RenesasLED drives the Renesas MCU over SMBus like MCULED. The chip runs every effect
    /// itself from the mode number it is given, and renders the audio effects from the peaks the
    /// PC streams to it.
    /// </summary>
    class RenesasLED : IMCU_LED
    {
        const int SMBusBaseAddr = 0xF040;
        const int SMBusBaseAddr_SupportVGA = 0xF000;
        const uint Renesas_ID = 0x54;

        const uint ModeRegister = 0xB0;
        const uint AllRedRegister = 0xB1;
        const uint AllGreenRegister = 0xB2;
        const uint AllBlueRegister = 0xB3;
        const uint PeakRegister = 0xB4;
        const uint LEDOff = 0xFF;

        private Chiptype Chiptype = Chiptype.Renesas_R5F104;

        public void SetChiptype(Chiptype chiptype)
        {
            Chiptype = chiptype;
        }

        public void Init(bool IsSupportVGA)
        {
            SMbusUtility.SetBaseAddress(IsSupportVGA ? SMBusBaseAddr_SupportVGA : SMBusBaseAddr);
        }

        public string ChipType()
        {
            return Chiptype.ToString();
        }

        /// <summary>
        /// Select-all writes one colour to every LED; otherwise each LED gets its colour from the
        /// stored LED number list.
        /// </summary>
        public void SetColor(short r, short g, short b)
        {
            if (LEDBarSetting.GetLedSelectAll())
            {
                SMbusUtility.WriteByte(Renesas_ID, AllRedRegister, (uint)r);
                SMbusUtility.WriteByte(Renesas_ID, AllGreenRegister, (uint)g);
                SMbusUtility.WriteByte(Renesas_ID, AllBlueRegister, (uint)b);
                return;
            }
            LEDBarSetting.LoadLEDNumList();
            foreach (KeyValuePair<string, string> kvp in LEDBarSetting.LEDNumList)
            {
                DynamicSetColor(Convert.ToInt32(kvp.Key) - 1, (Color)ColorConverter.ConvertFromString(kvp.Value));
            }
        }

        /// <summary>
        /// Each LED has a 16-register block holding R, G and B.
        /// </summary>
        public void DynamicSetColor(int ledNumber, Color setColor)
        {
            uint begAddr = (uint)ledNumber << 4;
            SMbusUtility.WriteByte(Renesas_ID, begAddr, setColor.R);
            SMbusUtility.WriteByte(Renesas_ID, begAddr + 1, setColor.G);
            SMbusUtility.WriteByte(Renesas_ID, begAddr + 2, setColor.B);
        }

        public void SwitchMode(Mode Mode)
        {
            SMbusUtility.WriteByte(Renesas_ID, ModeRegister, (uint)Mode);
        }

        public void TurnOffLED(bool S3Modeoff)
        {
            SMbusUtility.WriteByte(Renesas_ID, ModeRegister, LEDOff);
        }

        /// <summary>
        /// A negative peak (no output device) is sent as silence.
        /// </summary>
        public void PutPeak(int peakValue)
        {
            SMbusUtility.WriteByte(Renesas_ID, PeakRegister, (uint)Math.Max(peakValue, 0));
        }

        public void KeepSetting()
        {
        }
    }
}
