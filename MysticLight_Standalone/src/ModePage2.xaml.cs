/*
 * Turns this page's radio buttons into LED mode choices for listeners, and lets an outside caller
 * move the buttons without those moves being reported back. A user check runs one Checked handler,
 * which maps its button to one mode and raises CheckcurrentMode through OnCheckcurrentmode.
 * SelectMode goes through UpdateUI instead, which detaches all Checked handlers, sets the buttons
 * and attaches the handlers again. The constructor and UpdateUI share this subscription state, so
 * every detach must be followed by exactly one attach.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MysticLight_Standalone.Helper;

namespace MysticLight_Standalone
{
    public partial class ModePage2 : UserControl, IModePage
    {
        public LEDBarLibrary.LEDBarMsg.Mode CurrentMode;

        public ModePage2()
        {
            // InitializeComponent creates the rbtn fields from the XAML, so it must run before
            // handlers are attached. Any button the XAML itself checks is set before that and is
            // not reported.
            InitializeComponent();
            AddLedModeCheckedEvent();
        }

        public event EventHandler CheckcurrentMode;

        /// <summary>
        /// This only moves the buttons and never raises CheckcurrentMode.
        /// </summary>
        public void SelectMode(LEDBarLibrary.LEDBarMsg.Mode Selected)
        {
            UpdateUI(Selected);
        }

        private void UpdateUI(LEDBarLibrary.LEDBarMsg.Mode mode)
        {
            // Handlers are detached while buttons are set from code, so a mode pushed in through
            // SelectMode is not echoed back to CheckcurrentMode listeners.
            RemoveLedModeCheckedEvent();

            // Each case sets only its own button. For example, SelectMode(Breath) checks
            // rbtnBreathing. Breath, Random, RGB_lightning and RGB_Marquee also have buttons on
            // ModePage1, so one mode can check a button on both pages.
            switch (mode)
            {
                // Kaleidoscope, Bricks, Waterfall and Pendulum have buttons only on this page, not
                // on ModePage1.
                case LEDBarLibrary.LEDBarMsg.Mode.Kaleidoscope:
                    rbtnKaleidoscope.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Breath:
                    rbtnBreathing.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Bricks:
                    rbtnBricks.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Random:
                    rbtnRandom.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Waterfall:
                    rbtnWaterfall.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.RGB_lightning:
                    rbtnLightning.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.RGB_Marquee:
                    rbtnMarquee.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Pendulum:
                    rbtnPendulum.IsChecked = true;
                    break;

                // Modes without a button here, such as Static, Audio or Rainbow, leave every
                // button on this page unchecked.
                default:
                    rbtnKaleidoscope.IsChecked = false;
                    rbtnBreathing.IsChecked = false;
                    rbtnBricks.IsChecked = false;
                    rbtnRandom.IsChecked = false;
                    rbtnWaterfall.IsChecked = false;
                    rbtnLightning.IsChecked = false;
                    rbtnMarquee.IsChecked = false;
                    rbtnPendulum.IsChecked = false;
                    break;
            }

            // Every path through UpdateUI has to reach this line. A new return or a throw before
            // it leaves the page with no handlers, and user clicks stop reporting.
            AddLedModeCheckedEvent();
        }

        /// <summary>
        /// The sender is the boxed mode value, not the page, so subscribers read the chosen mode
        /// from sender.
        /// </summary>
        protected virtual void OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode currentmode)
        {
            // With no subscribers, a check is simply dropped.
            if (CheckcurrentMode != null)
                CheckcurrentMode(currentmode, EventArgs.Empty);
        }

        /// <summary>
        /// Must stay paired with RemoveLedModeCheckedEvent. The constructor adds once and UpdateUI
        /// removes before re-adding, so each button keeps exactly one handler. An unmatched Add
        /// would report each choice twice.
        /// </summary>
        private void AddLedModeCheckedEvent()
        {
            // Adding a button means adding one line here and the matching line in
            // RemoveLedModeCheckedEvent. rbtnLightning is wired to RbtnLighting_Checked under that
            // spelling.
            rbtnKaleidoscope.Checked += rbtnKaleidoscope_Checked;
            rbtnBreathing.Checked += RbtnBreathing_Checked;
            rbtnRandom.Checked += RbtnRandom_Checked;
            rbtnBricks.Checked += rbtnBricks_Checked;
            rbtnLightning.Checked += RbtnLighting_Checked;
            rbtnMarquee.Checked += RbtnMarquee_Checked;
            rbtnWaterfall.Checked += rbtnWaterfall_Checked;
            rbtnPendulum.Checked += rbtnPendulum_Checked;
        }

        private void RemoveLedModeCheckedEvent()
        {
            // Removing a handler that is not attached does nothing, so this is harmless even when
            // it runs first.
            rbtnKaleidoscope.Checked -= rbtnKaleidoscope_Checked;
            rbtnBreathing.Checked -= RbtnBreathing_Checked;
            rbtnRandom.Checked -= RbtnRandom_Checked;
            rbtnBricks.Checked -= rbtnBricks_Checked;
            rbtnLightning.Checked -= RbtnLighting_Checked;
            rbtnMarquee.Checked -= RbtnMarquee_Checked;
            rbtnWaterfall.Checked -= rbtnWaterfall_Checked;
            rbtnPendulum.Checked -= rbtnPendulum_Checked;
        }

        /// <summary>
        /// Checked fires only when a button goes from unchecked to checked, so clicking the button
        /// that is already selected reports nothing again.
        /// </summary>
        private void rbtnWaterfall_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Waterfall);
        }

        private void rbtnBricks_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Bricks);
        }

        private void rbtnKaleidoscope_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Kaleidoscope);
        }

        private void rbtnPendulum_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Pendulum);
        }

        private void RbtnMarquee_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.RGB_Marquee);
        }

        private void RbtnLighting_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.RGB_lightning);
        }

        private void RbtnRandom_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Random);
        }

        private void RbtnBreathing_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Breath);
        }
    }
}
