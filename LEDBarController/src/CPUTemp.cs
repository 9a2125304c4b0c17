/*
 * Colours the LED bar by CPU temperature through a three-state timer loop. In Init, ticks every
 * 500 ms ask CPUTempHelper to enable temperature reading and keep the bar black until that command
 * succeeds. Preparing moves the timer to 5 seconds. From then on, each tick reads the temperature,
 * caps it at 100 and uses it directly as a colormap column. Stop halts the timer, returns to Init
 * and sends the disable command, so the next Start repeats the handshake.
 */
using LEDBarLibrary;
using System;
using System.Threading;
using System.Windows.Forms;

namespace LEDBarController
{
    class CPUTemp
    {
        private enum State
        {
            Init,
            Preparing,
            Running
        };

        private readonly System.Windows.Forms.Timer UpdateColorTimer = new System.Windows.Forms.Timer();
        private const int INIT_INTERVAL = 500; //ms
        private const int UPDATE_INTERVAL = 5000; //ms

        private int ColormapOffset;
        private State CurState;
        private Colormap colorMap = new Colormap(Colormap.Mode.CPUTemp);

        public CPUTemp()
        {
        }

        public void Start()
        {
            // Start leaves CurState alone. It is Init on first use and after Stop, so the enable
            // command goes out again on the first tick.
            StopTimer();
            StartTimer();
        }

        public void Stop()
        {
            StopTimer();
            CurState = State.Init;
            CPUTempHelper.SendCommand(CPUTempHelper.CMDType.CMD_READ_CPU_TEMPERATURE_OFF);
        }

        public void Close()
        {
            colorMap.Close();
        }

        private void StartTimer()
        {
            // Always restarts at 500 ms, since a previous run may have left the interval at 5000
            // ms.
            UpdateColorTimer.Interval = INIT_INTERVAL; //ms

            UpdateColorTimer.Tick += dt_Tick;
            UpdateColorTimer.Start();
        }

        private void StopTimer()
        {
            UpdateColorTimer.Tick -= dt_Tick;
            UpdateColorTimer.Stop();
        }

        private void dt_Tick(object sender, EventArgs e)
        {
            System.Windows.Media.Color color;

            if (CurState == State.Init)
            {
                // A failed command leaves the state at Init, so it is retried every 500 ms.
                if (CPUTempHelper.SendCommand(CPUTempHelper.CMDType.CMD_READ_CPU_TEMPERATURE_ON))
                {
                    CurState = State.Preparing;
                    Thread.Sleep(200);
                }

                // The looked-up colour is only a check that the colormap is loaded; the bar itself
                // is set to black.
                if (colorMap.GetColor(0, out color)) LEDUtil.SetColor(0, 0, 0);
                return;
            }
            else if (CurState == State.Preparing)
            {
                CurState = State.Running;
                // Execution falls through, so this same tick already reads and shows the
                // temperature.
                UpdateColorTimer.Interval = UPDATE_INTERVAL;
            }

            ColormapOffset = ReadTemp();

            if (colorMap.GetColor(ColormapOffset, out color))
            {
                LEDUtil.SetColor(color.R, color.G, color.B);
            }
        }

        private int ReadTemp()
        {
            int cpuTemp = CPUTempHelper.ReadCpuTemp();
            // Only the upper bound is capped. For example, 85 reads column 85, and 120 reads
            // column 100, or the last column if the bitmap is narrower.
            if (cpuTemp > 100) cpuTemp = 100;
            return cpuTemp;
        }
    }
}
