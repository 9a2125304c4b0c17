using System;
using System.Windows;
using LEDBarLibrary;
using MysticLight_Standalone.Helper;

namespace MysticLight_Standalone
{
    /// <summary>
    /// Shows one mode page at a time. A mode chosen on a page is stored and sent to the LED bar
    /// controller as its command.
    /// </summary>
    public partial class MainWindow : Window
    {
        private NavigationList<IModePage> Pages = new NavigationList<IModePage>();

        public MainWindow()
        {
            InitializeComponent();
            Pages.Add(new ModePage1());
            Pages.Add(new ModePage2());

            LEDBarMsg.Mode stored = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
            foreach (IModePage page in Pages)
            {
                page.SelectMode(stored);
                page.CheckcurrentMode += Page_CheckcurrentMode;
            }
            PageHost.Content = Pages.Current;
        }

        /// <summary>
        /// Every page is handed the choice, so a page without it clears its buttons.
        /// </summary>
        private void Page_CheckcurrentMode(object sender, EventArgs e)
        {
            LEDBarMsg.Mode mode = (LEDBarMsg.Mode)sender;
            LEDBarSetting.SetMode((int)mode);
            MsgSender.Send(LEDBarMsg.CmdMessageID, (int)LEDBarMsg.Convert(mode));
            foreach (IModePage page in Pages)
                page.SelectMode(mode);
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            PageHost.Content = Pages.MovePrevious;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            PageHost.Content = Pages.MoveNext;
        }
    }
}
