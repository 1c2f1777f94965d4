using System;
using System.Text;

namespace DemoUI
{
    /// <summary>
    /// Each entry holds one server's display name and address. Every call below goes to m_serverIP,
    /// so the address must be set before any call is made.
    /// </summary>
    public class StorageServer
    {
        /// <summary>
        /// The server name is a display name, select by user
        /// </summary>
        private string m_serverName;
        /// <summary>
        /// The IP of server is to identify the server, when user input
        /// </summary>
        private string m_serverIP;
        private bool m_login = false;
        /// <summary>
        /// Enable Protocol is for to enable the TCP protocol of RPC
        /// </summary>
        private bool m_enableProtocol = false;

        /// <summary>
        /// Both fields start as empty strings rather than null, so the display and byte-conversion
        /// code never sees null from this constructor.
        /// </summary>
        public StorageServer()
        {
            m_serverName = string.Empty;
            m_serverIP = string.Empty;
        }
        public StorageServer(string name)
        {
            m_serverName = name;
            m_serverIP = string.Empty;
        }
        /// <summary>
        /// Use this overload when the address is already known. The other constructors leave the
        /// address empty, and calls will go to that empty address until ServerIP is set.
        /// </summary>
        public StorageServer(string name, string ip)
        {
            m_serverName = name;
            m_serverIP = ip;
        }

        public string ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }

        public string ServerIP
        {
            get { return m_serverIP; }
            set { m_serverIP = value; }
        }

        /// <summary>
        /// Get or set the flag to identify if current server is login
        /// </summary>
        public bool IsLogin
        {
            get { return m_login; }
            set { m_login = value; }
        }
        /// <summary>
        /// Get or set the flag of Enable Protocol to identify the RPC client/server accept TCP protocol or not.
        /// </summary>
        public bool IsEnableProtocol
        {
            get { return m_enableProtocol; }
            set { m_enableProtocol = value; }
        }

        /// <summary>
        /// Convert the IP string to the byte array
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public Byte[] convertIPtoByte(string ip)
        {
            System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(ip);
            return ipAddress.GetAddressBytes();
        }
        /// <summary>
        /// Convert the byte array to IP string, such as {10, 9, 13, 170} =="10.9.13.170"
        /// </summary>
        /// <param name="IPs"></param>
        /// <returns></returns>
        public string convertIPByteToString(byte[] IPs)
        {
            StringBuilder ipStr = new StringBuilder();

            // Each byte is written as a decimal number followed by a dot, so {10, 9, 13, 170}
            // builds "10.9.13.170." before the last dot is trimmed.
            foreach (Byte ipByte in IPs)
            {
                ipStr.Append(ipByte);
                ipStr.Append('.');
            }

            string str = ipStr.ToString();

            // An empty array gives an empty string, because there is nothing to append and TrimEnd
            // has nothing to remove.
            return str.TrimEnd('.');
        }

        /// <summary>
        /// login the storage server
        /// </summary>
        /// <returns></returns>
        public Int32 loginServer()
        {
            DsApiStructure.TAuthInfo tAuth = new DsApiStructure.TAuthInfo();
            tAuth.userName = GlobalCaller.g_config.StorageServerUser;
            tAuth.password = GlobalCaller.g_config.StorageServerPassword;
            // Login, protocol enabling, disk allocation, the connection test and the login check
            // all pass port 11576. Change it in every call together.
            return GlobalCaller.g_apiCaller.loginServer(m_serverIP, 11576,
                                                     tAuth.userName, tAuth.password, 0, "", "");
        }

        /// <summary>
        ///  Enable the TCP protocol to make the TCP connecting
        /// </summary>
        /// <returns></returns>
        public Int32 enableProtocol()
        {
            return GlobalCaller.g_apiCaller.enableProtocol(m_serverIP, 11576);
        }

        /// <summary>
        /// set the password for CDP device recovery
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public Int32 setRecoveryCDPassword(string password)
        {
            return GlobalCaller.g_apiCaller.setRecoveryPwd(m_serverIP, password);
        }

        /// <summary>
        /// Allocate the space or Disk
        /// </summary>
        /// <param name="sectorsCount"></param>
        /// <param name="selectedMirrorDiskNum"></param>
        /// <returns></returns>
        public Int32 allocateDisk(Int32 sectorsCount, ref Int32 selectedMirrorDiskNum)
        {
            // selectedMirrorDiskNum is passed by reference, so the API call can write the chosen
            // mirror disk number back to the caller.
            return GlobalCaller.g_apiCaller.allocDisk(m_serverIP, 11576,
                                                 "", "", sectorsCount, ref selectedMirrorDiskNum);
        }

        // Test protocol connection
        public Int32 testConnection()
        {
            return GlobalCaller.g_apiCaller.testConnection(m_serverIP, 11576);
        }

        // Check Login
        public Int32 checkLogin()
        {
            DsApiStructure.TAuthInfo tAuth = new DsApiStructure.TAuthInfo();
            tAuth.userName = GlobalCaller.g_config.StorageServerUser;
            tAuth.password = GlobalCaller.g_config.StorageServerPassword;
            return GlobalCaller.g_apiCaller.checkLogin(m_serverIP, 11576, tAuth);
        }

        public DemoUI.DsApiStructure.TiSCSIExtendedSetting getISCSISetting()
        {
            DsApiStructure.TiSCSIExtendedSetting structSetting= new DemoUI.DsApiStructure.TiSCSIExtendedSetting();
            // The structure starts with default values and is filled in by the API call through
            // the ref parameter.
            GlobalCaller.g_apiCaller.getiSCSIExtendedSetting(m_serverIP, ref structSetting);
            return structSetting;
        }

        public void setISCSISetting(DemoUI.DsApiStructure.TiSCSIExtendedSetting settings)
        {
            // The portal address is always replaced with this server's address before sending, so
            // any address the caller set is ignored.
            settings.rPortalAddress = m_serverIP;
            GlobalCaller.g_apiCaller.setiSCSIExtendedSetting(m_serverIP, ref settings);
        }
    }
}
