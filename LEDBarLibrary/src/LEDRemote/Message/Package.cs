using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace LEDBarLibrary.LEDRemote.Message
{
    /// <summary>
    /// The remote's wire format. Every packet is UTF-8 text whose fields each end with "\n"; the
    /// first field is a Message code (remote to PC) or a Command code (PC to remote). TCP packets
    /// from the remote carry: message, device id, mode, colour (a comma list for the LED number
    /// list), select-all. UDP discovery packets carry the message alone. The last packet read is
    /// kept in the static fields below.
    /// </summary>
    public class Package
    {
        public enum Message
        {
            BroadcastDiscover = 1,
            ConnectReady = 2,
            SetBrightness = 3,
            GetBrightness = 4,
            SetLedStatic = 5,
            SinkLEDBarOff = 6,
            SinkLEDBarOn = 7,
            RestBrightnessReject = 8,
            CheckClientIsAlive = 9,
            ClientRequestState = 10,
            ConnectRemoteByCode = 11,
            ClientAbleOrDisableRemote = 12,
        }

        public enum Command
        {
            ServerAnswerFindDeviceCommand = 101,
            ServerPairedCommand = 102,
            ServerPinCodeCommand = 103,
            ServerCheckPairedCommand = 104,
            ServerBrightnessCommand = 105,
            ServerBrightnessReceivedCommand = 106,
            ServerStaticLEDCommand = 107,
            ServerRestLEDCommand = 108,
            ServerDetectClientCommand = 109,
            ServerAbleRemoteCommand = 110,
        }

        static string PairedFileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\LEDRemotePaired.xml";

        /// <summary>
        /// Device id to the pin code it was paired with.
        /// </summary>
        public static Dictionary<string, string> PairedList = new Dictionary<string, string>();

        public static string rdata = string.Empty;
        public static string deviceID = string.Empty;
        public static string pairedPinCode = string.Empty;
        public static string RemoteLEDMode = string.Empty;
        public static string RemoteLEDColor = string.Empty;
        public static string SelectAllEnable = string.Empty;

        private static Random PinRandom = new Random();

        /// <summary>
        /// Returns the Message code, or 0 when the first field is not a number.
        /// </summary>
        public static int AnalysisMessage_TCP(byte[] data)
        {
            string[] fields = Split(data);
            deviceID = Field(fields, 1);
            RemoteLEDMode = Field(fields, 2);
            RemoteLEDColor = Field(fields, 3);
            SelectAllEnable = Field(fields, 4);
            return MessageCode(fields);
        }

        public static int AnalysisMessage_UDP(byte[] data)
        {
            return MessageCode(Split(data));
        }

        /// <summary>
        /// A device is paired when its id is in the list; its pin becomes the one sent back.
        /// </summary>
        public static bool CheckDevicePaired()
        {
            string pin;
            if (string.IsNullOrEmpty(deviceID) || !PairedList.TryGetValue(deviceID, out pin))
                return false;
            pairedPinCode = pin;
            return true;
        }

        public static string CreatePinCode()
        {
            return PinRandom.Next(0, 10000).ToString("D4");
        }

        public static void LoadPairedList()
        {
            PairedList.Clear();
            if (!File.Exists(PairedFileName))
                return;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(PairedFileName);
            foreach (XmlElement node in xmlDoc.SelectSingleNode("PairedList").ChildNodes)
            {
                PairedList[node.GetAttribute("ID")] = node.GetAttribute("PinCode");
            }
        }

        public static void SavePairedList()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("PairedList");
            xmlDoc.AppendChild(root);
            foreach (KeyValuePair<string, string> kvp in PairedList)
            {
                XmlElement node = xmlDoc.CreateElement("Device");
                node.SetAttribute("ID", kvp.Key);
                node.SetAttribute("PinCode", kvp.Value);
                root.AppendChild(node);
            }
            xmlDoc.Save(PairedFileName);
        }

        private static string[] Split(byte[] data)
        {
            rdata = Encoding.UTF8.GetString(data).TrimEnd('\0');
            return rdata.Split('\n');
        }

        private static string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index] : string.Empty;
        }

        private static int MessageCode(string[] fields)
        {
            int code;
            return int.TryParse(fields[0], out code) ? code : 0;
        }
    }
}
