/*
 * Code-behind for a window that picks one static colour for the LED bar. On construction and on
 * every ShowWindow call it loads the stored colour (or the default) into Static_picker, records
 * static mode in LEDBarSetting and sends the mode message through MsgSender. Releasing the mouse
 * on the picker stores the colour, the mode and the picker value, then sends the message again.
 * The window binds to its own properties, and ViewModel pairs an LED number with a brush for the
 * list that LoadLedNumber fills.
 */
#pragma warning disable 1591

namespace MysticLight_Standalone {
    using LEDBarLibrary;
    using LEDBar;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    
    
    /// <summary>
    /// StaticLEDSetting
    /// </summary>
    public partial class StaticLEDSetting: System.Windows.Window, System.ComponentModel.INotifyPropertyChanged {

        private const int LedCommandMessage = LEDBarMsg.CmdMessageID;

        /// <summary>
        /// This one index is passed both to LEDBarSetting.SetMode and as the message argument, so
        /// the stored mode and the sent mode always match.
        /// </summary>
        private const int StaticModeIndex = 1;

        /// <summary>
        /// Starts null, and LoadLedNumber reads its Count, so a collection must be assigned before
        /// that method runs.
        /// </summary>
        private ObservableCollection<ViewModel> _lednumcolor;
        public ObservableCollection<ViewModel> LedNumColor
        {
            get { return _lednumcolor; }
            set
            {
                _lednumcolor = value;
                RaisePropertyChanged("LedNumColor");
            }
        }

        /// <summary>
        /// Starts as an instance, so the constructor can write Ledcolor without a null check; if it
        /// is set to null, Color_changed returns early.
        /// </summary>
        private ViewModel _selectedcolor = new ViewModel();
        public ViewModel SelectedColor
        {
            get { return _selectedcolor; }
            set
            {
                _selectedcolor = value;
                RaisePropertyChanged("SelectedColor");
            }
        }

        /// <summary>
        /// Set once in OnInitialized to the window's own Left, which is 100 px left of
        /// AnimationPostionFrom.
        /// </summary>
        private double _animationpostionto;
        public double AnimationPostionTo
        {
            get { return _animationpostionto; }
            set
            {
                _animationpostionto = value;
                RaisePropertyChanged("AnimationPostionTo");
            }
        }

        private double _animationpostionfrom;
        public double AnimationPostionFrom
        {
            get { return _animationpostionfrom; }
            set
            {
                _animationpostionfrom = value;
                RaisePropertyChanged("AnimationPostionFrom");
            }
        }
        
        public StaticLEDSetting()
        {
            InitializeComponent();
            // Bindings resolve against this window's own properties, which raise PropertyChanged.
            this.DataContext = this;
            // Passing true makes the handler run even when the picker has already marked the
            // mouse-up as handled.
            Static_picker.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(Static_picker_MouseLeftButtonUp), true);

            Color currentColor;
            // Only the fallback path writes SelectedColor's brush; a stored colour goes to the
            // picker alone. Color.ToString gives a "#AARRGGBB" string that BrushConverter parses.
            if (!LEDBarSetting.GetSelectedColor(out currentColor))
            {
                currentColor = LEDBarSetting.GetDefaultColor();
                SelectedColor.Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(currentColor.ToString());
            }
            Static_picker.SelectedColour = currentColor;

            LEDBarSetting.SetMode(StaticModeIndex);
            MsgSender.Send(LedCommandMessage, StaticModeIndex);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Each loss of focus puts the window back on top and reactivates it, so it stays in
            // front.
            Topmost = true;
            Activate();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is not pressed; every
            // exception is swallowed, so a failed drag does nothing.
            try
            {
                DragMove();
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
        }
        
        public void HideWindow()
        {
            // Hide runs on the UI thread through Dispatcher.Invoke from a started Task, so
            // HideWindow returns without waiting for the window to hide.
            Task task = new Task(() =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Hide();
                }));

            });
            task.Start();
        }

        public void ShowWindow()
        {
            // The colour and mode steps repeat the constructor's and run on the calling thread
            // before the asynchronous Show.
            Color currentColor;
            if (!LEDBarSetting.GetSelectedColor(out currentColor))
            {
                currentColor = LEDBarSetting.GetDefaultColor();
                SelectedColor.Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(currentColor.ToString());
            }
            Static_picker.SelectedColour = currentColor;


            LEDBarSetting.SetMode(StaticModeIndex);
            MsgSender.Send(LedCommandMessage, StaticModeIndex);

            Task task = new Task(() =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Show();
                }));

            });
            task.Start();
        }

        private void Static_picker_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //Synchronize the UI color to the mainwindow
            LEDBarSetting.SetSelectedColor(Static_picker.SelectedColour);
            LEDBarSetting.SetMode(StaticModeIndex);

            // The cast truncates the picker value, so a value of 3.7 is stored as index 3.
            LEDBarSetting.SetColorBarIndex((int)Static_picker.Value);
            MsgSender.Send(LedCommandMessage, StaticModeIndex);
        }

        private void LoadLedNumber()
        {
            LEDBarSetting.LoadLEDNumList();
            if (LedNumColor.Count> 0) {
                foreach (KeyValuePair<string, string> pair in LEDBarSetting.LEDNumList)
                {
                    // Keys are 1-based LED numbers: key "1" updates item 0. This assumes the
                    // collection's order matches the numbering; a non-numeric key throws
                    // FormatException.
                    int index = Convert.ToInt32(pair.Key)-1;
                    LedNumColor[index].Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(pair.Value);
                }}
            else
            {
                // An empty collection gets one item per pair, in the dictionary's enumeration
                // order.
                foreach (KeyValuePair<string, string> pair in LEDBarSetting.LEDNumList)
                {
                    ViewModel model = new ViewModel();
                    model.Lednumber = pair.Key;
                    model.Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(pair.Value);
                    LedNumColor.Add(model);
                }
            }
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            var window = Application.Current.MainWindow;
            // Example: main window Left 1000 and Top 200 give Left 701, Top 250,
            // AnimationPostionFrom 801 and AnimationPostionTo 701.
            Left = window.Left - 299;
            Top = window.Top + 50;
            AnimationPostionFrom = window.Left - 199;
            AnimationPostionTo = Left;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the window turns the server's static LED flag off.
            LEDBarSetting.SetServerLEDStaticEnable(false);
        }

        private void Color_changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SelectedColor == null)
            {
                return;
            }
            // Each call builds a new brush from the picker's colour string, and the binding picks
            // it up through Ledcolor's notification.
            SelectedColor.Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(Static_picker.SelectedColour.ToString());
        }
    }

    /// <summary>
    /// Both setters raise PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private String _lednumber;
        public String Lednumber
        {
            get { return _lednumber; }
            set {
                _lednumber = value;
                RaisePropertyChanged("Lednumber");
            }
        }

        private SolidColorBrush _ledcolor;
        public SolidColorBrush Ledcolor
        {
            get { return _ledcolor; }
            set { _ledcolor = value;
                RaisePropertyChanged("Ledcolor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

#pragma warning restore 1591
