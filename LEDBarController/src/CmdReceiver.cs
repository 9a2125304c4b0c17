/*
 * Turns numeric commands into LED bar actions on three kinds of hardware: an MCU controller, a
 * chip with an LED switch table, or one without it that needs software effects. Init detects the
 * hardware and sets the flags that every later call branches on, then applies the saved S3 setting
 * and mode. Receive and ChangeStatus route commands and power events through SetMode. SetMode
 * stops every software effect before picking a path, so at most one timer-driven effect it starts
 * is running. Close stops the effects and frees the colormap bitmaps.
 */
using System;
using System.Threading;
using LEDBarLibrary;
using Interface = LEDBarLibrary.Interface;


namespace LEDBarController
{
    internal class CmdReceiver
    {
        /// <summary>
        /// Set in Init from CheckLED_SW_TAB. When true, LedSwTab_mode handles modes and
        /// EnableSWControl is not called.
        /// </summary>
        private bool IsSupportLedSwTab = false;
        /// <summary>
        /// True only when IsSupport failed and IsSupportMCU succeeded in Init. It takes priority
        /// over the switch-table flag in SetMode and TurnOffLED.
        /// </summary>
        private bool IsSupportMCULed = false;
        /// <summary>
        /// Re-read from settings before each LEDUtil.Init call on the MCU path.
        /// </summary>
        private bool IsSupportVGA = false;

        private AudioMonitor LedAudioMonitor = new AudioMonitor();
        private AudioMonitor_Renesas ledAudioMonitor_renesas = new AudioMonitor_Renesas();
        private BreathEffect BrEffect = new BreathEffect();
        private GradientColorEffect GcEffect = new GradientColorEffect();
        private CPUTemp CPUTempMonitor = new CPUTemp();

        /// <summary>
        /// Serialises ChangeStatus calls; Receive and Init do not take this lock.
        /// </summary>
        private object lockObj = new object();

        public CmdReceiver(){}

        public void Init()
        {
            if (LEDUtil.IsSupport())
            {
                IsSupportLedSwTab = LEDUtil.CheckLED_SW_TAB();
                if (!IsSupportLedSwTab)
                {
                    LEDUtil.EnableSWControl();
                    // Waits 100 ms after enabling software control, before the S3 setting and mode
                    // are applied.
                    Thread.Sleep(100);
                }
            }
            else
            {
                if (LEDUtil.IsSupportMCU())
                {
                    IsSupportMCULed = true;
                    IsSupportVGA = LEDBarSetting.GetVGASupport();
                    LEDUtil.Init(IsSupportVGA);
                }
                else
                {
                    // With neither kind of hardware the flags stay false and no mode is applied.
                    // Receive then returns early as long as LEDUtil.IsSupport stays false.
                    return;
                }
            }

            LEDUtil.SetS3Mode(LEDBarSetting.GetS3Mode());

            InitMode();
        }

