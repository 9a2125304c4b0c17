/*
 * Chooses the LED controller implementation for the machine by matching its model name against
 * known fragments. The static constructor reads the name once, from the first CIM_Product entry
 * over WMI, and FindLEDType returns the type of the first fragment that name contains. newInstance
 * builds the ILED controllers and newMCUInstance the IMCU_LED ones; each returns null for the
 * other's types and for no match. Some branches also configure the new object or write shared
 * settings before returning it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;
using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
    class LEDFactory
    {        
        /// <summary>
        /// None is the no-match result; both factory methods reach their default branch and return
        /// null for it.
        /// </summary>
        private enum LEDType
        {
            None = 0,
            Nuvoton,
            Nuvoton_DualColor,
            MCULED,
            FinTek,
            Nuvoton_B906,
            RenesasLED,

        }

        /// <summary>
        /// Keys are substrings looked for inside the model name, not whole names, so "B901" also
        /// matches a name such as "B901X".
        /// </summary>
        private static Dictionary<string, LEDType> ModelDictionary;
        public static string ModelName;

        #region Static

        static LEDFactory()
        {            
            ModelDictionary = new Dictionary<string, LEDType>
            {
                { "B106", LEDType.Nuvoton }
                ,{ "B09011", LEDType.Nuvoton_DualColor }
                ,{ "B901", LEDType.Nuvoton_DualColor }
                ,{ "B902", LEDType.Nuvoton_DualColor }
                ,{ "B903", LEDType.MCULED }
                ,{ "B905", LEDType.FinTek }
                ,{ "7998", LEDType.FinTek }
                ,{ "7996", LEDType.FinTek }
                ,{ "7971", LEDType.FinTek }
                ,{ "7A70", LEDType.FinTek }
                ,{ "B906", LEDType.Nuvoton_B906 }
                ,{ "B907", LEDType.Nuvoton_DualColor}
                , {"B908", LEDType.Nuvoton }
                ,{"B910", LEDType.RenesasLED}
                , {"B909", LEDType.RenesasLED}
                , {"B912", LEDType.RenesasLED}
                ,{"B915", LEDType.FinTek}
            };

            ModelName = string.Empty;
            ModelName = GetModelName();
        }
        #endregion

        public static ILED newInstance()
        {
            LEDType type = FindLEDType();
            switch (type)
            {
                case LEDType.Nuvoton:
                    return new NuvotonLED();

                case LEDType.Nuvoton_DualColor:
                    NuvotonLED led = new NuvotonLED();
                    led.SetDualColor();
                    return led;
                case LEDType.Nuvoton_B906:
                    NuvotonLED_B906 _led = new NuvotonLED_B906();
                    // Replaces LEDBarSetting's in-memory default colour with the chip's, so a
                    // later SyncLEDNumList that seeds a new file uses it; a table already saved
                    // keeps its old colours.
                    LEDBarSetting.SetDefaultColor(_led.CheckDefaultColor());
                    return _led;
                default:
                    return null;
            }
        }

        public static IMCU_LED newMCUInstance()
        {
            LEDType type = FindLEDType();
            switch (type)
            {
                case LEDType.MCULED:
                    return new MCULED();
                case LEDType.FinTek:
                    LEDBarLibrary.FinTek fintek = new FinTek();
                    // A FinTek object whose DeviceReady is 0 is dropped and null returned, the
                    // same result as an unsupported model.
                    if (fintek.DeviceReady == 0) return null;
                    else return fintek;
                case LEDType.RenesasLED:
                    // Matched with Contains, like the fragment that chose the type.
                    if (ModelName.Contains("B910"))
                    {
                        // Each B910 instance creation also writes LEDSelectAll as True to the
                        // registry.
                        LEDBarSetting.SetLedSelectAll(true);
                        RenesasLED tmp = new RenesasLED();
                        tmp.SetChiptype(Chiptype.Renesas_B910);
                        return tmp;
                    }
                    else if (ModelName.Contains("B909"))
                    {
                        RenesasLED tmp = new RenesasLED();
                        tmp.SetChiptype(Chiptype.Renesas_B909);
                        return tmp;
                    }
                    else
                    {
                        // Other Renesas models, B912 in the table, get a RenesasLED with no chip
                        // type set here.
                        return new RenesasLED();
                    }
                default:
                    return null;
            }
        }

        private static LEDType FindLEDType()
        {
            try
            {
                if(!string.IsNullOrEmpty(ModelName))
                {
                    // If the name contains more than one fragment, the first one the dictionary
                    // enumerates wins, and Dictionary does not document its enumeration order.
                    foreach (KeyValuePair<string, LEDType> kv in ModelDictionary)
                    {
                        if (ModelName.Contains(kv.Key))
                        {
                            return kv.Value;
                        }
                    }
                }               
            }
            catch (Exception)
            {}

            return LEDType.None;
        }

        private static string GetModelName()
        {
            string _model = string.Empty;
            // Only the first product returned is used; with none, the name stays empty and
            // FindLEDType yields None. An exception here escapes the static constructor, leaving
            // the class unusable for the rest of the process.
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * from CIM_Product"))
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    _model = mo["Name"].ToString();
                    break;
                }
            }
            return _model;
        }

        private static string GetKeyValue(string path, string keyName)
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
