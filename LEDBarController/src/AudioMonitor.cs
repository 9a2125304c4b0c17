/*
 * Drives the LED bar colour from the system audio peak. Once started, a 100 ms timer polls
 * AudioUtil.GetPeakValue, and an idle counter decides whether sound is present. The peak is then
 * mapped through the audio colormap to an RGB value that LEDUtil.SetColor sends. Start resets the
 * state and restarts polling, Stop halts the timer, and Close frees the colormap bitmap.
 */
using LEDBarLibrary;
using System;
using System.Windows.Forms;

namespace LEDBarController
{
    class AudioMonitor
    {
        private enum State
        {
            Init,
            Idle,
            Running
        };

        /// <summary>
        /// A Windows Forms timer, so dt_Tick runs on the thread that pumps the message loop. The
        /// handler is attached in StartTimer and detached in StopTimer.
        /// </summary>
        private readonly Timer UpdateColorTimer = new Timer();
        /// <summary>
        /// Number of silent polls before the bar counts as idle: at 100 ms per tick, 150 polls is
        /// 15 seconds.
        /// </summary>
        private const int MAX_IDLE_COUNT = 150;


        private int CurIdleCount;
        private State CurState;
        private Colormap colorMap = new Colormap(Colormap.Mode.Audio);

        /* ---- avoid sending the same code continuously ---- */
        private double LastPeakValue = -1;

        public AudioMonitor()
        {
            Initialize();
        }

        public void Start()
        {
            // Detaching before attaching keeps repeated Start calls from subscribing dt_Tick
            // twice, which would poll twice per interval.
            StopTimer();
            Reset();
            StartTimer();
        }

        public void Stop()
        {
            StopTimer();
        }

        public void Close()
        {
            colorMap.Close();
        }

        private void Initialize()
        {
            Reset();
        }

        private void StartTimer()
        {
            UpdateColorTimer.Interval = 100; // milliseconds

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
            OnAudioDetecting();
        }

        private void Reset()
        {
            // Starting at the limit sends the first silent poll after Start straight to Idle
            // instead of waiting 15 seconds.
            CurIdleCount = MAX_IDLE_COUNT;
            CurState = State.Init;

            LastPeakValue = -1;
        }

        private bool OnAudioDetecting()
        {
            int volume = AudioUtil.GetPeakValue();

            // Check if audio is generating or muting
            bool isSampling = volume >= 0 ? true : false;

            // Negative peaks become 0 after isSampling is decided, so they also count toward idle.
            volume = volume < 0 ? 0 : volume;

            // Silence keeps isSampling true until the counter reaches the limit, so short pauses
            // stay Running and send 0 (black). After a sound resets the count to 0, the 150th
            // silent tick reaches 150 and switches to Idle.
            if (volume == 0)
            {
                CurIdleCount++;

                if (CurIdleCount >= MAX_IDLE_COUNT)
                {
                    CurIdleCount = MAX_IDLE_COUNT;
                    isSampling = false;
                }
            }
            else
            {
                CurIdleCount = 0;
            }

            if (isSampling)
            {
                CurState = State.Running;

                ApplyLEDColor(volume);
            }
            else
            {
                // Idle sends its colour once on entry; later idle ticks send nothing.
                if (CurState != State.Idle)
                {
                    CurState = State.Idle;

                    ApplyLEDColor(volume);
                }
            }

            return isSampling;
        }

        /// <summary>
        /// Only 0 to 99 yields a colour, because GetColor scales newValue over 100: a peak of 50
        /// reads the column at half the bitmap width. A peak of 100 or more returns false and sends
        /// nothing, though LastPeakValue still records it.
        /// </summary>
        private void ApplyLEDColor(int newValue)
        {
            if (LastPeakValue == newValue)
            {// avoid sending the same code continuously
                return;
            }

            LastPeakValue = newValue;
            System.Windows.Media.Color color;
            if(colorMap.GetColor(newValue, 100, out color))
            {
                // Zero is forced to black instead of the colormap's first column, so silence turns
                // the bar dark.
                if(newValue == 0)
                {
                    color = System.Windows.Media.Color.FromRgb(0, 0, 0);
                }
                LEDUtil.SetColor(color.R, color.G, color.B);
            }
        }
    }
}
