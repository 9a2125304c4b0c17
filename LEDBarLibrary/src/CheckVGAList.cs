/*
 * Decides whether an installed graphics card is listed as supported in GamingApp\Support.cfg.
 * parseCFG has to run first, because it loads the file's [Graphics] and [GraphicsNumber] sections
 * into two static lists that Compare_Support_VGA reads later. Compare_Support_VGA takes the
 * adapters GetWMI reads from Win32_VideoController and matches each one's vendor, device and
 * subsystem IDs against those rows. For vendor IDs 1002 and 10DE it also compares a BIOS part
 * number read through the ADL or NDA native library. All state is held in static fields shared by
 * every caller.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Management;
using System.Runtime.InteropServices;
namespace LEDBarLibrary
{
	public class CheckVGAList
	{
		public const string NDA_DLL_FileName = "GamingApp\\Lib\\NDA.dll";
		public const string ADL_DLL_FileName = "GamingApp\\Lib\\ADL.dll";
		static string cfgPath = AppDomain.CurrentDomain.BaseDirectory + @"\GamingApp\Support.cfg";
		/// <summary>
		/// Rows between the [Graphics] and [GraphicsNumber] headers, replaced by each successful
		/// parseCFG and matched by their leading VID|DID|SSID|SVID.
		/// </summary>
		static List<string> List_Graphics = new List<string>();
		/// <summary>
		/// Rows from after the [GraphicsNumber] header to the end of the file, kept in the same way
		/// as List_Graphics.
		/// </summary>
		static List<string> List_GraphicsNumber = new List<string>();
		/// <summary>
		/// GetWMI clears, refills and returns this same list on each call, so a list a caller holds
		/// changes on the next call.
		/// </summary>
		static List<WMI_VGA> List_WMI_VGA = new List<WMI_VGA>();
		/// <summary>
		/// One video controller; GetWMI cuts the four ID fields as four-character pieces from
		/// PNPDeviceID.
		/// </summary>
		public struct WMI_VGA
		{
			public string Name { get; set; }
			public string PNPDeviceID { get; set; }
			public string VID { get; set; }
			public string DID { get; set; }
			public string SSID { get; set; }
			public string SVID { get; set; }
		}
		/// <summary>
		/// Filled by ADL_GetGraphicsInfo, so field order and types have to match the native layout;
		/// the strings are marshalled as BSTRs. Only Card_BIOS_PartNumber is read here.
		/// </summary>
		public struct ADL_GraphicsInfo
		{
			internal int iAdapterIndex;
			internal bool IsPrimaryDisplay;
			[MarshalAs(UnmanagedType.BStr)]
			internal string DisplayName;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_PNP;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_pDeviceId;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_pSubSystemId;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_pRevisionId;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_FullName;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_BIOS_Date;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_BIOS_PartNumber;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_BIOS_Version;

			internal int GPU_Usage;
			internal int GPU_Clock_Current;
			internal int GPU_Clock_Max;
			internal int GPU_Temperature_Current;
			internal float GPU_Voltage_Current;
			internal int GPU_FanPercent_Current;

			internal int Memory_TotalSize;
			internal int Memory_Clock;
		}

		public struct NDA_GraphicsInfo
		{
			internal int iAdapterIndex;
			internal bool IsPrimaryDisplay;

			[MarshalAs(UnmanagedType.BStr)]
			internal string DisplayName;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_PNP;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_pDeviceId;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_pSubSystemId;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_pRevisionId;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_FullName;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_BIOS_Date;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_BIOS_PartNumber;

			[MarshalAs(UnmanagedType.BStr)]
			internal string Card_BIOS_Version;

			internal int GPU_Usage;

			internal int GPU_Clock_Current;
			internal int GPU_Clock_Set;
			internal int GPU_Clock_Max;

			internal int VRAM_Usage;
			internal int VRAM_Clock_Current;

			internal int GPU_Temperature_Current;
			internal float GPU_Voltage_Current;
			internal int GPU_FanPercent_Current;

			internal int Memory_TotalSize;
		}

		[DllImport(NDA_DLL_FileName, CharSet = CharSet.Unicode)]
		public static extern bool NDA_GetGraphicsInfo(int iAdapterIndex, out NDA_GraphicsInfo graphicsInfo);

		[DllImport(ADL_DLL_FileName, CharSet = CharSet.Unicode)]
		public static extern bool ADL_GetGraphicsInfo(int iAdapterIndex, out ADL_GraphicsInfo graphicsInfo);

		[DllImport(ADL_DLL_FileName, CharSet = CharSet.Unicode)]
		public static extern bool ADL_GetGPUCounts(out int GpuCounts);

		[DllImport(NDA_DLL_FileName, CharSet = CharSet.Unicode)]
		public static extern bool NDA_GetGPUCounts(out long GpuCounts);

		/// <summary>
		/// Returns true only when the file exists, keeps at least one line, and has [Motherboard],
		/// [Graphics] and [GraphicsNumber] in that order. Only then are the two lists replaced; on
		/// false they keep what an earlier call loaded.
		/// </summary>
		public static bool parseCFG()
		{
			//Read Support.cfg 
			if (File.Exists(cfgPath) == true)
			{
				List<string> Content_list = new List<string>();
				using (var sr = new StreamReader(cfgPath))
				{
					string Content = "";
					while ((Content = sr.ReadLine()) != null)
					{
						// A line holding ';' anywhere is dropped whole, not cut at the semicolon.
						if ((Content.Length > 0) && (Content.IndexOf(";") == -1))
						{   // Remove empty data/rows and comments from List (Those not add to List)
							Content_list.Add(Content);
						}
					}
					sr.Close();
				}
				if (Content_list.Count > 0)
				{
					int M_Pos = -1;
					int G_Pos = -1;
					int GN_Pos = -1;

					// FindIndex gives the first exact, untrimmed match, so a header with
					// surrounding spaces counts as missing.
					M_Pos = Content_list.FindIndex(Content => Content.Equals("[Motherboard]"));
					G_Pos = Content_list.FindIndex(Content => Content.Equals("[Graphics]"));
					GN_Pos = Content_list.FindIndex(Content => Content.Equals("[GraphicsNumber]"));

					if ((M_Pos != -1) && (G_Pos != -1) && (GN_Pos != -1) && (M_Pos < G_Pos && G_Pos < GN_Pos))
					{
						List_Graphics.Clear();
						List_GraphicsNumber.Clear();

						for (int i = G_Pos + 1; i < GN_Pos; i++)
						{
							List_Graphics.Add(Content_list[i]);
						}

						for (int i = GN_Pos + 1; i < Content_list.Count; i++)
						{
							List_GraphicsNumber.Add(Content_list[i]);
						}

						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// A ManagementException ends the loop and returns the adapters added so far; other
		/// exceptions reach the caller.
		/// </summary>
		public static List<WMI_VGA> GetWMI()
		{
			List_WMI_VGA.Clear();
			// Get WMI list
			try
			{
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_VideoController"))
				using (ManagementObjectCollection controllers = searcher.Get())
				foreach (ManagementObject obj in controllers)
				{
					WMI_VGA tmpVGA = new WMI_VGA();
					tmpVGA.Name = obj["Name"].ToString();
					tmpVGA.PNPDeviceID = obj["PNPDeviceID"].ToString();

					// Example: for PCI\VEN_1234&DEV_5678&SUBSYS_9ABCDEF0&REV_00, VID is 1234 and
					// DID 5678, and the eight characters after SUBSYS_ split into SSID 9ABC and
					// SVID DEF0.
					tmpVGA.VID = tmpVGA.PNPDeviceID.Substring(tmpVGA.PNPDeviceID.IndexOf("VEN_") + 4, 4);
					tmpVGA.DID = tmpVGA.PNPDeviceID.Substring(tmpVGA.PNPDeviceID.IndexOf("DEV_") + 4, 4);
					tmpVGA.SSID = tmpVGA.PNPDeviceID.Substring(tmpVGA.PNPDeviceID.IndexOf("SUBSYS_") + 7, 8).Substring(0, 4);
					tmpVGA.SVID = tmpVGA.PNPDeviceID.Substring(tmpVGA.PNPDeviceID.IndexOf("SUBSYS_") + 7, 8).Substring(4, 4);

					List_WMI_VGA.Add(tmpVGA);
				}
			}
			catch (ManagementException)
			{

			}
			return List_WMI_VGA;
		}

		/// <summary>
		/// Returns at the first row that settles a result, true when that row's three number fields
		/// are not all zero. Adapters are walked in WMI order, and for each one the
		/// [GraphicsNumber] rows are tried before the [Graphics] rows. It uses the lists as
		/// parseCFG left them and returns false at once when List_Graphics is empty, even if a
		/// [GraphicsNumber] row would match.
		/// </summary>
		public static bool Compare_Support_VGA()
		{
			// GetWMI
			List<WMI_VGA> WMI = GetWMI();

			ADL_GraphicsInfo ADLinfo;
			NDA_GraphicsInfo NDAinfo;

			int ADLIndex = 0;
			long NDAIndex = 0;

			// Check is not null
			if (WMI != null && WMI.Count > 0 && List_Graphics != null && List_Graphics.Count > 0)
			{
				// Check list count
				for (var i = 0; i < WMI.Count; i++)
				{
					//Check VGA GraphicsNumber
					for (var j = 0; j < List_GraphicsNumber.Count; j++)
					{
						// IndexOf == 0 is a case-sensitive prefix test of the row against the
						// adapter's VID|DID|SSID|SVID key.
						if (List_GraphicsNumber[j].IndexOf(WMI[i].VID + "|" + WMI[i].DID + "|" + WMI[i].SSID + "|" + WMI[i].SVID) == 0)
						{
							string[] tStr = List_GraphicsNumber[j].Split('|');
							// Rows with fewer than 11 fields are passed over. Field 4 is the part
							// number and fields 6 to 8 are the numbers; int.Parse throws if one of
							// them is not an integer.
							if (tStr.Length >= 11)
							{
								string PartNumber = tStr[4];
								int G_Number_3rd = int.Parse(tStr[6]);
								int G_Number_4th = int.Parse(tStr[7]);
								int G_Number_5th = int.Parse(tStr[8]);
								// Check is AMD 
								if (WMI[i].VID.Equals("1002"))
								{
									//AMD
									Boolean AMDResult = ADL_GetGPUCounts(out ADLIndex);
									// When no queried adapter's part number matches, nothing is
									// returned here and the search goes on with the next row.
									if (ADLIndex > 0)
									{
										for (int z = 0; z < ADLIndex; z++)
										{
											// Check PartNumber mach AMD
											if (AMDResult == ADL_GetGraphicsInfo(z, out ADLinfo))
											{
												// The config part number must equal the BIOS one
												// exactly, case included, with none of the
												// shortening used on the 10DE path.
												if (ADLinfo.Card_BIOS_PartNumber != null && PartNumber.Equals(ADLinfo.Card_BIOS_PartNumber) == true)
												{
													//If mach,Check Number not 000
													if (G_Number_3rd != 0 || G_Number_4th != 0 || G_Number_5th != 0)
													{
														return true;
													}
													else
													{
														return false;
													}
												}
											}
										}
									}
								}
								else if (WMI[i].VID.Equals("10DE"))
								{
									//NVIDIA
									Boolean NDAResult = NDA_GetGPUCounts(out NDAIndex);
									var NDA_ConvertPartNumber = "";

									if (NDAIndex > 0)
									{
										for (int z = 0; z < NDAIndex; z++)
										{
											if (NDAResult == NDA_GetGraphicsInfo(z, out NDAinfo))
											{
												var PartNumber_tmp = "";
												if (NDAinfo.Card_BIOS_PartNumber != null)
												{
													// Both sides are cut to their first four and last
													// two characters when longer than six: the config
													// side after removing dots, the card side after
													// upper-casing. Example: card ab12.345.67 gives
													// AB1267, and config AB12.345.67 becomes AB1234567
													// and then AB1267, so they match.
													NDA_ConvertPartNumber = NDAinfo.Card_BIOS_PartNumber.ToUpper();
													//Check how many words, Changed first four words + last two words
													if (NDA_ConvertPartNumber.Length > 6)
													{
														NDA_ConvertPartNumber = NDA_ConvertPartNumber.Substring(0, 4) + NDA_ConvertPartNumber.Substring(NDA_ConvertPartNumber.Length - 2, 2);
													}
													//PartNumber Remove "."
													PartNumber_tmp = PartNumber.Replace(".", "");
													//Check font of PartNumber how many words
													if (PartNumber_tmp.Length > 6)
													{
														PartNumber_tmp = PartNumber_tmp.Substring(0, 4) + PartNumber_tmp.Substring(PartNumber_tmp.Length - 2, 2);
													}
												}


												// Check PartNumber mach GraphicsNumber; a card without a part number matches no row
												if (NDAinfo.Card_BIOS_PartNumber != null && PartNumber_tmp.Equals(NDA_ConvertPartNumber))
												{
													//If mach,Check Number not 000
													if (G_Number_3rd != 0 || G_Number_4th != 0 || G_Number_5th != 0)
													{
														return true;
													}
													else
													{
														return false;
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// These are fallback rows for the same adapter. They need at least 10 fields,
					// keep their numbers at fields 5 to 7 and have no part number check, so the
					// first row whose prefix matches decides.
					for (int j = 0; j < List_Graphics.Count; j++)
					{
						if (List_Graphics[j].IndexOf(WMI[i].VID + "|" + WMI[i].DID + "|" + WMI[i].SSID + "|" + WMI[i].SVID) == 0)
						{
							string[] tStr = List_Graphics[j].Split('|');
							if (tStr.Length >= 10)
							{
								int G_Number_3rd = int.Parse(tStr[5]);
								int G_Number_4th = int.Parse(tStr[6]);
								int G_Number_5th = int.Parse(tStr[7]);

								if (G_Number_3rd != 0 || G_Number_4th != 0 || G_Number_5th != 0)
								{
									return true;
								}
								else
								{
									return false;
								}
							}
						}
					}
				}
			}
			return false;
		}
	}
}
