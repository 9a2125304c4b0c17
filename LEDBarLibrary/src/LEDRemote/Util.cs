/*
 * Runs the host side of an LED remote link. A UDP client answers discovery broadcasts, and a TCP
 * server accepts a client, hands the session to this class and is then closed, so one session is
 * served until it drops and the listener is rebuilt. Each TCP message is parsed by Package, acted
 * on through LEDBarSetting, and usually answered with a newline-separated UTF-8 packet from
 * TCPSendFormat describing the current LED state. An unpaired device gets a new PIN, which the
 * local user confirms in a dialog; the answer is saved and sent back. A DispatcherTimer starts a
 * liveness probe, and if no CheckClientIsAlive reply arrives, everything is restarted through Stop
 * and Start.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using LEDBarLibrary.LEDRemote.Message;
using LEDBarLibrary.LEDRemote.TCP;
using LEDBarLibrary.LEDRemote.UDP;

namespace LEDBarLibrary.LEDRemote
{
    /// <summary>
    /// The constructor loads pairing state and LED type. No network traffic is handled until Start
    /// has been called.
    /// </summary>
    public class Util
    {

        ////////////////////////////////////////////////////////////////////////////////////
        public event LEDRemote_OnRemoteLED OnRemoteLED;

        /// <summary>
        /// Signature for OnRemoteLED, carrying an integer LED command.
        /// </summary>
        public delegate void LEDRemote_OnRemoteLED(int LEDCmd);
        ////////////////////////////////////////////////////////////////////////////////////

        private UDPClient udpClient;
        /// <summary>
        /// Non-null only while listening. It is closed and cleared once a session is accepted, and
        /// rebuilt when that session disconnects.
        /// </summary>
        private TCPServer tcpServer;
        /// <summary>
        /// The one connected client that every reply and every probe is written to. It is replaced
        /// on each accept and cleared only by Stop, so after a disconnect it can still hold a dead
        /// session.
        /// </summary>
        private TCPSession tcpSession;

        private Message.QuestionAnswer QAUtil;

        /// <summary>
        /// Sent as the pcID field of every outgoing TCP and UDP packet.
        /// </summary>
        private string currentUserName = Environment.UserName;
        /// <summary>
        /// Signalled by the PIN dialog task after the pairing answer has been written to the
        /// client.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        private AutoResetEvent wrongCodeResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set once in Init from CheckLEDType ("MCU", "Normal" or empty) and sent as the third
        /// field of each packet.
        /// </summary>
        private string LEDtype = string.Empty;
        /// <summary>
        /// When false, both receive handlers drop all input. Start sets it from its argument and
        /// forces it false on an unsupported model.
        /// </summary>
        private bool isCanBeRemoted = true;    //if server turn off remote function,config different.

        /// <summary>
        /// Static, so it is shared by every instance; it is cleared when a paired client turns the
        /// bar off.
        /// </summary>
        public static bool allColorEnable = false;
        /// <summary>
        /// Set when a paired client is confirmed; cleared by any disconnect and by Stop.
        /// </summary>
        private bool isTCPConnected = false;
        /// <summary>
        /// Holds the last PIN dialog answer. It is written from the dialog task and sent as the
        /// checkpaired field.
        /// </summary>
        private bool checkPaire = false;
        /// <summary>
        /// Set by the receive thread when a paired device sends CheckClientIsAlive. The probe task
        /// reads it after each write and resets it when done.
        /// </summary>
        private bool checkLEDAlive = false;

        /// <summary>
        /// Started on accept and by each received message. A tick stops it and runs the liveness
        /// probe.
        /// </summary>
        DispatcherTimer DetectClientTimer = new DispatcherTimer();

        public Util()
        {
            Init();
        }

        /// <summary>
        /// Loads the saved pairing list, creates the helper, caches the LED type, wires the timer,
        /// and clears both the client and server static-LED flags.
        /// </summary>
        private void Init()
        {
            Package.LoadPairedList();
            QAUtil = new Message.QuestionAnswer();
            LEDtype = CheckLEDType();
            

            // The probe adds its own sleeps. Example: accept at 0 s, tick at 10 s, probes at 10,
            // 20 and 30 s, and with no alive reply TimeoutDisconnect runs at about 40 s.
            DetectClientTimer.Interval = TimeSpan.FromSeconds(10);
            DetectClientTimer.Tick += DetectClientTimer_Tick;

            LEDBarSetting.SetClientLEDStaticEnable(false);
            LEDBarSetting.SetServerLEDStaticEnable(false);
        }

        /// <summary>
        /// Stops the timer first so it does not tick again during the probe unless a message
        /// restarts it. The probe then runs on a pool task so the dispatcher thread never sleeps.
        /// </summary>
        void DetectClientTimer_Tick(object sender, EventArgs e)
        {
            DetectClientTimer.Stop();
            Task check = new Task(() =>
            {
                // Up to three passes. Each writes a ServerDetectClientCommand packet, and an alive
                // reply seen after a write ends the loop early.
                for (int i = 0; i < 3; i++)
                {
                    int colorBarIndex = GetColorBarIndex();
                    string colorData = GetColorData();
                    // Colour data and bar index are read again on every pass, so each probe
                    // carries the settings current at that moment. Command codes are sent as the
                    // decimal string of the enum value.
                    byte[] sData = TCPSendFormat(((int)Package.Command.ServerDetectClientCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorData,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarIndex.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());
                    // Writes on the background task thread. A session the remote closed fails the
                    // write quietly; once Stop has dropped the session there is nothing to probe.
                    TCPSession session = tcpSession;
                    // Returning here also skips TimeoutDisconnect and the reset of checkLEDAlive
                    // below.
                    if (session == null)
                        return;
                    session.Write(sData, 0, sData.Length, ((int)Package.Command.ServerAbleRemoteCommand).ToString());

                    // If there is no reply yet, wait 10 s; the wait also follows the third write
                    // before the final check.
                    if (checkLEDAlive)
                        break;
                    else
                        Thread.Sleep(10000);
                }
                // Three passes without an alive reply: tear down and rebuild all listeners.
                if (!checkLEDAlive)
                {
                    TimeoutDisconnect();
                }
                // Cleared so the next tick needs a fresh CheckClientIsAlive reply.
                checkLEDAlive = false;
            });
            check.Start();
        }

        /// <summary>
        /// Records the remote permission. On a supported model it then builds the listeners on a
        /// new thread so the caller is not blocked. On an unsupported model it turns remote off in
        /// settings and returns with nothing started.
        /// </summary>
        public void Start(bool isRemote)
        {
            isCanBeRemoted = isRemote;

            if (!LEDRemoteFactory.CheckModelSupported())
            {
                isCanBeRemoted = false;
                LEDBarSetting.SetLEDRemoteEnable(false);
                return;
            }

            // If building either listener throws, whatever was created is closed and all three
            // fields are left null, so a later Start builds new objects.
            Thread thread = new Thread(() =>
            {
                try
                {

                    // UDP discovery listener; its handler replies to BroadcastDiscover only while
                    // no live session exists.
                    udpClient = new UDPClient();
                    udpClient.OnRecievedData += udpClient_OnRecievedData;
                    udpClient.Start();

                    // TCP listener; its OnConnected handler takes the accepted session and closes
                    // this listener.
                    tcpServer = new TCPServer();
                    tcpServer.OnConnected += tcpServer_OnConnected;
                    tcpServer.OnDisconnected += tcpServer_OnDisconnected;
                    tcpServer.Start();
                }
                catch (Exception e)
                {
                    if (udpClient != null)
                    {
                        udpClient.Stop();
                        udpClient = null;
                    }
                    if (tcpServer != null)
                    {
                        tcpServer.Close();
                        tcpServer = null;
                    }
                    if (tcpSession != null)
                    {
                        tcpSession.Close();
                        tcpSession = null;
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Unhooks each handler before closing its object, swallows any close error, and nulls all
        /// three fields in finally. Like Start, it does nothing on an unsupported model.
        /// </summary>
        public void Stop()
        {
            if (!LEDRemoteFactory.CheckModelSupported())
                return;

            try
            {
                // The next accepted session starts the liveness timer again.
                DetectClientTimer.Stop();

                if (tcpServer != null)
                {
                    tcpServer.OnConnected -= tcpServer_OnConnected;
                    tcpServer.OnDisconnected -= tcpServer_OnDisconnected;
                    tcpServer.Close();
                }
                if (tcpSession != null)
                {
                    tcpSession.OnDataReceived -= tcpSession_OnDataReceived;
                    tcpSession.OnDisconnected -= tcpSession_OnDisconnected;
                    tcpSession.Close();
                }
                if (udpClient != null)
                {
                    udpClient.OnRecievedData -= udpClient_OnRecievedData;
                    udpClient.Stop();
                }
                
                // Only this flag is reset; checkLEDAlive and checkPaire keep their values.
                isTCPConnected = false;

            }
            catch (Exception e)
            {
                
            }
            finally
            {
                // Cleared even when a Close threw, so the next Start or StartTCPServer builds new
                // objects.
                udpClient = null;
                tcpServer = null;
                tcpSession = null;
            }
        }

        /// <summary>
        /// Rebuilds the listener after a session ends. A non-null tcpServer means one is already
        /// listening, so nothing is done. If Start throws, the partly built server is closed and
        /// cleared.
        /// </summary>
        private void StartTCPServer()
        {
            try
            {
                if (tcpServer == null)
                {
                    tcpServer = new TCPServer();
                    tcpServer.OnConnected += tcpServer_OnConnected;
                    tcpServer.OnDisconnected += tcpServer_OnDisconnected;
                    tcpServer.Start();
                }
            }
            catch 
            {
                if (tcpServer != null)
                {
                    tcpServer.Close();
                    tcpServer = null;
                }
            }
        }


        /// <summary>
        /// Closes the listener once a session is accepted, so no second client is taken while it is
        /// open. The field is nulled even on error, which lets StartTCPServer rebuild it later.
        /// </summary>
        private void StopTCPServer()
        {
            try
            {
                if (tcpServer != null)
                {
                    tcpServer.OnConnected -= tcpServer_OnConnected;
                    tcpServer.OnDisconnected -= tcpServer_OnDisconnected;
                    tcpServer.Close();
                }
            }
            catch 
            {
            }
            finally
            {
                tcpServer = null;
            }
        }

        /// <summary>
        /// Only reopens input handling; unlike DisableRemote it sends nothing to the client.
        /// </summary>
        public void EnableRemote()
        {
            isCanBeRemoted = true;

        }

        /// <summary>
        /// Blocks further input, then notifies any connected client, clears the client static flag,
        /// and closes an open PIN dialog.
        /// </summary>
        public void DisableRemote()
        {
            isCanBeRemoted = false;

            // The checkpaired, colour, mode and bar index fields carry "@FF" instead of live
            // values.
            byte[] sData = TCPSendFormat(((int)Package.Command.ServerAbleRemoteCommand).ToString(),
                                         currentUserName,
                                         LEDtype,
                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                         Package.pairedPinCode,
                                         "@FF",
                                         "@FF",
                                         "@FF",
                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                         "@FF",
                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());

            Console.WriteLine("ServerDisableRemoteCommand " + Package.deviceID + ":" + Package.pairedPinCode);

            // Without a session the change stays local and nothing is written.
            if (tcpSession != null)
                tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerAbleRemoteCommand).ToString()); 
            LEDBarSetting.SetClientLEDStaticEnable(false);
            MsgSender.CheckWindowExistToClose("Pincode");
        }

        /// <summary>
        /// Only clears the flag; the listener is rebuilt from the session's disconnect handler, not
        /// from here.
        /// </summary>
        private void tcpServer_OnDisconnected(TCPSession session)
        {
            isTCPConnected = false;
            Console.WriteLine("tcpServer_OnDisconnected");
        }

        /// <summary>
        /// Handlers are attached before session.start is called. The liveness timer then begins and
        /// the listener is closed, leaving this session as the only client until it disconnects.
        /// </summary>
        private void tcpServer_OnConnected(TCP.TCPSession session)
        {
            tcpSession = session;
            tcpSession.OnDataReceived += tcpSession_OnDataReceived;
            tcpSession.OnDisconnected += tcpSession_OnDisconnected;
            session.start();
            DetectClientTimer.Start();
            
            StopTCPServer();
        }

        /// <summary>
        /// Reopens the listener for the next client and drops client static mode and the PIN
        /// dialog. tcpSession stays set, which is why the UDP handler also checks
        /// tcpClient.Connected. Any error is swallowed.
        /// </summary>
        private void tcpSession_OnDisconnected(TCPSession session)
        {
            try
            {
                isTCPConnected = false;
                Console.WriteLine("tcpSession_OnDisconnected");
                StartTCPServer();

                LEDBarSetting.SetClientLEDStaticEnable(false);
                MsgSender.CheckWindowExistToClose("Pincode");
            }
            catch(Exception e)
            {
            }
        }

        /// <summary>
        /// Drops everything while remote is disabled. Otherwise Package turns the bytes into a
        /// message code, and the cases read Package's static fields such as RemoteLEDMode,
        /// RemoteLEDColor and SelectAllEnable. Nearly every case acts only for an already paired
        /// device.
        /// </summary>
        private void tcpSession_OnDataReceived(byte[] data, int datasize)
        {
            if (isCanBeRemoted)
            {
                int MSG = Package.AnalysisMessage_TCP(data);
                Console.WriteLine(Package.rdata);

                // Any received message, known or not, re-enables the liveness timer if a tick had
                // stopped it.
                DetectClientTimer.Start();

                switch (MSG)
                {
                    //Client ask Server is there ready to connect
                    case (int)Package.Message.ConnectReady:

                        byte[] cData;
                        int colorIndex = GetColorBarIndex();
                        string colorData = GetColorData();

                        // Known device: mark it connected and reply ServerPairedCommand with the
                        // stored PIN.
                        if (Package.CheckDevicePaired())
                        {
                            isTCPConnected = true;
                            cData = TCPSendFormat(((int)Package.Command.ServerPairedCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorData,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorIndex.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());

                            Console.WriteLine("ClientConnectCommand " + Package.deviceID + ":" + Package.pairedPinCode);
                            Console.WriteLine("ServerPairedCommand 1");
                            tcpSession.Write(cData, 0, cData.Length, ((int)Package.Command.ServerPairedCommand).ToString());
                        }
                        else
                        {
                            // Unknown device: a new PIN is generated, sent to the client, and
                            // shown to the local user.
                            Package.pairedPinCode = Package.CreatePinCode();

                            cData = TCPSendFormat(((int)Package.Command.ServerPinCodeCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorData,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorIndex.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());

                            Console.WriteLine("ServerPinCodeCommand 1");
                            tcpSession.Write(cData, 0, cData.Length, ((int)Package.Command.ServerPinCodeCommand).ToString());
                            // MessageBox.Show blocks until answered, so this task waits for the
                            // user and the receive handler does not.
                            Task t = new Task(() => 
                            { 
                                // Closes an earlier PIN window before showing the new one.
                                MsgSender.CheckWindowExistToClose("Pincode");
                                // ServiceNotification lets the box appear without an owner window.
                                MessageBoxResult result = MessageBox.Show(Package.pairedPinCode,
                                                                            "Pincode",
                                                                            MessageBoxButton.YesNo,
                                                                            MessageBoxImage.Asterisk,
                                                                            MessageBoxResult.None,
                                                                            MessageBoxOptions.ServiceNotification);
                                checkPaire = result == MessageBoxResult.Yes;
                                if (checkPaire)
                                {
                                    // Any earlier entry for this device is removed first, so Add
                                    // never meets an existing key and a re-paired device gets its
                                    // new PIN. The list is saved at once.
                                    if(Package.PairedList.ContainsKey(Package.deviceID))
                                        Package.PairedList.Remove(Package.deviceID);
                                    Package.PairedList.Add(Package.deviceID, Package.pairedPinCode);
                                    Package.SavePairedList();
                                    if (!isTCPConnected)
                                    {
                                        isTCPConnected = true;
                                    }
                                }
                                cData = null;
                                // Always sent, whatever the answer. The checkPaire field carries
                                // this dialog's result.
                                cData = TCPSendFormat(((int)Package.Command.ServerCheckPairedCommand).ToString(), currentUserName, LEDtype, LEDBarSetting.GetLedBarEnable().ToString(), Package.pairedPinCode, this.checkPaire.ToString(), colorData, LEDBarSetting.GetMode().ToString(), LEDBarSetting.GetLedSelectAll().ToString(), colorIndex.ToString(), LEDBarSetting.GetServerLEDStaticEnable().ToString());

                                Console.WriteLine("ServerCheckPairedCommand 1");

                                this.tcpSession.Write(cData, 0, cData.Length, ((int)Package.Command.ServerCheckPairedCommand).ToString());

                                autoResetEvent.Set();
                                
                            });
                            t.Start();
                            
                        }

                        break;

                    //when client want to turn the brightness
                    case (int)Package.Message.SetBrightness:
                        int colorBarIndex = GetColorBarIndex();
                        string colorDataBrightness = GetColorData();

                        if (Package.CheckDevicePaired())
                        {
                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerBrightnessCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorDataBrightness,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarIndex.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());
                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerBrightnessCommand).ToString());


                            // For example, RemoteLEDMode "3" calls SwitchLEDMode(3); an empty or
                            // non-numeric value changes nothing.
                            if (int.TryParse(Package.RemoteLEDMode, out int remoteMode))
                                SwitchLEDMode(remoteMode);


                        }
                        break;

                    // Read-only request: reply with the current state and change nothing.
                    case (int)Package.Message.GetBrightness:
                        if (Package.CheckDevicePaired())
                        {
                            int colorBarValue = GetColorBarIndex();
                            string colorDataValue = GetColorData();
                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerBrightnessReceivedCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorDataValue,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarValue.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());
                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerBrightnessReceivedCommand).ToString());
                        }

                        break;

                    // Answered only while the host has not taken static mode itself. The colour
                    // field here is always the one selected (or default) colour, even on MCU
                    // models, unlike GetColorData.
                    case (int)Package.Message.SetLedStatic:
                        if (Package.CheckDevicePaired() && !LEDBarSetting.GetServerLEDStaticEnable())
                        {

                            int clientColorBarIndex = GetColorBarIndex();
                            if (!LEDBarSetting.GetSelectedColor(out Color color))
                                color = LEDBarSetting.GetDefaultColor();
                            string clientColorData = color.ToString();
                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerStaticLEDCommand).ToString(),
                                                          currentUserName,
                                                          LEDtype,
                                                          LEDBarSetting.GetLedBarEnable().ToString(),
                                                          Package.pairedPinCode,
                                                          "@FF",
                                                          clientColorData,
                                                          LEDBarSetting.GetMode().ToString(),
                                                          LEDBarSetting.GetLedSelectAll().ToString(),
                                                          clientColorBarIndex.ToString(),
                                                          LEDBarSetting.GetServerLEDStaticEnable().ToString());
                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerStaticLEDCommand).ToString());
                        }
                        break;
                    //to turn off the led
                    case (int)Package.Message.SinkLEDBarOff:
                        int colorBarValueOff = GetColorBarIndex();
                        string colorDataValueOff = GetColorData();

                        if (Package.CheckDevicePaired())
                        {

                            allColorEnable = false;


                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerBrightnessCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorDataValueOff,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarValueOff.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());

                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerBrightnessCommand).ToString());


                            // A null colour list becomes an empty string, which Split turns into
                            // one empty entry.
                            string[] SList = (Package.RemoteLEDColor ?? string.Empty).Split(',');

                            try
                            {
                                // Copies the first six entries into keys "1" to "6". With fewer
                                // entries, SList[i] throws and the catch ends the copy: for
                                // "Red,Blue", keys "1" and "2" are set, "3" to "6" keep their old
                                // values, and the list is still saved.
                                for (int i = 0; i < 6; i++)
                                {
                                    LEDBarSetting.LEDNumList[(i + 1).ToString()] = SList[i];
                                }
                            }
                            catch (Exception e)
                            {
                                string message = e.Message;
                            }

                            LEDBarSetting.SaveLEDNumList();

                            // SList always has at least one element, so index 0 does not throw; an
                            // empty first entry just makes the parse fail.
                            bool hasColor = TryParseColor(SList[0], out Color sColor);

                            // An unparsable SelectAllEnable leaves checkSelect false.
                            bool.TryParse(Package.SelectAllEnable, out bool checkSelect);

                            // Only in select-all mode does the first colour become the selected
                            // colour, and only if it parses.
                            if (checkSelect)
                            {
                                LEDBarSetting.SetLedSelectAll(true);
                                if (hasColor)
                                    LEDBarSetting.SetSelectedColor(sColor);
                            }
                            else
                            {
                                LEDBarSetting.SetLedSelectAll(false);
                            }

                            // Color mode is set, which SwitchLEDMode treats as enabled.
                            SwitchLEDMode((int)LEDBarMsg.CmdType.Color);
                        }
                        break;
                    //to turn on the led
                    case (int)Package.Message.SinkLEDBarOn:
                        int colorBarValueOn = GetColorBarIndex();
                        string colorDataValueOn = GetColorData();

                        if (Package.CheckDevicePaired())
                        {
                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerBrightnessCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorDataValueOn,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarValueOn.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());

                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerBrightnessCommand).ToString());


                            if (TryParseColor(Package.RemoteLEDColor, out Color sColor))
                            {
                                LEDBarSetting.SetSelectedColor(sColor);
                                SwitchLEDMode((int)LEDBarMsg.CmdType.Color);
                            }
                        }
                        break;

                    // Only replies with ServerRestLEDCommand and the current state; no setting is
                    // changed here.
                    case (int)Package.Message.RestBrightnessReject:
                        int colorBarValueReject = GetColorBarIndex();
                        string colorDataValueReject = GetColorData();

                        if (Package.CheckDevicePaired())
                        {
                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerRestLEDCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         colorDataValueReject,
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarValueReject.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());
                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerRestLEDCommand).ToString());
                        }
                        break;
                    // The liveness reply. Only a paired device's answer counts, and the probe task
                    // sees it after its current write.
                    case (int)Package.Message.CheckClientIsAlive:

                        if (Package.CheckDevicePaired())
                        {
                            checkLEDAlive = true;
                        }

                        break;

                    // This reply sends "@FF" in place of colour data; the bar index is still
                    // current.
                    case (int)Package.Message.ClientRequestState:
                        int colorBarState = GetColorBarIndex();

                        if (Package.CheckDevicePaired())
                        {
                            byte[] sData = TCPSendFormat(((int)Package.Command.ServerBrightnessCommand).ToString(),
                                                         currentUserName,
                                                         LEDtype,
                                                         LEDBarSetting.GetLedBarEnable().ToString(),
                                                         Package.pairedPinCode,
                                                         "@FF",
                                                         "@FF",
                                                         LEDBarSetting.GetMode().ToString(),
                                                         LEDBarSetting.GetLedSelectAll().ToString(),
                                                         colorBarState.ToString(),
                                                         LEDBarSetting.GetServerLEDStaticEnable().ToString());
                            tcpSession.Write(sData, 0, sData.Length, ((int)Package.Command.ServerBrightnessCommand).ToString());
                        }
                        break;

                    case (int)Package.Message.ConnectRemoteByCode:
                        if (Package.CheckDevicePaired())
                        {
                            // These two messages just switch the client static flag:
                            // ConnectRemoteByCode turns it off, ClientAbleOrDisableRemote turns it
                            // on.
                            LEDBarSetting.SetClientLEDStaticEnable(false);
                        }


                        break;

                    case (int)Package.Message.ClientAbleOrDisableRemote:

                        if (Package.CheckDevicePaired())
                        {
                            LEDBarSetting.SetClientLEDStaticEnable(true);
                        }


                        break;
                    // Unknown codes are ignored, though the timer was already re-enabled above.
                    default:
                        
                        break;
                }
            }
        }

        //End TCP

        //Start UDP
        /// <summary>
        /// UDP broadcast reciver
        /// </summary>
        /// <param name="data"></param>
        /// <param name="remoteEndpoint"></param>
        private void udpClient_OnRecievedData(byte[] data, EndPoint remoteEndpoint)
        {
            // Replies to discovery with a short three-field packet sent to the sender's address on
            // port 8060, not to the port the broadcast came from.
            if (isCanBeRemoted)
            {
                int MSG = Package.AnalysisMessage_UDP(data);

                IPEndPoint client = (IPEndPoint)remoteEndpoint;
                IPEndPoint ep = new IPEndPoint(client.Address, 8060);
                byte[] sData;

                switch (MSG)
                {
                    case (int)Package.Message.BroadcastDiscover:

                        // Replies only when no session exists or the kept session has dropped, so
                        // a host with a live client does not answer new discovery.
                        if (tcpSession == null || !tcpSession.tcpClient.Connected)
                        {
                            sData = UDPSendFormat(((int)Package.Command.ServerAnswerFindDeviceCommand).ToString(), currentUserName, LEDtype);
                            udpClient.Send(sData, ep);
                        }

                        break;
                }

            }
        }

        /// <summary>
        /// Every mode except LEDBarTurnOff enables the bar. The mode is stored, then passed on both
        /// by MsgSender.Send with LEDBarMsg.CmdMessageID and by a message posted to a window found
        /// by its title.
        /// </summary>
        private void SwitchLEDMode(int mode)
        {
            if (mode == (int)LEDBarMsg.CmdType.LEDBarTurnOff)
                LEDBarSetting.SetLedBarEnable(false);
            else
                LEDBarSetting.SetLedBarEnable(true);

            LEDBarSetting.SetMode(mode);

            MsgSender.Send(LEDBarMsg.CmdMessageID, mode);            
            MsgSender.PostMsgToWindow("Gaming Center", 4757, mode, 0);
        }

        /// <summary>
        /// Accepts any string the WPF ColorConverter understands, such as "Red" or "#FF0000". Null,
        /// empty, throwing or non-Color input returns false with color left at its default.
        /// </summary>
        private static bool TryParseColor(string value, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrEmpty(value))
                return false;
            try
            {
                object converted = ColorConverter.ConvertFromString(value);
                if (converted is Color)
                {
                    color = (Color)converted;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// MCU support overrides plain support when both are reported; if neither is reported, the
        /// result is an empty string.
        /// </summary>
        private string CheckLEDType()
        {
            string LEDType = string.Empty;
            //set LED Type
            if (LEDUtil.IsSupport())
                LEDType = "Normal";

            if (LEDUtil.IsSupportMCU())
                LEDType = "MCU";
            return LEDType;

        }


        /// <summary>
        /// MCU models send every LEDNumList value followed by a comma, in the list's enumeration
        /// order; for example, Red and Blue give "Red,Blue,". Other supported models send one
        /// colour from Color.ToString in #AARRGGBB form. With no LED type the result is empty.
        /// </summary>
        private string GetColorData()
        {
            string colorData = string.Empty;

            // Re-checked on every call instead of using the cached LEDtype field.
            string colortype = CheckLEDType();

            if (!string.IsNullOrEmpty(colortype))
            {
                if (colortype.Equals("MCU"))
                {
                    foreach (KeyValuePair<string, string> kvp in LEDBarSetting.LEDNumList)
                    {
                        colorData = colorData + kvp.Value + ",";
                    }
                }
                else
                {
                    if (!LEDBarSetting.GetSelectedColor(out Color color))
                        color = LEDBarSetting.GetDefaultColor();
                    colorData = color.ToString();

                }
            }
            return colorData;
        }

        /// <summary>
        /// Divides a positive stored index by 10 and truncates: 57 gives 5 and 100 gives 10. Zero
        /// or negative values skip the division, so -15 stays -15. Any exception yields 0.
        /// </summary>
        private int GetColorBarIndex()
        {
            try
            {
                double colorBarIndex = LEDBarSetting.GetLEDBarIndex();
                if (colorBarIndex > 0)
                {
                    colorBarIndex /= 10;
                }
                return (int)(colorBarIndex);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        //timeout issue
        private void TimeoutDisconnect()
        {
            // Full restart: Stop drops the session and listeners, then Start rebuilds them with
            // the current remote flag. Any error is swallowed.
            try
            {
                this.Stop();

                this.Start(isCanBeRemoted);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ends every field with a newline, including the last; for example, ("1","pc","MCU","x")
        /// gives "1\npc\nMCU\nx\n" in UTF-8.
        /// </summary>
        private byte[] SendFormat(string command, string pcID, string LEDtype, string msg)
        {
            string str = command + "\n" + pcID + "\n" + LEDtype + "\n" + msg + "\n";

            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// The same layout as the four-field form, with LEDEnable as a fifth line.
        /// </summary>
        private byte[] SendFormat(string command, string pcID, string LEDtype, string msg, string LEDEnable)
        {
            string str = command + "\n" + pcID + "\n" + LEDtype + "\n" + msg + "\n" + LEDEnable + "\n";

            return Encoding.UTF8.GetBytes(str);
        }




        /// <summary>
        /// Builds the 12-line TCP packet: the eleven arguments in order, then the LED count from
        /// LEDBarSetting, each ending with a newline. The field order is the wire format, so
        /// reordering parameters changes what the client reads, and a value containing a newline
        /// shifts every later field.
        /// </summary>
        private byte[] TCPSendFormat(string command, string pcID, string LEDtype, string LEDEnable, string pincode, string checkpaired, string colorsetting, string LEDMode, string selectAll, string colorBarIndex, string staticEnable)
        {
            string str = command + "\n"
                        + pcID + "\n"
                        + LEDtype + "\n"
                        + LEDEnable + "\n"
                        + pincode + "\n"
                        + checkpaired + "\n"
                        + colorsetting + "\n"
                        + LEDMode + "\n"
                        + selectAll + "\n"
                        + colorBarIndex + "\n"
                        + staticEnable + "\n"
                        + LEDBarSetting.GetLedNum().ToString() + "\n";

            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Three newline-ended fields, command, user name and LED type, used for the discovery
        /// reply.
        /// </summary>
        private byte[] UDPSendFormat(string command, string pcID, string LEDtype)
        {
            string str = command + "\n" + pcID + "\n" + LEDtype + "\n";

            return Encoding.UTF8.GetBytes(str);
        }
    }
}
