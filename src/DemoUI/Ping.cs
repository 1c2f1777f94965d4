using System;
using System.Windows.Forms;

namespace DemoUI
{
	/// <summary>
	/// Sends ICMP echo requests over a raw IPv4 socket and times the reply. Open must be called
	/// before PingHost and Close afterwards. Creating a raw socket on Windows usually needs
	/// administrator rights.
	/// </summary>
	public class Ping
	{
		private System.Net.Sockets.Socket m_socket = null;
		private bool m_isOpen = false;
		private int m_iTimeOut;
		private System.Threading.ManualResetEvent m_receiveEvent;
		/// <summary>
		/// Wraps from 255 to 0 and fills only byte 6 of the sequence field.
		/// </summary>
		private byte m_lastSequenceNr;
		private byte[] m_commandArray;
		private byte[] m_resultArray;

		///<summary>
		///Timeout in ms.
		///</summary>
		public int TimeOut
		{
			get
			{
				return m_iTimeOut;
			}

			set
			{
				m_iTimeOut = value;
			}
		}



		///<summary>
		///Prepare for sending pings!
		///<summary>
		public Ping()
		{
			// Echo request header: byte 0 is type 8, bytes 2-3 the checksum, 4-5 the identifier
			// (here 1), 6-7 the sequence number. No payload follows.
			m_commandArray	= new byte[8];
			m_commandArray[0] = 8;
			m_commandArray[1] = 0;
			m_commandArray[2] = 0;
			m_commandArray[3] = 0;
			m_commandArray[4] = 1;
			m_commandArray[5] = 0;
			m_commandArray[6] = 0;
			m_commandArray[7] = 0;
			// Received packets include the IPv4 header, so with no IP options the reply type sits
			// at index 20 and its identifier and sequence at 24-27.
			m_resultArray	= new byte[m_commandArray.Length+1000];

			m_iTimeOut		= 100;
			m_lastSequenceNr = 0;
		}
		///<summary>
		///Opens the winsocket communication.
		///<summary>
		public void Open()
		{
			m_socket		= new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Raw, System.Net.Sockets.ProtocolType.Icmp);
			m_isOpen		= true;
			// Events used for send and receive timeout
			m_receiveEvent	= new System.Threading.ManualResetEvent(false);
		}
		///<summary>
		///Closes the winsocket communication.
		///<summary>
		public void Close()
		{
			m_isOpen		= false;
			m_socket.Close();
			m_receiveEvent.Close();
		}



		///<summary>
		///Pings the host.
		///<summary>
		///<returns>
		///A connection time in ticks to the specific host, if failed then 
		///Int64.MaxValue is returned.
		///</returns>
		public long PingHost(string address)
		{
			// A timeout, an unparsable address, an unopened socket or any exception all give
			// Int64.MaxValue.
			try
			{
				// Empty any messages in buffer
				while(m_socket.Available > 0)
				{
					// Drains old replies so an earlier answer cannot be taken for this one.
					m_socket.Receive(m_resultArray, Math.Min(m_socket.Available, m_resultArray.Length), System.Net.Sockets.SocketFlags.None);
				}

				// Create the setting for waiting
				m_receiveEvent.Reset();

				// Create waiting time variables
				DateTime ping_start= DateTime.Now;
				// Stays MaxValue when a reply arrives but does not match, so that case returns
				// Int64.MaxValue ticks, a failure, like a timeout.
				TimeSpan time_diff = TimeSpan.MaxValue;

				// Sets the sequence number
				m_commandArray[6] = m_lastSequenceNr++;

				// Create checksum
				SetCheckSum(m_commandArray);

				// Sends the data to the adress 
				m_socket.SendTo(m_commandArray, new System.Net.IPEndPoint(System.Net.IPAddress.Parse(address), 0));

				// Start receiving the reply
				m_socket.BeginReceive(m_resultArray, 0, m_resultArray.Length, System.Net.Sockets.SocketFlags.None, new AsyncCallback(ReceiveCallBack), null);

				// Check if pinging was OK within timeout
				if(m_receiveEvent.WaitOne(this.m_iTimeOut, false))
				{
					// Check received parameters: check HEX(00) and echo id and sequence nr
					if(m_resultArray[20] == 0 && m_commandArray[4] == m_resultArray[24] && m_commandArray[5] == m_resultArray[25] &&
						m_commandArray[6] == m_resultArray[26] && m_commandArray[7] == m_resultArray[27])
					{
						time_diff = DateTime.Now.Subtract(ping_start);
					}
					// Return time
					return time_diff.Ticks;
				}
				else
				{
					return Int64.MaxValue;
				}
			}
			catch(Exception)
			{
				// Something went wrong --> return max
				return Int64.MaxValue;
			}
		}


		// Private functions
		private void ReceiveCallBack(IAsyncResult result)
		{
			// After Close the callback leaves the closed event untouched.
			if(m_isOpen)
			{
				// End the receive
				try
				{
					// A failed receive still sets the event, and the header check in PingHost then
					// decides.
					m_socket.EndReceive(result);
				}
				catch(Exception)
				{
				}
				// Set that the loop has ended i.e. data is recived
				m_receiveEvent.Set();
			}
		}

		///<summary>
		///Creates a check sum.
		///</summary>
		private void SetCheckSum(byte[] cmdArray)
		{
			// Clear old checksum
			cmdArray[2] = 0;
			// Clear old checksum
			cmdArray[3] = 0;

			// Calculate the check sum
			UInt32 checksum = 0;

			// Make a value from the bytes
			for(int s = 0 ; s < m_commandArray.Length ; s+=2)
			{
				// Ones' complement sum of 16-bit words read little-endian. The sum does not depend
				// on byte order, so writing it back low byte first gives the right bytes on the
				// wire.
				checksum += 
					BitConverter.ToUInt16(m_commandArray, s);
			}

			// For the first request: words 0x0008 + 0x0001 = 9, and ~9 puts F6 FF into bytes 2-3.
			checksum = ~((checksum & 0xffff) + (checksum >> 16));  

			// Send it in LSB -> MSB order.
			cmdArray[2] = (byte)checksum;
			cmdArray[3] = (byte)(checksum >> 8);
		}
	}
}
