/*
 * Cycles the LED bar colour back and forth through a gradient colormap, driven by a WinForms timer
 * that fires every 100 ms. On each tick, ColormapOffset moves one step in the current direction,
 * the colour at that entry is sent to the LEDs as RGB, and the direction flips at either end.
 * Start always restarts from offset 0 going up, while Stop only halts the timer and keeps the
 * position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using LEDBarLibrary;

namespace LEDBarController
{
    class GradientColorEffect
    {
        private const int STEP_INTERVAL = 100;
        enum Mode
        {
            Increase = 0,
            Decrease = 1
        }
        private Timer UpdateColorTimer = new Timer();
        private Colormap colorMap = new Colormap(Colormap.Mode.GradientColor);
        private int ColormapOffset;
        private Mode CurMode;
        public GradientColorEffect()
        {
            Initialize();
        }

        public void Start()
        {
            // Removing the Tick handler before StartTimer adds it again means a repeated Start
            // call never subscribes dt_Tick twice; two subscriptions would make the offset advance
            // two steps per tick.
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
            UpdateColorTimer.Interval = STEP_INTERVAL;
            UpdateColorTimer.Tick += new EventHandler(dt_Tick);
            UpdateColorTimer.Start();
        }

        private void StopTimer()
        {
            UpdateColorTimer.Tick -= new EventHandler(dt_Tick);
            UpdateColorTimer.Stop();
        }

        private void dt_Tick(object sender, EventArgs e)
        {
            if (CurMode == Mode.Increase)
            {
                Increase();
            }
            else
            {
                Decrease();
            }

            System.Windows.Media.Color col;
            if (colorMap.GetColor(ColormapOffset, out col))
            {
                LEDUtil.SetColor(col.R, col.G, col.B);
            }

            // With a colormap Size of 3, the offsets run 1, 2, 3, then 2, 1, 0, then 1 again. A
            // full back-and-forth sweep therefore takes six ticks, which is 600 ms.
            if (ColormapOffset >= colorMap.Size)
            {
                CurMode = Mode.Decrease;
            }
            else if (ColormapOffset == 0)
            {
                CurMode = Mode.Increase;
            }
        }

        private void Increase()
        {
            ColormapOffset++;
            if (ColormapOffset >= colorMap.Size)
            {
                ColormapOffset = colorMap.Size;
            }
        }

        private void Decrease()
        {
            ColormapOffset--;
            if (ColormapOffset <= 0)
            {
                ColormapOffset = 0;
            }
        }

        private void Reset()
        {
            ColormapOffset = 0;
            CurMode = Mode.Increase;
        }
    }
}
