/*
 * Pulses the LED bar red by ramping the red channel up and down on a 100 ms timer. Each tick moves
 * the value one step in the current direction and sends it with LEDUtil.SetColor. After 30 ticks
 * the direction flips, so one full breath lasts about 6 seconds. Start resets to dark and rising
 * before the timer runs; Stop only halts the timer and leaves the last colour on the bar.
 */
using LEDBarLibrary;

using System;
using System.Windows.Forms;

namespace LEDBarController
{
    class BreathEffect
    {
        private enum Mode
        {
            Increase,
            Decrease
        };

        private readonly Timer UpdateColorTimer = new Timer();
        /// <summary>
        /// ceil(255 / 30) = ceil(8.5) = 9 per tick. The initializer can use the constants declared
        /// below because they are compile-time constants.
        /// </summary>
        private int StepValue = (int)Math.Ceiling((double)MAX_LED_RED_VALUE / MAX_BREATH_CYCLE_COUNT);

        private const int MAX_LED_RED_VALUE = 255;
        private const int MAX_BREATH_CYCLE_COUNT = 30;
        private const int STEP_INTERVAL = 100; //ms

        private int Count;
        private int CurLEDRedValue;
        private Mode CurMode;

        public BreathEffect()
        {
            Initialize();
        }

        public void Start()
        {
            StopTimer();
            Reset();
            StartTimer();
        }

        public void Stop()
        {
            StopTimer();
        }

        private void Initialize()
        {
            Reset();
        }

        private void StartTimer()
        {
            UpdateColorTimer.Interval = STEP_INTERVAL;

            // Start calls StopTimer first, so this subscription never stacks across restarts.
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
            if (CurMode == Mode.Increase)
            {
                CurLEDRedValue = Increase(CurLEDRedValue);
            }
            else
            {
                CurLEDRedValue = Decrease(CurLEDRedValue);
            }

            // The clamps in Increase and Decrease keep the value within 0 to 255, so the cast to
            // short loses nothing.
            LEDUtil.SetColor((short)CurLEDRedValue, 0, 0);


            Count++;

            // Thirty steps of 9 exceed 255. Rising from 0, the value hits 252 on tick 28 and
            // clamps to 255 on tick 29. Falling mirrors this, reaching 3 on tick 28 and 0 on tick
            // 29. Either end therefore holds for one tick before the flip.
            if (Count == MAX_BREATH_CYCLE_COUNT)
            {
                Count = 0;

                CurMode = CurMode == Mode.Increase ? Mode.Decrease : Mode.Increase;
            }
        }

        private int Increase(int value)
        {
            value += StepValue;

            if (value >= MAX_LED_RED_VALUE)
            {
                value = MAX_LED_RED_VALUE;
            }

            return value;
        }

        private int Decrease(int value)
        {
            value -= StepValue;

            if (value <= 0)
            {
                value = 0;
            }

            return value;
        }

        private void Reset()
        {
            Count = 0;
            CurLEDRedValue = 0;
            CurMode = Mode.Increase;
        }
    }
}
