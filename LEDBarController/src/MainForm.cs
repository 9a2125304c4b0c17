/*
 * Hosts a hidden window that receives command, device and power messages and routes them to the
 * LED command receivers and the two detectors. The constructor initializes the main receiver and
 * then Init subscribes to system power and session events. Init also registers the window handle
 * for session, HID and monitor notifications, starts the LED remote with its saved setting, and
 * starts the VR and monitor detector threads. DefWndProc dispatches incoming messages to the
 * receivers, stops and restarts everything on message 689, and wakes the detectors on device
 * changes. Detector callbacks post messages to another window found by its title, and closing the
 * form releases the mutex and undoes the registrations.
 */
using System;
using LEDBarController.Helper;
using System.Windows.Forms;
using Microsoft.Win32;
using LEDBarLibrary;

namespace LEDBarController
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// These are the power broadcast message and its event codes; DefWndProc acts only on
        /// PBT_APMRESUMEAUTOMATIC.
        /// </summary>
        private const Int32 WM_POWERBROADCAST = 0x0218;
        private const Int32 PBT_APMQUERYSUSPEND = 0x0000;
        private const Int32 PBT_APMRESUMESUSPEND = 0x0007;
        private const Int32 PBT_APMQUERYSTANDBY = 0x0001;
        private const Int32 PBT_APMQUERYSUSPENDFAILED = 0x0002;
        private const Int32 PBT_APMQUERYSTANDBYFAILED = 0x0003;
        private const Int32 PBT_APMSUSPEND = 0x0004;
        private const Int32 PBT_APMSTANDBY = 0x0005;
        private const Int32 PBT_APMRESUMECRITICAL = 0x0006;
        private const Int32 PBT_APMRESUMESTANDBY = 0x0008;
        private const Int32 PBTF_APMRESUMEFROMFAILURE = 0x00000001;
        private const Int32 PBT_APMBATTERYLOW = 0x0009;
        private const Int32 PBT_APMPOWERSTATUSCHANGE = 0x000A;
        private const Int32 PBT_APMOEMEVENT = 0x000B;
        private const Int32 PBT_APMRESUMEAUTOMATIC = 0x0012;

        private enum Status
        {
            None = 0,
            Connected = 1,
            Disconnect = 2
        }
        private CmdReceiver Receiver = new CmdReceiver();
        /// <summary>
        /// Starts as Connected, so a power resume re-enables LED control until message 689 with
        /// wParam 2 marks the status as Disconnect.
        /// </summary>
        private Status CurStatus = Status.Connected;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private VRDetector VRDetector = new VRDetector();
        private CmdReceiverForHDDLED Receiver_HDD = new CmdReceiverForHDDLED();

        private MonitorDetector MonitorDetector = new MonitorDetector();

        /// <summary>
        /// Adds the WS_EX_TRANSPARENT extended style to the parameters the window is created with.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= WS_EX_TRANSPARENT;
                return createParams;
            }
        }

        private bool RemoteEnable = false;

        private LEDBarLibrary.LEDRemote.Util LEDRemoteUtil;
        public MainForm()
        {
            // After the designer layout is applied, the form is made hidden, kept off the taskbar
            // and given a tool-window border.
            InitializeComponent();
            Visible = false;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // The receiver is initialized before Init, because the remote callback and the window
            // messages set up there forward commands into it.
            Receiver.Init();            
            Init();
        }

        private void Init()
        {
            // Session, HID and monitor registration all pass this.Handle, which creates the window
            // handle if it does not exist yet. MainForm_FormClosed unregisters the same handle.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.SessionEnding +=new SessionEndingEventHandler(SystemEvents_SessionEnding);
            WtsAPI.WTSRegisterSessionNotification(this.Handle, WtsAPI.NOTIFY_FOR_THIS_SESSION);

            LEDRemoteUtil = new LEDBarLibrary.LEDRemote.Util();
            LEDRemoteUtil.OnRemoteLED += new LEDBarLibrary.LEDRemote.Util.LEDRemote_OnRemoteLED(LEDRemoteUtil_OnRemoteLED);
            RemoteEnable = LEDBarSetting.GetLEDRemoteEnable();
            // Remote input starts enabled or disabled according to the stored setting.
            LEDRemoteUtil.Start(RemoteEnable);

            HidDeviceHelper.RegisterHidNotification(this.Handle);

            // Startup handlers are attached before Start, since each detector thread raises
            // OnStartupDetected once, right after it begins.
            VRDetector.OnStartupDetected += new VRDetector.dlg_StartupDetected(VRDetector_OnStartupDetected);
            VRDetector.OnDetected += new VRDetector.dlg_Detected(VRDetector_OnDetected);
            VRDetector.Start();

            MonitorDeviceHelper.RegisterMonitorNotification(this.Handle);

            MonitorDetector.OnStartupDetected += MonitorDetector_OnStartupDetected;
            MonitorDetector.OnDetected += MonitorDetector_OnDetected;
            MonitorDetector.Start();
        }

        void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Only a system shutdown tells the receiver to stop; other session end reasons, such
            // as logoff, leave it running.
            switch(e.Reason)
            {
                case SessionEndReasons.SystemShutdown :
                    Receiver.ChangeStatus(false, true);
                    break;
            }
        }

        /// <summary>
        /// Runs on the monitor detector's thread. It posts message 4759 with wParam 1 when a
        /// monitor is detected and 2 when it is not, and sends nothing if the titled window does
        /// not exist.
        /// </summary>
        void MonitorDetector_OnDetected(bool isDetected)
        {
            if (MsgSender.CheckWindowExist("Gaming Center") && isDetected)
            {
                MsgSender.PostMsgToWindow("Gaming Center", 4759, 1, 0);
            }
            else
            {
                if ((MsgSender.CheckWindowExist("Gaming Center")) && (!isDetected))
                    MsgSender.PostMsgToWindow("Gaming Center", 4759, 2, 0);
            }
        }

        /// <summary>
        /// Applies the same mapping as MonitorDetector_OnDetected, but to the single check made
        /// when the detector thread starts.
        /// </summary>
        void MonitorDetector_OnStartupDetected(bool isDetected)
        {
            if (MsgSender.CheckWindowExist("Gaming Center") && isDetected)
            {
                MsgSender.PostMsgToWindow("Gaming Center", 4759, 1, 0);
            }
            else
            {
                if ((MsgSender.CheckWindowExist("Gaming Center")) && (!isDetected))
                    MsgSender.PostMsgToWindow("Gaming Center", 4759, 2, 0);
            }
        }

        /// <summary>
        /// At startup, only a positive detection while the window is missing has an effect: the
        /// program is launched and message 4758 with wParam 1 is posted.
        /// </summary>
        void VRDetector_OnStartupDetected(bool isDetected)
        {
            if (MsgSender.CheckWindowExist("Gaming Center") == false)
            {
                if (isDetected == true)
                {
                    MsgSender.LaunchWithArg(MsgSender.GamingCenterPath, "");
                    MsgSender.PostMsgToWindow("Gaming Center", 4758, 1, 0);
                }
            }
        }

        /// <summary>
        /// Runs on the VR detector's thread. A detection posts 4758 with wParam 1, launching the
        /// program first if its window is missing; a loss posts wParam 2 without checking for the
        /// window.
        /// </summary>
        void VRDetector_OnDetected(bool isDetected)
        {
            if (isDetected == true)
            {
                if (MsgSender.CheckWindowExist("Gaming Center"))
                {                    
                    MsgSender.PostMsgToWindow("Gaming Center", 4758, 1, 0);
                }
                else
                {
                    MsgSender.LaunchWithArg(MsgSender.GamingCenterPath, "");
                    MsgSender.PostMsgToWindow("Gaming Center", 4758, 1, 0);
                }
            }
            else
            {
                if (isDetected == false)
                {
                    MsgSender.PostMsgToWindow("Gaming Center", 4758, 2, 0);
                }
            }
        }

        /// <summary>
        /// Remote commands go through the same Receive path as window messages, and any exception
        /// is swallowed so the callback never throws.
        /// </summary>
        void LEDRemoteUtil_OnRemoteLED(int LEDCmd)
        {
            try
            {
                Receiver.Receive(LEDCmd);
            }
            catch (Exception) { }
        }
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Resume restores software LED control and the receiver only while CurStatus is
            // Connected, whereas suspend always stops the receiver.
            if (e.Mode == PowerModes.Resume )
            {
                if (CurStatus == Status.Connected)
                {
                    if (false == LEDUtil.CheckLED_SW_TAB())
                    { 
                        LEDBarLibrary.LEDUtil.EnableSWControl();
                    }
                    Receiver.ChangeStatus(true, false);
                }
            }
            else if (e.Mode == PowerModes.Suspend)
            {
                Receiver.ChangeStatus(false, false);
            }                
        }

        /// <summary>
        /// Static so it can be called without a form instance; it closes the application mutex if
        /// one was created and ignores any error.
        /// </summary>
        public static void FreeMutex()
        {
            try
            {
                if (Program.mutex != null)
                    Program.mutex.Close();
            }
            catch (Exception)
            {
            }
        }
        protected override void DefWndProc(ref Message m)
        {
            // Messages handled here return without calling base.DefWndProc; only the default
            // branch passes a message on.
            switch (m.Msg)
            {
                case LEDBarMsg.CmdMessageID:
                    try
                    {
                        int iValue = m.WParam.ToInt32();
                        // The remote on and off commands persist the setting and switch the
                        // remote, and the same value is still forwarded to Receiver.Receive
                        // afterwards.
                        if (iValue == (int)LEDBarMsg.CmdType.LEDRemoteOn)
                        {
                            if (LEDRemoteUtil != null) { LEDBarSetting.SetLEDRemoteEnable(true); LEDRemoteUtil.EnableRemote(); }
                        }
                        else if (iValue == (int)LEDBarMsg.CmdType.LEDRemoteOff)
                        {
                            if (LEDRemoteUtil != null) { LEDBarSetting.SetLEDRemoteEnable(false); LEDRemoteUtil.DisableRemote(); }
                        }
                        Receiver.Receive(iValue);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case 689 :
                    {
                        int iValue = m.WParam.ToInt32();
                        // wParam 1 restores everything, and each detector is set Running before
                        // DeviceChanged because the wake signal is dropped unless the state is
                        // Running. The remote then restarts from the saved setting and the HDD
                        // receiver resyncs.
                        if (iValue == 1)
                        {
                            CurStatus = Status.Connected;
                            Receiver.ChangeStatus(true, false);
                            VRDetector.ChangeState(true);
                            VRDetector.DeviceChanged();
                            MonitorDetector.ChangeState(true);
                            MonitorDetector.DeviceChanged();

                            RemoteEnable = LEDBarSetting.GetLEDRemoteEnable();
                            LEDRemoteUtil.Start(RemoteEnable);
                            Receiver_HDD.SyncStatus();
                        }
                        else if (iValue == 2)
                        {
                            // wParam 2 stops the remote and makes the receiver and both detectors
                            // idle, so device-change wakes are ignored until wParam 1 arrives.
                            LEDRemoteUtil.Stop();
                            CurStatus = Status.Disconnect;
                            Receiver.ChangeStatus(false, false);
                            VRDetector.ChangeState(false);
                            MonitorDetector.ChangeState(false);
                        }
                    }
                    break;
                case HidDeviceHelper.WM_DEVICECHANGE:
                    // The detectors are woken only when the helper reports a relevant device
                    // change, and each one then rechecks its own hardware.
                    if (HidDeviceHelper.IsDeviceChanged(ref m))
                    {
                        VRDetector.DeviceChanged();
                        MonitorDetector.DeviceChanged();
                    }
                    break;
                case HDDLEDMsg.CmdMessageID:
                    try
                    {
                        int iValue = m.WParam.ToInt32();

                        Receiver_HDD.Receive(iValue);
                    }
                    catch
                    {

                    }
                    break;
                case WM_POWERBROADCAST:
                    {
                        int iValue = m.WParam.ToInt32();
                        switch(iValue)
                        {
                            // Performs the same restore as the Resume branch of
                            // SystemEvents_PowerModeChanged, but skips the CurStatus check.
                            case PBT_APMRESUMEAUTOMATIC :
                                if(false == LEDUtil.CheckLED_SW_TAB())
                                { 
                                    LEDUtil.EnableSWControl();
                                }
                                Receiver.ChangeStatus(true, false);
                                break;
                        }
                    }
                    break;
                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The mutex and the receiver are released first, outside the try. The remaining steps
            // share one try, so an exception in any of them silently skips every step after it.
            FreeMutex();
            Receiver.Close();
            try
            {
                VRDetector.Dispose();
                MonitorDetector.Dispose();
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                WtsAPI.WTSUnRegisterSessionNotification(this.Handle);
                LEDRemoteUtil.Stop();
                LEDRemoteUtil.OnRemoteLED -= LEDRemoteUtil_OnRemoteLED;

                HidDeviceHelper.UnregisterHidNotification(this.Handle);
                MonitorDeviceHelper.UnregisterMonitorNotification(this.Handle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the handle on the first call so that messages can arrive, but always passes
        /// false to the base, so the form is never shown.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
                value = false;
            }
            base.SetVisibleCore(false);
        }
    }
}
