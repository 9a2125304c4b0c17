/*
 * Drives an LED controller through the native _SetType, which takes a mode number and three
 * arguments carrying either a colour in blue, green, red order or mode-specific values. The
 * constructor looks up one Plug and Play device ID and stores the outcome in DeviceReady. Init,
 * SetColor and SwitchMode repeat their call until it returns 1, up to SetTypeTries calls, while
 * TurnOffLED sends once. SwitchMode reads the selected colour from LEDBarSetting for the modes
 * that take one.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Threading;
using PortIOLibrary;
using LEDBarLibrary.Interface;
using System.Management;
using System.Windows;

namespace LEDBarLibrary
{
    class FinTek : IMCU_LED
    {
        public enum DevStatus
        {
            Ready = 1,
            NonReady = 0
        };
        /// <summary>
        /// Each member's value is the mode number sent as _SetType's first argument, counting up
        /// from LedOff = 0, so reordering or inserting members changes what the chip receives.
        /// </summary>
        private enum FinTekMode
        {
            LedOff = 0,
            Cycling,
            Static,
            Breathing,
            Random,
            Rainbow,
            Meteor,
            lightning,
            Marquee,
            GradientColor,
            Kaleidoscope,
            Bricks,
            Pendulum,
            Waterfall

        };
        /// <summary>
        /// Holds a DevStatus value; stays 0, which is NonReady, if the constructor's query throws.
        /// </summary>
        public int DeviceReady;
        /// <summary>
        /// A return of 1 means the chip accepted the call; the retry loops treat any other value as
        /// failure.
        /// </summary>
        [DllImport("MSILedDll.dll", EntryPoint = "_SetType", CallingConvention = CallingConvention.Cdecl)]
        static extern int _SetType(int Type, int Tmp1, int Tmp2, int Tmp3);
        private string Chiptype = "Fintek";
        // A call the chip does not accept is tried again, up to SetTypeTries calls in all.
        const int SetTypeTries = 10;
        /// <summary>
        /// Milliseconds between attempts.
        /// </summary>
        const int RetryDelay = 100;

        public FinTek()
        {
            try
            {
                DeviceReady = (int)CheckFinTekDevice();
            }
            catch (Exception)
            {

            }
        }

        public void Init(bool IsSupportVGA)
        {
            // Retries RetryDelay ms apart until the chip accepts, and gives up after SetTypeTries
            // calls, so a chip that never answers does not hold the thread.
            int tries = 1;
            // tries is checked after each failed call, so with SetTypeTries at 10 there are at
            // most 10 calls and 9 sleeps, about 0.9 s, before the fixed one-second wait.
            while (_SetType(0, 170, 0, 0) != 1 && tries++ < SetTypeTries)
            {
                Thread.Sleep(RetryDelay);
            }
            // Waits one second after the init call before any further command.
            Thread.Sleep(1000);
        }

        public void SetColor(short r, short g, short b)
        {
            // Retries like Init until the chip accepts the static colour. The colour is passed in
            // b, g, r order.
            int tries = 1;
            // The shorts are widened to int with no clamping to 0–255.
            while (_SetType((int)FinTekMode.Static, b, g, r) != 1 && tries++ < SetTypeTries)
            { Thread.Sleep(RetryDelay); }

        }

        public void DynamicSetColor(int ledNumber, System.Windows.Media.Color setColor)
        {

        }

        public string ChipType()
        {
            return Chiptype;
        }

        public void SwitchMode(Mode Mode)
        {
            Color Col;
            int IsSettingSuccess = 0;
            // Here tries starts at 0 and is checked before the call, which also gives at most 10
            // calls; the sleep is skipped on the first pass.
            int tries = 0;
            // Read once before the loop, so every retry sends the same colour.
            LEDBarSetting.GetSelectedColor(out Col);
            Thread.Sleep(100);
            // Retries like Init until the chip accepts the mode.
            while (IsSettingSuccess != 1 && tries++ < SetTypeTries)
            {
                if (tries > 1) Thread.Sleep(RetryDelay);
                switch (Mode)
                {
                    case Mode.Breath:
                        IsSettingSuccess = _SetType((int)FinTekMode.Breathing, 2, 0, 0);
                        break;
                    case Mode.GradientColor:
                        IsSettingSuccess = _SetType((int)FinTekMode.GradientColor, 0, 0, 0);
                        break;
                    // Mode.Color sends nothing and counts as success at once.
                    case Mode.Color:
                        IsSettingSuccess = 1;
                        break;
                    case Mode.Random:
                        IsSettingSuccess = _SetType((int)FinTekMode.Random, Col.B, Col.G, Col.R);
                        break;
                    case Mode.Rainbow:
                        IsSettingSuccess = _SetType((int)FinTekMode.Rainbow, 0, 0, 0);
                        break;
                    case Mode.RGB_Meteor_shower:
                        IsSettingSuccess = _SetType((int)FinTekMode.Meteor, 0, 0, 0);
                        break;
                    case Mode.RGB_lightning:
                        IsSettingSuccess = _SetType((int)FinTekMode.lightning, 0, 0, 0);
                        break;
                    case Mode.RGB_Marquee:
                        IsSettingSuccess = _SetType((int)FinTekMode.Marquee, 0, 0, 0);
                        break;
                    // Audio sets static mode with a zero colour.
                    case Mode.Audio:
                        IsSettingSuccess = _SetType((int)FinTekMode.Static, 0, 0, 0);
                        break;
                    case Mode.Kaleidoscope:
                        IsSettingSuccess = _SetType((int)FinTekMode.Kaleidoscope, 0, 0, 0);
                        break;
                    case Mode.Bricks:
                        IsSettingSuccess = _SetType((int)FinTekMode.Bricks, 0, 0, 0);
                        break;
                    case Mode.Pendulum:
                        IsSettingSuccess = _SetType((int)FinTekMode.Pendulum, 0, 0, 0);
                        break;
                    case Mode.Waterfall:
                        IsSettingSuccess = _SetType((int)FinTekMode.Waterfall, Col.B, Col.G, Col.R);
                        break;
                    default:
                        // A Mode with no case here sends nothing and ends the loop.
                        IsSettingSuccess = 1;
                        break;
                }
            }

        }

        /// <summary>
        /// Sent once with no retry or result check; S3Modeoff only changes the second argument.
        /// </summary>
        public void TurnOffLED(bool S3Modeoff)
        {
            if (!S3Modeoff)
                _SetType((int)FinTekMode.LedOff, 0, 0, 0);
            else
                _SetType((int)FinTekMode.LedOff, 85, 0, 0);
        }

        public void PutPeak(int peakValue)
        {


        }

        public void KeepSetting()
        {


        }


        /// <summary>
        /// Scans every Win32_PnPEntity and stops at the first DeviceID containing the VID/PID
        /// substring below. WMI exceptions are not caught here; the constructor catches them.
        /// </summary>
        public DevStatus CheckFinTekDevice()
        {
            string deviceId = string.Empty;
            DevStatus devStatus = DevStatus.NonReady;

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    deviceId = obj["DeviceID"].ToString();
                    if (deviceId.Contains("VID_2C42&PID_1205"))
                    {
                        devStatus = DevStatus.Ready;
                        break;
                    }
                }
            }

            return devStatus;
        }
    }
}
