// Stand-in for the companion app "Gaming Center", for runs and tests under Mono. Without
// arguments it opens a window titled "Gaming Center" and prints each window message it gets
// from the suite (4757, 4758, 4759) as "MSG WPARAM LPARAM". "send MSG WPARAM" posts one message
// to the LED bar controller's window, as the companion app does, and exits.
using System;
using System.Windows.Forms;
using LEDBarLibrary;

namespace GamingCenter
{
    class MessageWindow : Form
    {
        public MessageWindow()
        {
            Text = "Gaming Center";
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg >= 4757 && m.Msg <= 4759)
                Console.WriteLine("{0} {1} {2}", m.Msg, m.WParam, m.LParam);
            base.WndProc(ref m);
        }
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "send")
                return MsgSender.PostMsgToWindow("PELRAVEL LED Bar Controller", int.Parse(args[1]), int.Parse(args[2]), 0) ? 0 : 1;
            Application.Run(new MessageWindow());
            return 0;
        }
    }
}