        public void Receive(int cmdValue)
        {
            // The non-short-circuit & evaluates both sides, but the outcome equals &&: commands
            // proceed if either kind of support is present.
            if (!LEDUtil.IsSupport() & !IsSupportMCULed)
            {
                return;
            }

            // Any int is cast without a check; values that match no case fall through the switch
            // and do nothing.
            LEDBarMsg.CmdType cmdType = (LEDBarMsg.CmdType)cmdValue;

            try
            {
                switch (cmdType)
                {
                    // All effect commands share one path: LEDBarMsg.Convert turns the command into
                    // a mode, and SetMode picks the hardware path for it.
                    case LEDBarMsg.CmdType.Audio:
                    case LEDBarMsg.CmdType.Breath:
                    case LEDBarMsg.CmdType.GradientColor:
                    case LEDBarMsg.CmdType.Color:
                    case LEDBarMsg.CmdType.CPUTemp:
                    case LEDBarMsg.CmdType.NOISE:
                    case LEDBarMsg.CmdType.MUSIC:
                    case LEDBarMsg.CmdType.BLINK:

                    case LEDBarMsg.CmdType.AUDIOV2:
                    case LEDBarMsg.CmdType.NUTC:
                    case LEDBarMsg.CmdType.RIPPLE:
                    case LEDBarMsg.CmdType.BUBBLE:

                    case LEDBarMsg.CmdType.NUTC_V2:
                    case LEDBarMsg.CmdType.BUBBLE_V2:

                    case LEDBarMsg.CmdType.STREAMER:
                    case LEDBarMsg.CmdType.RGB_Meteor_shower:

                    case LEDBarMsg.CmdType.SUPRACOLOR:
                    case LEDBarMsg.CmdType.Rainbow:
                    case LEDBarMsg.CmdType.WAVE:

                    case LEDBarMsg.CmdType.BREATH_V2:
                    case LEDBarMsg.CmdType.SWEETLIFE:
                    case LEDBarMsg.CmdType.AURARGB:
                    case LEDBarMsg.CmdType.Flashing:
                    case LEDBarMsg.CmdType.Random:
                    case LEDBarMsg.CmdType.RGB_lightning:
                    case LEDBarMsg.CmdType.RGB_Marquee:
                    case LEDBarMsg.CmdType.Kaleidoscope:
                    case LEDBarMsg.CmdType.Bricks:
                    case LEDBarMsg.CmdType.Waterfall:
                    case LEDBarMsg.CmdType.Pendulum:
                        SetMode(LEDBarMsg.Convert(cmdType));
                        break;
                    case LEDBarMsg.CmdType.S3ModeEnable:
                        LEDUtil.SetS3Mode(true);
                        break;
                    case LEDBarMsg.CmdType.S3ModeDisable:
                        LEDUtil.SetS3Mode(false);
                        break;
                    case LEDBarMsg.CmdType.LEDBarTurnOff:
                        TurnOffLED();
                        break;
                    case LEDBarMsg.CmdType.DynamicColorSetting:
                        DynamicSetColor();
                        break;
                    case LEDBarMsg.CmdType.INIT:
                        // Only MCU hardware reinitialises here; elsewhere INIT does nothing.
                        if (IsSupportMCULed)
                        {
                            IsSupportVGA = LEDBarSetting.GetVGASupport();
                            LEDUtil.Init(IsSupportVGA);
                            InitMode();
                        }
                        break;
                }
            }
            catch (Exception) { }
        }

        public void Close()
        {
            // Stopping the timers first means no audio monitor tick runs against a colormap that
            // is being disposed.
            Stop();
            LedAudioMonitor.Close();
            ledAudioMonitor_renesas.Close();
            GcEffect.Close();
        }

        public void ChangeStatus(bool isResume, bool isShutdown)
        {
            // MCU support is queried live from LEDUtil here rather than taken from
            // IsSupportMCULed.
            if (!LEDUtil.IsSupport() && !LEDUtil.IsSupportMCU())
            {
                return;
            }

            lock (lockObj)
            {
                if (isResume)
                {
                    // Waits 2 seconds after resume before touching the hardware. Only the "Fintek"
                    // chip is then reinitialised, with VGA off, before the saved mode and S3
                    // setting are reapplied.
                    Thread.Sleep(2000);

                    string chip = LEDUtil.GetChipType();

                    switch (chip)
                    {
                        case "Fintek":
                            LEDUtil.Init(false);
                            break;
                    }

                    // On resume the mode is applied before SetS3Mode, the reverse of the order in
                    // Init.
                    InitMode();
                    LEDUtil.SetS3Mode(LEDBarSetting.GetS3Mode());
                }
                else {
                    if (isShutdown)
                    {
                        // Shutdown stops the software effects first, so no timer lights the LEDs
                        // again after they are switched off.
                        Stop();
                        LEDUtil.TurnOffLED(true);
                    }
                    else
                    {
                        // Sleep, neither resume nor shutdown: software effects stop. An MCU bar
                        // breathes if S3 mode is on and turns off otherwise; other hardware only
                        // has its effects stopped.
                        Stop();
                        if (IsSupportMCULed)
                        {
                            if (LEDBarSetting.GetS3Mode())
                                LEDUtil.MCULED_Mode(Interface.Mode.Breath);
                            else
                            {
                                LEDUtil.TurnOffLED(true);
                            }
                        }
                    }
                  }
            }
        }

