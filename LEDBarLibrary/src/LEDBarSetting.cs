/*
 * Persists LED bar settings for all users in the local-machine registry and in two XML files,
 * using static members only. Most getters read a string through GetKeyValue and convert it,
 * falling back to a per-setting default when the key, the value or the conversion fails. Most
 * setters write the value's ToString text through SetKeyValue, so booleans round-trip as
 * "True"/"False". Most values live under the LEDBar subkey, while the HDD LED, monitor and
 * VR-ready values sit one level up. The per-LED colour table and the user-defined list are shared
 * static collections that the Load methods replace from XML and SaveLEDNumList writes back.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LEDBarLibrary
{
    public class LEDBarSetting
    {
        static string ModelKeyName = "ModelName";
        static string LedColorKeyName = "LEDColor";
        static string LedModeKeyName = "LEDMode";
        static string LedBarEnableKeyName = "LEDBarEnable";
        static string LedS3ModeKeyName = "LEDS3Mode";
        static string MCULednumber = "MCULedNumber";
        static string LedSelectAll = "LEDSelectAll";
        static string VGASupport = "VGASupport";
        static string LedRemoteKeyName = "LEDRemoteEnable";
        static string VRDeviceKeyName = "VRDeviceEnable";
        static string VRReadyKeyName = "VRready";
        static string MonitorKeyName = "MoniterEnable";
        static string LEDColorBarIndex = "LEDBarIndex";
        static string HDDLEDKeyName = "HDDLED";

        static string LEDAudioSettingName = "AudioSettingStatus";
        static string LEDDynamicSettingName = "DynamicSettingStatus";

        static string HDDLEDSettingKeyName = "HDDLEDEnable";
        static string ServerLEDColorStaticSetting = "ServerLEDColorStaticEnable";
        static string ClientLEDColorStaticSetting = "ClientLEDColorStaticEnable";

        /// <summary>
        /// Parent key of Path; the HDD LED, monitor and VR-ready values are read and written here
        /// rather than under the LEDBar subkey.
        /// </summary>
        static string WMIHookPath = @"Software\PELRAVEL\WMIHookBtnFn";
        static string Path = @"Software\PELRAVEL\WMIHookBtnFn\LEDBar";

        /// <summary>
        /// Holds the number-to-colour table written by SaveLEDNumList and read by LoadLEDNumList;
        /// when this file is absent, SyncLEDNumList seeds defaults.
        /// </summary>
        static string fileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\LEDSetting.xml";
        /// <summary>
        /// Only read by this class: LoadUserdefineSetting parses it, and nothing here writes it.
        /// </summary>
        static string UserdefinefileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\defaultLEDs.xml";

        /// <summary>
        /// 預設燈號
        /// </summary>
        static System.Windows.Media.Color DefaultLEDColor = System.Windows.Media.Colors.Red;
        /// <summary>
        /// Returns the in-memory default, which starts as red and can be replaced by
        /// SetDefaultColor; it is never stored in the registry.
        /// </summary>
        public static System.Windows.Media.Color GetDefaultColor()
        {
            return DefaultLEDColor;
        }
        /// <summary>
        /// Keys are LED numbers as strings and values are Color.ToString text, e.g. "1" mapped to
        /// "#FFFF0000" for the initial red; shared by every caller and rebuilt by LoadLEDNumList
        /// and SyncLEDNumList.
        /// </summary>
        public static Dictionary<string, string> LEDNumList = new Dictionary<string, string>();

        /// <summary>
        /// Filled only by LoadUserdefineSetting, so it stays empty when the defaultLEDs file does
        /// not exist.
        /// </summary>
        public static List<UserDefineInfo> UserDefineList = new List<UserDefineInfo>();
        public static bool GetSelectedColor(out System.Windows.Media.Color _color)
        {
            // The result comes from HexStrHelper.ToColor applied to the stored text, which is an
            // empty string when the key or value is missing.
            return HexStrHelper.ToColor(GetKeyValue(LedColorKeyName), out _color);
        }
        public static int GetMode()
        {
            int mode = 1;
            try
            {
                // A missing value arrives as an empty string, which Convert.ToInt32 rejects with a
                // FormatException, so the default 1 survives; a stored "3" gives 3.
                mode = Convert.ToInt32(GetKeyValue(LedModeKeyName));
            }
            catch
            { }
            return mode;
        }
        public static bool GetLedBarEnable()
        {
            bool isEnable = true;
            try
            {
                // Convert.ToBoolean accepts "True"/"False" in any letter case, matching what
                // SetLedBarEnable writes; anything else, including the empty string for a missing
                // value, leaves the default true.
                isEnable = Convert.ToBoolean(GetKeyValue(LedBarEnableKeyName));
            }
            catch
            { }
            return isEnable;
        }
        public static bool GetS3Mode()
        {
            bool isEnable = false;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(LedS3ModeKeyName));
            }
            catch
            { }
            return isEnable;

        }

        public static int GetLedNum()
        {
            int ledNum = 0;
            try
            {
                // SetLedNumber stores its string verbatim, so a non-numeric string written there
                // reads back here as 0.
                ledNum = Convert.ToInt32(GetKeyValue(MCULednumber));
            }
            catch
            { }
            return ledNum;
        }

        public static bool GetLedSelectAll()
        {
            bool isEnable = false;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(LedSelectAll));
            }
            catch
            { }
            return isEnable;
        }

        /// <summary>
        /// Does not read the VGASupport value that SetVGASupport writes; it answers from a fresh
        /// CheckVGAList.GetWMI query on each call.
        /// </summary>
        public static bool GetVGASupport()
        {
            bool IsSupport = false;
            List<CheckVGAList.WMI_VGA> VGAList = CheckVGAList.GetWMI();
            for (int i = 0; i < VGAList.Count; i++)
            {
                // Vendor IDs use case-sensitive string equality, so only these exact spellings
                // count; one matching adapter is enough, and an empty list gives false.
                if(VGAList[i].VID.Equals("10DE") || VGAList[i].VID.Equals("1002"))
                {
                    IsSupport = true;
                }
            }
            return IsSupport;
        }
        public static bool GetLEDRemoteEnable()
        {
            bool isEnable = true;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(LedRemoteKeyName));
            }
            catch
            { }
            return isEnable;
        }

        public static bool GetVRDeviceEnable()
        {
            bool isEnable = false;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(VRDeviceKeyName));
            }
            catch
            { }
            return isEnable;
        }
        public static bool GetVRreadyIsSupport()
        {
            bool support = false;
            try
            {
                // A stored "1" means supported. Any other integer, such as "0", also writes
                // VRDeviceEnable as False. A missing value throws on conversion, skipping that
                // write and returning false.
                int isEnable = Convert.ToInt32(GetKeyValue(VRReadyKeyName, WMIHookPath));
                if (isEnable == 1) support = true;
                else SetVRDeviceEnable(false);
            }
            catch
            { }
            return support;
        }
        public static int GetLEDBarIndex()
        {
            int lastSelectIndex = 0;
            try
            {
                lastSelectIndex = Convert.ToInt32(GetKeyValue(LEDColorBarIndex));
            }
            catch
            { }
            return lastSelectIndex;
        }
        public static bool GetServerLEDStaticEnable()
        {
            bool isEnable = true;
            try
            {
                // Server and client static-colour flags are separate values, each defaulting to
                // true when unset.
                isEnable = Convert.ToBoolean(GetKeyValue(ServerLEDColorStaticSetting));
            }
            catch
            { }
            return isEnable;
        }
        public static bool GetClientLEDStaticEnable()
        {
            bool isEnable = true;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(ClientLEDColorStaticSetting));
            }
            catch
            { }
            return isEnable;
        }
        public static bool GetHDDLEDSupported()
        {
            bool IsEnable = false;
            try
            {
                // Support is an integer flag in the parent key, and only exactly 1 counts, so "2"
                // or a missing value both give false.
                int isSupport= Convert.ToInt32(GetKeyValue(HDDLEDKeyName, WMIHookPath));
                if (isSupport == 1) IsEnable = true;
            }
            catch
            { }
            return IsEnable;
        }
        public static bool GetHDDLEDEnabled()
        {
            bool IsEnable = true;
            try
            {
                // Whether the HDD LED is on is a separate boolean in the parent key, written by
                // SetHDDLEDEnable; it defaults to true independently of GetHDDLEDSupported.
                IsEnable = Convert.ToBoolean(GetKeyValue(HDDLEDSettingKeyName, WMIHookPath));
            }
            catch
            { }
            return IsEnable;
        }
        public static bool GetMonitorEnable()
        {
            bool IsEnable = false;
            try
            {
                // The "MoniterEnable" name is the same one SetMonitorEnable writes into the same
                // parent key.
                IsEnable = Convert.ToBoolean(GetKeyValue(MonitorKeyName, WMIHookPath));
            }
            catch (Exception)
            {
            }
            return IsEnable;
        }
        public static int GetAudioSettingState()
        {
            int mode = 12;
            try
            {
                mode = Convert.ToInt32(GetKeyValue(LEDAudioSettingName));
            }
            catch
            { }
            return mode;
        }
        /// <summary>
        /// Defaults to the CmdType code for Rainbow (7), not its Mode value.
        /// </summary>
        public static int GetDynamicSettingState()
        {
            int mode = (int)LEDBarLibrary.LEDBarMsg.CmdType.Rainbow;
            try
            {
                mode = Convert.ToInt32(GetKeyValue(LEDDynamicSettingName));
            }
            catch
            { }
            return mode;
        }

        /// <summary>
        /// On first run, seeds LEDs 1 to 8 with the current default colour and writes the file.
        /// The list is cleared first, so a second call before the file exists seeds it again.
        /// </summary>
        public static void SyncLEDNumList()
        {
            if (!File.Exists(fileName))
            {
                LEDNumList.Clear();
                for (int i = 1; i < 9; i++)
                {
                    // Colours are stored as DefaultLEDColor.ToString() text, e.g. "#FFFF0000" for
                    // red, so a default set earlier through SetDefaultColor is what gets seeded.
                    LEDNumList.Add(i.ToString(), DefaultLEDColor.ToString());
                }
                SaveLEDNumList();
            }
            else LoadLEDNumList();
        }
        /// <summary>
        /// Changes only the in-memory default used by GetDefaultColor and by SyncLEDNumList
        /// seeding; colours already in LEDNumList or the file are left as they are.
        /// </summary>
        public static void SetDefaultColor(System.Windows.Media.Color defcolor)
        {
            DefaultLEDColor = defcolor;
        }
        public static void SetSelectedColor(System.Windows.Media.Color _color)
        {
            // Stored in the text form from HexStrHelper.ToHex, which GetSelectedColor hands back
            // to HexStrHelper.ToColor.
            SetKeyValue(LedColorKeyName, HexStrHelper.ToHex(_color));
        }
        public static void SetMode(int mode)
        {
            SetKeyValue(LedModeKeyName, mode.ToString());
        }
        public static void SetLedBarEnable(bool isEnable)
        {
            SetKeyValue(LedBarEnableKeyName, isEnable.ToString());
        }
        public static void SetS3Mode(bool isTurnOn)
        {
            SetKeyValue(LedS3ModeKeyName, isTurnOn.ToString());
        }
        public static void SetLedNumber(string num)
        {
            SetKeyValue(MCULednumber, num);
        }
        public static void SetLedSelectAll(bool isSetAll)
        {
            SetKeyValue(LedSelectAll, isSetAll.ToString());
        }
        public static void SetVGASupport(bool isSupport)
        {
            SetKeyValue(VGASupport, isSupport.ToString());
        }
        public static void SetLEDRemoteEnable(bool isEnable)
        {
            SetKeyValue(LedRemoteKeyName, isEnable.ToString());
        }

        /// <summary>
        /// Also called by GetVRreadyIsSupport to turn the flag off when the parent key reports a
        /// VR-ready value other than 1.
        /// </summary>
        public static void SetVRDeviceEnable(bool isEnable)
        {
            SetKeyValue(VRDeviceKeyName, isEnable.ToString());
        }
        public static void SetColorBarIndex(int index)
        {
            SetKeyValue(LEDColorBarIndex, index.ToString());
        }
        public static void SetServerLEDStaticEnable(bool isEnable)
        {
            SetKeyValue(ServerLEDColorStaticSetting, isEnable.ToString());
        }
        public static void SetClientLEDStaticEnable(bool isEnable)
        {
            SetKeyValue(ClientLEDColorStaticSetting, isEnable.ToString());
        }
        public static void SetHDDLEDEnable(bool isEnable)
        {
            // Writes into the parent key through the three-argument overload, unlike most setters,
            // which write under the LEDBar subkey.
            SetKeyValue(WMIHookPath, HDDLEDSettingKeyName, isEnable.ToString());
        }
        public static void SetMonitorEnable(bool isEnable)
        {
            SetKeyValue_M(WMIHookPath, MonitorKeyName, isEnable.ToString());
        }
        public static void SetAudioSettingStatus(int mode)
        {
            SetKeyValue(LEDAudioSettingName, mode.ToString());
        }
        public static void SetDynamicSettingStatus(int mode)
        {
            SetKeyValue(LEDDynamicSettingName, mode.ToString());
        }
        /// <summary>
        /// Builds a fresh document with a LEDNumList root and one Client element per entry,
        /// carrying Number and Color attributes, then overwrites the file; the seeded table gives
        /// eight Client elements numbered 1 to 8. Exceptions from Save are not caught here.
        /// </summary>
        public static void SaveLEDNumList()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root;
            root = xmlDoc.CreateElement("LEDNumList");
            xmlDoc.AppendChild(root);
            foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in LEDNumList)
            {
                XmlElement cnode = xmlDoc.CreateElement("Client");
                cnode.SetAttribute("Number", kvp.Key);
                cnode.SetAttribute("Color", kvp.Value);
                root.AppendChild(cnode);
            }
            xmlDoc.Save(fileName);
        }
        public static void LoadLEDNumList()
        {
            if (File.Exists(fileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external entities and DTD references in the file are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                // The root element must be named LEDNumList, or datasource is null and the loop
                // below throws.
                XmlElement datasource = (XmlElement)xmlDoc.SelectSingleNode("LEDNumList");
                // The table is cleared only after the file has parsed, so a file that fails to
                // load leaves the previous entries in place.
                if (LEDNumList.Count > 0) LEDNumList.Clear();
                foreach (XmlElement c_node in datasource.ChildNodes)
                {
                    // Every child must be an element, and Number values must be unique, because
                    // Dictionary.Add throws on a repeated key; an absent attribute comes back as
                    // an empty string.
                    LEDNumList.Add(c_node.GetAttribute("Number"), c_node.GetAttribute("Color"));
                }
            }
        }
        public static void LoadUserdefineSetting()
        {
            if (File.Exists(UserdefinefileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(UserdefinefileName);

                // Expects a UserDefineSetting root with a UserDefineList child; each element under
                // it becomes one UserDefineInfo built from its LEDMode, Time, StartColor and
                // StopColor attribute strings, in that order.
                XmlNode childTreeNode = xmlDoc.SelectSingleNode("UserDefineSetting");
                XmlElement datasource = (XmlElement)childTreeNode.SelectSingleNode("UserDefineList");
                if (UserDefineList.Count > 0) UserDefineList.Clear();
                foreach (XmlElement c_node in datasource.ChildNodes)
                {
                    UserDefineList.Add(new UserDefineInfo(c_node.GetAttribute("LEDMode"), c_node.GetAttribute("Time"), c_node.GetAttribute("StartColor"), c_node.GetAttribute("StopColor")));
                }
            }
        }
        /// <summary>
        /// The write result is discarded, so the public setters cannot tell whether the value was
        /// stored.
        /// </summary>
        private static void SetKeyValue(string keyName, string value)
        {
            SetKeyValue(Path, keyName, value);
        }
        /// <summary>
        /// CreateSubKey opens the key for writing or creates it. Any exception, such as refused
        /// write access to HKEY_LOCAL_MACHINE, is swallowed and reported as false.
        /// </summary>
        private static bool SetKeyValue(string subKeyName, string keyName, string value)
        {
            bool result = true;
            try
            {
                using (RegistryKey baseKey = Registry.LocalMachine.CreateSubKey(subKeyName))
                {
                    if (baseKey != null) baseKey.SetValue(keyName, value);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Performs the same open-or-create and write as the three-argument SetKeyValue;
        /// SetMonitorEnable calls it and discards the returned value.
        /// </summary>
        private static bool SetKeyValue_M(string subKeyName, string keyName, string value)
        {
            bool result = false;
            try
            {
                using (RegistryKey baseKey = Registry.LocalMachine.CreateSubKey(subKeyName))
                {
                    if (baseKey != null) baseKey.SetValue(keyName, value);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Returns an empty string when the key is absent (OpenSubKey gives null) or the value is
        /// absent (GetValue gives null and ToString throws inside the try). The getters'
        /// conversions then fail on that empty string, which is how their defaults take effect.
        /// </summary>
        private static string GetKeyValue(string keyName)
        {
            string value = string.Empty;
            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(Path))
            {
                if (baseKey != null)
                {
                    try
                    {
                        value = baseKey.GetValue(keyName).ToString();
                    }
                    catch { }
                }
            }
            return value;
        }
        /// <summary>
        /// The value name comes first and the path second, the reverse of the argument order in the
        /// three-argument SetKeyValue.
        /// </summary>
        private static string GetKeyValue(string keyName, string path)
        {
            string value = string.Empty;
            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(path))
            {
                if (baseKey != null)
                {
                    try
                    {
                        value = baseKey.GetValue(keyName).ToString();
                    }
                    catch { }
                }
            }
            return value;
        }
    }
}
