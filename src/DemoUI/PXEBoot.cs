/*
 * Drives PXE remote-boot setup through GlobalCaller.g_apiCaller for one chosen network adapter.
 * getNICList fills NICInfo from a native list, and setSelectedNIC picks an adapter from it by MAC
 * address. setIsEnableProp records whether remote boot is already on, and that flag decides
 * between the reconfigure and enable calls on client and server. Callers should therefore run
 * getNICList, setSelectedNIC, setIsEnableProp and setVID before the enable methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
namespace DemoUI
{
	/// <summary>
	/// PXEBoot-environment setting page
	/// </summary>
	public class PXEBoot
	{
		private	ArrayList NICInfo;
        private DemoUI.DsApiStructure.NIC_INFO m_selectedNIC;
		private bool isRemoteBootEnabled;
		private uint  VirtualID;
		private bool enableSuccess;

		/// <summary>
		/// constructor
		/// </summary>
		public PXEBoot()
		{
			NICInfo = new ArrayList();
			enableSuccess = false;
		}

		public void setVID(uint VID)
		{
			VirtualID = VID;
		}


		public System.Collections.ArrayList NICInfoProp
		{
			get
			{return NICInfo;}
		}

		public bool EnableFinished
		{
			get{return enableSuccess;}
			set{enableSuccess = value;}
		}

		public bool IsEnablePXE
		{
			get{
				return isRemoteBootEnabled;
			}
		}

		public void getNICList()
		{
			DemoUI.DsApiStructure.NIC_LIST nicList = new DemoUI.DsApiStructure.NIC_LIST();
			GlobalCaller.g_apiCaller.getValidNICList(ref nicList);
			convertTo(nicList);
			// The list is freed only after convertTo, because PtrToStructure has already copied
			// each entry into a managed value.
			GlobalCaller.g_apiCaller.freeNICList(ref nicList);
		}

		/// <summary>
		/// Walks an unmanaged array of pList.count NIC_INFO structs, stepping the pointer by the
		/// struct size. NICInfo is not cleared here, so each call appends to the entries already
		/// there.
		/// </summary>
		private void convertTo(DemoUI.DsApiStructure.NIC_LIST pList)
		{   
			IntPtr ptr = pList.nics;
			DemoUI.DsApiStructure.NIC_INFO temp = new DemoUI.DsApiStructure.NIC_INFO();

			for(int i = 0; i < pList.count; i++)
			{
				temp = (DemoUI.DsApiStructure.NIC_INFO)Marshal.PtrToStructure(ptr, typeof(DemoUI.DsApiStructure.NIC_INFO));
				NICInfo.Add(temp);
				ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(temp));
			}
		}

		public void setSelectedNIC(System.String MACAddress)
		{
			// Joins up to six dash-separated parts, so "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E".
			// The match below is case-sensitive against uppercase hex, so lowercase input never
			// matches.
			string[] tempMACs = MACAddress.Split(new char[]{'-'},6);
			string macString = null;
			foreach(string temp in tempMACs)
			{
				macString+=temp; 
            }
			// If no adapter matches, m_selectedNIC keeps its previous value.
			foreach(object temp in NICInfo)
			{
                string tempMacString = null;
                DemoUI.DsApiStructure.NIC_INFO nicInfo = (DemoUI.DsApiStructure.NIC_INFO)temp;
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				for (int i = 0; i < nicInfo.address.mac.Length; i++)
                {
                    // Pads each byte to two hex digits: 0x0A gives "00A", and the last two
                    // characters give "0A".
                    string mac = "00" + nicInfo.address.mac[i].ToString("X");
                    builder.Append(mac.Substring(mac.Length - 2));
                }
				tempMacString = builder.ToString();
				if(macString == tempMacString)
				{
                    m_selectedNIC = nicInfo;
					break;
				}
			}
		}

		public void setIsEnableProp()
		{
			isRemoteBootEnabled = GlobalCaller.g_apiCaller.isEnablePXEBoot();
		}

		public int enablePXEOnClient()
        {
			int returnValue = 0;
			// isRemoteBootEnabled is false until setIsEnableProp runs, so calling this before it
			// always takes the enable path.
			if(isRemoteBootEnabled)
			{
				returnValue = GlobalCaller.g_apiCaller.reconfigPXEBoot(ref m_selectedNIC.address);
			}
			else
			{
				returnValue = GlobalCaller.g_apiCaller.enablePXEBoot(ref m_selectedNIC.address);
			}
			return returnValue;
		}

		public int enablePXEOnServer()
		{
			int ret = 0;
			try
			{
				DemoUI.DsApiStructure.REMOTEBOOT_PROPERTIES props = new DemoUI.DsApiStructure.REMOTEBOOT_PROPERTIES();
				props.address = m_selectedNIC.address;
				props.bootVid = this.VirtualID;
				props.bootType = 0;
				props.osType = 5;
				props.timestamp = 1;
				// Uses the first address resolved for the local host name.
				props.ipAddress = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName()).AddressList[0].ToString();
				props.useStaticIP = 0;

				if(isRemoteBootEnabled)
				{
					ret = GlobalCaller.g_apiCaller.setPXEBootPropertiesOnServer(ref props);
				}
				else
				{
					ret = GlobalCaller.g_apiCaller.enablePXEBootOnServer(ref props);
				}
			}
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show(null, e.Message, GlobalCaller.g_language.getValue("Warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				// An exception before the server call returns is a failure too.
				ret = -1;
			}
			return ret;
		}

		public int repairConnection(ref bool isDiskSafeApi)
		{
			int ret = 0;
			// Makes up to three attempts, sleeping one second after each failure, including the
			// last. It returns 0 as soon as both the repair and the disk refresh succeed.
			// Otherwise it returns the last error, and isDiskSafeApi shows whether that attempt
			// got past the repair step.
			for(int i=0;i<3;i++)
			{
				ret = GlobalCaller.g_apiCaller.repairConnection();
				if(ret == 0)
				{
					ret = GlobalCaller.g_apiCaller.refreshDiskInfo();
					if(ret != 0)
					{
						isDiskSafeApi = true;
						System.Threading.Thread.Sleep(1000);
						continue;
					}
					else
					{
						return ret;
					}
				}
				else
				{
					System.Threading.Thread.Sleep(1000);
					isDiskSafeApi = false;
					continue;
				}
			}
			return ret;
		}

		public int disablePXEOnServer()
		{
			return GlobalCaller.g_apiCaller.disablePXEBootOnServer();
		}
		

		public int disablePXEOnClient()
		{
			return GlobalCaller.g_apiCaller.disablePXEBoot();
		}
	}
}