        /// <summary>
        /// Applies the saved mode, or turns the bar off when it is disabled in settings. For the
        /// two Renesas chips the LED number list is synced first. Errors are ignored, leaving the
        /// bar as the failed step left it.
        /// </summary>
        private void InitMode()
        {
            if (!LEDBarSetting.GetLedBarEnable())
            {
                TurnOffLED();
                return;
            }

            try { 
                if(IsSupportMCULed)
                {
                    string chipType = LEDUtil.GetChipType();
                    switch (chipType)
                    {
                        case "Renesas_R5F104":
                        case "Renesas_B909":
                            LEDBarSetting.SyncLEDNumList();
                            break;
                    }
                }

                LEDBarMsg.Mode mode = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
                SetMode(mode);
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Stops every software effect first, since each Start only restarts its own timer. It then
        /// prefers the MCU path, then the switch-table path, then plain hardware, the same priority
        /// Init uses for the flags.
        /// </summary>
        private void SetMode(LEDBarMsg.Mode mode)
        {
            Stop();

            if (IsSupportMCULed)
            {
                MCULED_mode(mode);
                return;
            }

            if (IsSupportLedSwTab)
            {
                LedSwTab_mode(mode);
                return;
            }

            NonLedSwTab_mode(mode);
        }

        /// <summary>
        /// On switch-table chips, breath and gradient run in the chip's own modes after the colour
        /// is blanked. Audio and CPU temperature put the chip in colour mode and are driven by
        /// software timers.
        /// </summary>
        private void LedSwTab_mode(LEDBarMsg.Mode mode)
        {
            switch (mode)
            {
                case LEDBarMsg.Mode.Audio:
                    LEDUtil.SWControl_SwitchMode(Interface.Mode.Color);
                    StartAudioMode();
                    break;
                case LEDBarMsg.Mode.Breath:
                    LEDUtil.SetColor(0, 0, 0);
                    LEDUtil.SWControl_SwitchMode(Interface.Mode.Breath);
                    break;
                case LEDBarMsg.Mode.GradientColor:
                    LEDUtil.SetColor(0, 0, 0);
                    LEDUtil.SWControl_SwitchMode(Interface.Mode.GradientColor);
                    break;
                case LEDBarMsg.Mode.CPUTemp:
                    LEDUtil.SWControl_SwitchMode(Interface.Mode.Color);
                    StartCPUTempMode();
                    break;
                default:
                    LEDUtil.SWControl_SwitchMode(Interface.Mode.Color);
                    SetColor();
                    break;
            }
        }

        /// <summary>
        /// Without a switch table every effect is timed in software; unlisted modes show the saved
        /// static colour.
        /// </summary>
        private void NonLedSwTab_mode(LEDBarMsg.Mode mode)
        {
            switch (mode)
            {
                case LEDBarMsg.Mode.Audio:
                    StartAudioMode();
                    break;
                case LEDBarMsg.Mode.Breath:
                    StartBreathMode();
                    break;
                case LEDBarMsg.Mode.GradientColor:
                    StartGradientColorMode();
                    break;
                case LEDBarMsg.Mode.CPUTemp:
                    StartCPUTempMode();
                    break;
                default:
                    SetColor();
                    break;
            }
        }

        /// <summary>
        /// Most modes are handed straight to the MCU. Audio also starts AudioMonitor, which sends
        /// colours from the peak. The NuTC, Ripple and Bubble modes start the Renesas monitor,
        /// which streams raw peaks through PutPeak, before switching the MCU mode.
        /// </summary>
        private void MCULED_mode(LEDBarMsg.Mode mode)
        {
            switch (mode)
            {
                case LEDBarMsg.Mode.Audio:
                    LEDUtil.MCULED_Mode(Interface.Mode.Audio);
                    StartAudioMode();
                    break;
                case LEDBarMsg.Mode.Breath:
                    LEDUtil.MCULED_Mode(Interface.Mode.Breath);
                    break;
                case LEDBarMsg.Mode.GradientColor:
                    LEDUtil.MCULED_Mode(Interface.Mode.GradientColor);
                    break;
                case LEDBarMsg.Mode.NoiseLight:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_NoiseLight);
                    break;
                case LEDBarMsg.Mode.Music:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Music);
                    break;
                case LEDBarMsg.Mode.Blink:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Blink);
                    break;
                case LEDBarMsg.Mode.Streamer:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Streamer);
                    break;
                case LEDBarMsg.Mode.RGB_Meteor_shower:
                    LEDUtil.MCULED_Mode(Interface.Mode.RGB_Meteor_shower);
                    break;
                case LEDBarMsg.Mode.AudioV2:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_AudioV2);
                    break;
                case LEDBarMsg.Mode.NuTC:
                    StartAudioModeRenesas();
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_NuTC);
                    break;
                case LEDBarMsg.Mode.Ripple:
                    StartAudioModeRenesas();
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Ripple);
                    break;
                case LEDBarMsg.Mode.Bubble:
                    StartAudioModeRenesas();
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Bubble);
                    break;
                case LEDBarMsg.Mode.NuTC_v2:
                    StartAudioModeRenesas();
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_NuTC_V2);
                    break;
                case LEDBarMsg.Mode.Bubble_v2:
                    StartAudioModeRenesas();
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Bubble_V2);
                    break;

                case LEDBarMsg.Mode.SupraColor:
                    LEDUtil.MCULED_Mode(Interface.Mode.SupraColor);
                    break;
                case LEDBarMsg.Mode.Rainbow:
                    LEDUtil.MCULED_Mode(Interface.Mode.Rainbow);
                    break;
                case LEDBarMsg.Mode.Wave:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Wave);
                    break;

                case LEDBarMsg.Mode.BreathV2:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Breath_V2);
                    break;
                case LEDBarMsg.Mode.SweetLife:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_SweetLife);
                    break;
                case LEDBarMsg.Mode.Flashing:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_Flash);
                    break;
                case LEDBarMsg.Mode.AuroraRGB:
                    LEDUtil.MCULED_Mode(Interface.Mode.SC_AuroraRGB);
                    break;
                case LEDBarMsg.Mode.Random:
                    LEDUtil.MCULED_Mode(Interface.Mode.Random);
                    break;
                case LEDBarMsg.Mode.RGB_lightning:
                    LEDUtil.MCULED_Mode(Interface.Mode.RGB_lightning);
                    break;
                case LEDBarMsg.Mode.RGB_Marquee:
                    LEDUtil.MCULED_Mode(Interface.Mode.RGB_Marquee);
                    break;
                case LEDBarMsg.Mode.Kaleidoscope:
                    LEDUtil.MCULED_Mode(Interface.Mode.Kaleidoscope);
                    break;
                case LEDBarMsg.Mode.Bricks:
                    LEDUtil.MCULED_Mode(Interface.Mode.Bricks);
                    break;
                case LEDBarMsg.Mode.Waterfall:
                    LEDUtil.MCULED_Mode(Interface.Mode.Waterfall);
                    break;
                case LEDBarMsg.Mode.Pendulum:
                    LEDUtil.MCULED_Mode(Interface.Mode.Pendulum);
                    break;
                default:
                    LEDUtil.MCULED_Mode(Interface.Mode.Color);
                    SetColor();
                    break;
            }
        }

        /// <summary>
        /// Stops all five effects whatever is running. CPUTemp.Stop also sends the temperature-off
        /// command each time, so every mode change sends it.
        /// </summary>
        private void Stop()
        {
            StopAudioMode();
            StopAudioModeRenesas();
            StopGradientColorMode();
            StopBreathMode();
            StopCPUTempMode();
        }

        private void StartAudioMode()
        {
            LedAudioMonitor.Start();
        }

        private void StartAudioModeRenesas()
        {
            ledAudioMonitor_renesas.Start();
        }

        private void StopAudioMode()
        {
            LedAudioMonitor.Stop();
        }

        private void StopAudioModeRenesas()
        {
            ledAudioMonitor_renesas.Stop();
        }

        private void StartGradientColorMode()
        {
            GcEffect.Start();
        }

        private void StopGradientColorMode()
        {
            GcEffect.Stop();
        }

        private void StartCPUTempMode()
        {
            CPUTempMonitor.Start();
        }

        private void StopCPUTempMode()
        {
            CPUTempMonitor.Stop();
        }

        private void StartBreathMode()
        {
            BrEffect.Start();
        }

        private void StopBreathMode()
        {
            BrEffect.Stop();
        }

        /// <summary>
        /// Falls back to the default colour when no colour has been selected.
        /// </summary>
        private void SetColor()
        {
            System.Windows.Media.Color color;

            if (!LEDBarSetting.GetSelectedColor(out color))
            {
                color = LEDBarSetting.GetDefaultColor();
            }

            LEDUtil.SetColor(color.R, color.G, color.B);
        }

        private void DynamicSetColor()
        {
            System.Windows.Media.Color color;
            if (!LEDBarSetting.GetSelectedColor(out color))
            {
                color = LEDBarSetting.GetDefaultColor();
            }

            // Sends the configured LED count along with the colour.
            int num = LEDBarSetting.GetLedNum();
            LEDUtil.DynamicSetColor(num, color);
        }

        /// <summary>
        /// Turning off differs by hardware. Switch-table chips go to colour mode and are set to
        /// black. MCU bars use TurnOffLED(false), whereas shutdown uses true. All others use
        /// LEDoff.
        /// </summary>
        private void TurnOffLED()
        {
            Stop();
            if (IsSupportLedSwTab)
            {
                LEDUtil.SWControl_SwitchMode(Interface.Mode.Color);
                LEDUtil.SetColor(0, 0, 0);
            }
            else
            {
                if (IsSupportMCULed)
                    LEDUtil.TurnOffLED(false);
                else
                    LEDUtil.LEDoff();
            }
        }
    }
}
