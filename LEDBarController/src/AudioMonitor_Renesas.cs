/*
 * Polls the audio peak every 100 ms and forwards the raw value to LEDUtil.PutPeak, for MCU effects
 * that take the peak themselves. Each tick goes only through OnAudioDetectingPutPeak, which keeps
 * no state and chooses no colour. Start resets the idle counter and state, then restarts the
 * timer; Stop halts it, and Close frees the audio colormap bitmap. OnAudioDetecting and
 * ApplyLEDColor hold the same idle-counting and colour-mapping steps as AudioMonitor.
 */
using LEDBarLibrary;
using System;
using System.Windows.Forms;

namespace LEDBarController
{
    class AudioMonitor_Renesas
    {
        private enum State
        {
            Init,
            Idle,
            Running
        };

        private readonly Timer UpdateColorTimer = new Timer();
        private const int MAX_IDLE_COUNT = 150;


        private int CurIdleCount;
        private State CurState;
        private Colormap colorMap = new Colormap(Colormap.Mode.Audio);

        /* ---- avoid sending the same code continuously ---- */
        private double LastPeakValue = -1;

        public AudioMonitor_Renesas()
        {
            Initialize();
        }

        public void Start()
        {
            // Detaching first keeps a repeated Start from subscribing dt_Tick twice, which would
            // send two peaks per interval.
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
            // Ticks touch neither the idle counter, the state nor the colormap; they only forward
            // the peak.
            OnAudioDetectingPutPeak();
        }

        private void Reset()
        {
            // Starting at the limit sends the first silent poll in OnAudioDetecting straight to
            // Idle.
            CurIdleCount = MAX_IDLE_COUNT;
            CurState = State.Init;

            LastPeakValue = -1;
        }

        private bool OnAudioDetecting()
        {
            int volume = AudioUtil.GetPeakValue();

            // Check if audio is generating or muting
            bool isSampling = volume >= 0 ? true : false;

            // Negative peaks become 0 after isSampling is set, so they count toward idle.
            volume = volume < 0 ? 0 : volume;

            // A silent poll stays Running and sends black until 150 consecutive silent polls have
            // passed since the last sound.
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
                if (CurState != State.Idle)
                {
                    CurState = State.Idle;

                    ApplyLEDColor(volume);
                }
            }

            return isSampling;
        }

        private void ApplyLEDColor(int newValue)
        {
            // The -1 set by Reset never equals a clamped value, so the first colour after Reset is
            // always sent.
            if (LastPeakValue == newValue)
            {// avoid sending the same code continuously
                return;
            }

            LastPeakValue = newValue;
            System.Windows.Media.Color color;
            // Peaks of 0 to 99 map across the bitmap width; 100 or more returns false and sends
            // nothing.
            if(colorMap.GetColor(newValue, 100, out color))
            {
                if(newValue == 0)
                {
                    color = System.Windows.Media.Color.FromRgb(0, 0, 0);
                }
                LEDUtil.SetColor(color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// add PutPeak for Renesas AudioLight
        /// </summary>
        private void OnAudioDetectingPutPeak()
        {
            // Unlike OnAudioDetecting, this path does not clamp the value or compare it with the
            // last one, so every tick sends it, negatives included.
            int volume = AudioUtil.GetPeakValue();
            LEDUtil.PutPeak(volume);
        }

    }
}
