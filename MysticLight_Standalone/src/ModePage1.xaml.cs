/*
 * Code-behind for a set of radio buttons, each standing for one LED bar mode. A user's check
 * raises CheckcurrentMode with the chosen Mode passed as the sender. SelectMode sets the buttons
 * from outside through UpdateUI, which detaches the Checked handlers first so that a programmatic
 * check is not reported back as a user choice. The Static button works differently: it is hooked
 * for mouse-down, disables itself, raises Color and opens a colour window that is kept in
 * StaticsettingWindow until that window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MysticLight_Standalone.Helper;

namespace MysticLight_Standalone
{
    /// <summary>
    /// ModePage1.xaml 的互動邏輯
    /// </summary>
    public partial class ModePage1 : UserControl,IModePage
    {
        /// <summary>
        /// Null whenever no colour window exists; the Closed handler resets it, so the next click
        /// on Static builds a fresh window.
        /// </summary>
        public StaticLEDSetting StaticsettingWindow;
        public LEDBarLibrary.LEDBarMsg.Mode CurrentMode;
        /// <summary>
        /// Raised with the Mode boxed as the sender and EventArgs.Empty, so subscribers read the
        /// mode by casting sender.
        /// </summary>
        public event EventHandler CheckcurrentMode;
        public ModePage1()
        {
            InitializeComponent();
            // Passing true for handledEventsToo lets Static_Setting run even though the button
            // marks the left-button press as handled itself. Static has no Checked handler, so
            // this press is its only way to raise a mode.
            rbtnStatic.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(Static_Setting), true);
            // Must come after InitializeComponent, because the radio buttons it wires up exist
            // only after that call.
            AddLedModeCheckedEvent();
        }

        /// <summary>
        /// Moves the visual selection only; the handlers are detached while it runs, so
        /// CheckcurrentMode is not raised.
        /// </summary>
        public void SelectMode(LEDBarLibrary.LEDBarMsg.Mode Selected)
        {
            UpdateUI(Selected);
        }

        private void Static_Setting(object sender, MouseButtonEventArgs e)
        {
            rbtnStatic.IsChecked = true;
            // While disabled, Static cannot be pressed again. It comes back when the colour window
            // closes or when UpdateUI receives any mode other than Color.
            rbtnStatic.IsEnabled = false;
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Color);
            // The settings window is created once and reused; each click shows the same instance
            // again. A window closed from its title bar cannot be shown again, so closing it lets
            // Static be clicked again for a new one.
            if (StaticsettingWindow == null)
            {
                StaticsettingWindow = new StaticLEDSetting();
                StaticsettingWindow.Closed += (s, args) => { StaticsettingWindow = null; rbtnStatic.IsEnabled = true; };
                StaticsettingWindow.ShowWindow();
            }
            else
            {
                StaticsettingWindow.ShowWindow();
            }
        }

        private void RbGradientColor_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.GradientColor);
        }

        private void RbtnMarquee_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.RGB_Marquee);
        }

        private void RbtnLighting_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.RGB_lightning);
        }

        private void RbtnMeteor_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.RGB_Meteor_shower);
        }

        private void RbtnRandom_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Random);
        }

        private void RbtnRainbow_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Rainbow);
        }

        private void RbtnBreathing_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Breath);
        }

        private void RbtnAudio_Checked(object sender, RoutedEventArgs e)
        {
            OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode.Audio);
        }

        private void UpdateUI(LEDBarLibrary.LEDBarMsg.Mode mode)
        {
            // Detaching first stops the IsChecked writes below from firing the Checked handlers,
            // which would otherwise raise CheckcurrentMode for a mode that came from outside.
            RemoveLedModeCheckedEvent();

            // Any other mode lets Static be clicked again and hides its colour window.
            if (mode != LEDBarLibrary.LEDBarMsg.Mode.Color)
            {
                rbtnStatic.IsEnabled = true;
                if (StaticsettingWindow != null)
                    StaticsettingWindow.HideWindow();
            }

            // For example, SelectMode(Mode.Breath) re-enables Static, hides any open colour window
            // and checks rbtnBreathing, with no event raised.
            switch (mode)
            {
                case  LEDBarLibrary.LEDBarMsg.Mode.Audio:
                    rbtnAudio.IsChecked = true;
                    break;

                case  LEDBarLibrary.LEDBarMsg.Mode.Breath:
                    rbtnBreathing.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Color:
                    rbtnStatic.IsChecked = true;
                    break;
                
                case LEDBarLibrary.LEDBarMsg.Mode.Random:
                    rbtnRandom.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.Rainbow:
                    rbtnRainbow.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.RGB_Meteor_shower:
                    rbtnMeteor.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.RGB_lightning:
                    rbtnLightning.IsChecked = true;
                    break;

                case LEDBarLibrary.LEDBarMsg.Mode.RGB_Marquee:
                    rbtnMarquee.IsChecked = true;
                    break;
                case LEDBarLibrary.LEDBarMsg.Mode.GradientColor:
                    rbtnGradient.IsChecked = true;
                    break;
                // A mode that has no button here clears every button, so none appears selected.
                default:
                    rbtnStatic.IsChecked = false;
                    rbtnAudio.IsChecked = false;
                    rbtnBreathing.IsChecked = false;
                    rbtnStatic.IsChecked = false;
                    rbtnRandom.IsChecked = false;
                    rbtnRainbow.IsChecked = false;
                    rbtnMeteor.IsChecked = false;
                    rbtnLightning.IsChecked = false;
                    rbtnMarquee.IsChecked = false;
                    rbtnGradient.IsChecked = false;
                    break;
            }

            // Must stay paired with the removal at the top. Adding without removing attaches each
            // handler twice, and every check would then raise the event twice.
            AddLedModeCheckedEvent();
        }

        /// <summary>
        /// Sends the mode itself as the sender; with no subscribers, nothing happens.
        /// </summary>
        protected virtual void OnCheckcurrentmode(LEDBarLibrary.LEDBarMsg.Mode currentmode)
        {
            if (CheckcurrentMode != null)
                CheckcurrentMode(currentmode, EventArgs.Empty);
        }

        /// <summary>
        /// Static is not wired here; its mode is raised from the mouse-down handler instead, so
        /// UpdateUI can check it without any event.
        /// </summary>
        private void AddLedModeCheckedEvent()
        {
            rbtnAudio.Checked += RbtnAudio_Checked;
            rbtnBreathing.Checked += RbtnBreathing_Checked;
            rbtnRainbow.Checked += RbtnRainbow_Checked;
            rbtnRandom.Checked += RbtnRandom_Checked;
            rbtnMeteor.Checked += RbtnMeteor_Checked;
            rbtnLightning.Checked += RbtnLighting_Checked;
            rbtnMarquee.Checked += RbtnMarquee_Checked;
            rbtnGradient.Checked += RbGradientColor_Checked;
        }

        private void RemoveLedModeCheckedEvent()
        {
            rbtnAudio.Checked -= RbtnAudio_Checked;
            rbtnBreathing.Checked -= RbtnBreathing_Checked;
            rbtnRainbow.Checked -= RbtnRainbow_Checked;
            rbtnRandom.Checked -= RbtnRandom_Checked;
            rbtnMeteor.Checked -= RbtnMeteor_Checked;
            rbtnLightning.Checked -= RbtnLighting_Checked;
            rbtnMarquee.Checked -= RbtnMarquee_Checked;
            rbtnGradient.Checked -= RbGradientColor_Checked;
        }
    }
}
