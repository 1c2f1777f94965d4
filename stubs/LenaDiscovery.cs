// Stand-in for the LenaDiscovery library (LAN discovery of storage servers), which is not
// available here. It probes the addresses named by the LENA_DISCOVERY_ADDRESS setting
// (comma-separated, this machine by default) through the storage-server look-up of the
// stand-in IMA library, and raises LenaBoxPacketArrival once for every address that answers.
using System;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using DemoUI;
using DemoUI.DsApiStructure;

namespace LenaDiscovery
{
	public class LenaDiscoverPacket : EventArgs
	{
		private string ipAddress;
		private string hostName;

		public LenaDiscoverPacket(string ipAddress, string hostName)
		{
			this.ipAddress = ipAddress;
			this.hostName = hostName;
		}

		public string IPAddress { get { return ipAddress; } }
		public string HostName { get { return hostName; } }
	}

	public class LenaScan
	{
		public delegate void LenaBoxArrivalHandler(object sender, LenaDiscoverPacket args);
		public event LenaBoxArrivalHandler LenaBoxPacketArrival;

		private string[] addresses;

		public bool NetworkAvailable
		{
			get { return NetworkInterface.GetIsNetworkAvailable(); }
		}

		public void Open()
		{
			string setting = Environment.GetEnvironmentVariable("LENA_DISCOVERY_ADDRESS");
			addresses = (string.IsNullOrEmpty(setting) ? "127.0.0.1" : setting).Split(',');
		}

		public void DiscoverLenaBox()
		{
			if (addresses == null)
				throw new InvalidOperationException("LenaScan is not open.");
			string[] probe = addresses;
			new Thread(delegate()
			{
				foreach (string address in probe)
				{
					TDiscoveryServerInfo info = new TDiscoveryServerInfo();
					if (DsApiWrapper.imaScanServerInfo(address.Trim(), ref info) == 0 && LenaBoxPacketArrival != null)
						LenaBoxPacketArrival(this, new LenaDiscoverPacket(new IPAddress(info.ip).ToString(), info.name));
				}
			}) { IsBackground = true }.Start();
		}

		public void Close()
		{
			addresses = null;
		}
	}
}
