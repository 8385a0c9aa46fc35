/*
 * Process-wide static settings that every part of the application reads: edition, version, network
 * type and whether this station is a server. The role flags such as IsNetworkTerminal or
 * IsEnterpriseServer are computed on each read from _isServer, _networkType and the relay flag.
 * Server, alternate, media and relay endpoints are read lazily from the registry through Tools and
 * cached in static fields. Media values fall back to the server values, and relay values fall back
 * to the media values. All of this is mutable static state with no locking, so the network type
 * and server flag should be set before any endpoint is first read.
 */
using System;
using System.Net;
using System.Text;

namespace BLUE.Global.Abstract
{
	/// <summary>
	/// This static class holds all application settings
	/// that are common between the elements of the
	/// application
	/// </summary>
	public static class AppSettings
	{
        public static string ApplicationName = ConstantsGlobal.ApplicationName;

        /// <summary>
        /// Set on a reception install, which takes no patient status messages from the hub.
        /// </summary>
        public static bool HasVersionReception = false;

        /// <summary>
        /// Lines are collected here only while DiagnosticRecordOn is true. SaveDiagnostics flushes
        /// them to disk and starts a new buffer.
        /// </summary>
        public static StringBuilder DiagnosticsSB = new StringBuilder();
        public static bool DiagnosticRecordOn = false;

        public static IPEndPoint ImageServerEndPoint;

        public static bool DoNotPromptCleanUp { get; set; }

        /// <summary>
        /// Appends the whole buffer as one line to a fixed file; AppendText creates the file but
        /// not its folder. The buffer is replaced only after the write succeeds, so if the write
        /// throws, the text is kept for the next attempt.
        /// </summary>
        public static void SaveDiagnostics()
        {
            using (System.IO.StreamWriter ioDiffFile = System.IO.File.AppendText("C:\\ChairsideTemp\\VideoDimensions2.txt"))
            {
                ioDiffFile.WriteLine(DiagnosticsSB.ToString());
            }
            DiagnosticsSB = new StringBuilder();
        }
        /// <summary>
        /// When recording is off, the line is dropped rather than queued.
        /// </summary>
        public static void RecordDiagnostic(string iNewLine)
        {
            if(DiagnosticRecordOn)
            {
                DiagnosticsSB.Append(iNewLine + "\n");
            }
        }

		/// <summary>
		/// Main application flavor or edition (e.g. standard, premium)
		/// </summary>
		private static AppEdition _edition = AppEdition.Premium;
		/// <summary>
		/// Has no setter, so it keeps its initial Premium value unless the field is changed inside
		/// this class.
		/// </summary>
		public static AppEdition Edition { get { return _edition; } }

        private static AppEdition _subEdition = AppEdition.Premium;
        public static AppEdition SubEdition { get { return _subEdition; } }

        /// <summary>
        /// Application version
        /// </summary>
		public static AppVersion AppVer = new AppVersion("2022.2019.13.276");

		/// <summary>
		/// Is this a server or a terminal?
		/// </summary>
		private static bool _isServer = false;
		public static bool IsServer { get { return _isServer; } set { _isServer = value; } }

        /// <summary>
        /// True only for a server on a Network install. A server on a Single or Enterprise install
        /// gets false.
        /// </summary>
        public static bool IsInternalServer
        {
            get
            {
                return _networkType == NetworkType.Network && _isServer;
            }
        }

        /// <summary>
        /// True for a server on a Single or Network install; Enterprise servers are excluded.
        /// </summary>
        public static bool IsNetworkServer
        {
            get
            {
                return _isServer && _networkType != NetworkType.Enterprise;
            }
           
        }

        public static bool IsEnterprise
        {
            get
            {
                return _networkType == NetworkType.Enterprise;
            }
        }

        public static bool IsEnterpriseServer
        {
            get
            {
                return _isServer && _networkType == NetworkType.Enterprise;
            }
        }

        /// <summary>
        /// IsNetworkTerminal is always true under Enterprise for a non-server, so this comes down
        /// to Enterprise and not a server.
        /// </summary>
        public static bool IsEnterpriseTerminal
        {
            get
            {
                return _networkType == NetworkType.Enterprise && IsNetworkTerminal;
            }
        }

        /// <summary>
        /// Reads and writes the public field _isRelayServer, so assigning either one changes the
        /// same flag.
        /// </summary>
        public static bool IsEnterpriseRelayServer
        {
            get
            {
                return _isRelayServer;
            }

            set
            {
                _isRelayServer = value;
            }
        }

        /// <summary>
        /// Depends only on the server flag. A Single-mode station that is not a server still counts
        /// as a terminal here.
        /// </summary>
        public static bool IsTerminal
        {
            get
            {
                return !_isServer;
            }
        }

        public static Terminal Terminal = new Terminal();

        /// <summary>
        /// Read through whatever Terminal object is current, so replacing Terminal changes the
        /// rights seen here.
        /// </summary>
        public static TerminalModRight TerminalModRight { get { return Terminal.ModRights; } }
        
        public static bool IsNetworkTerminal
        {
            get
            {
                return IsNetwork && !_isServer;
            }
        }

        public static bool HasSignPad = false;
        public static bool SendMailQueue = false;
        public static int ServerId = -1;

		/// <summary>
		/// Network type (e.g. Single, Network, Enterprise)
		/// </summary>
		private static NetworkType _networkType = NetworkType.Enterprise;
		/// <summary>
		/// Starts as Enterprise. Every role property and the relay endpoint lookups branch on this
		/// value.
		/// </summary>
		public static NetworkType NetworkType
		{ 
			get { return _networkType; }
			set { _networkType = value; }
		}

        /// <summary>
        /// This switch, is used to enable or disable the Relay server Set Up check.
        /// if it turns on it checks if the a relay server has been assigned to current enterprise
        /// if yes it skips the whole check
        /// </summary>
        public static Boolean ByPassRelayServer = true;
        /// <summary>
        /// This is used to indicate whether the Enterprise server is being forced to shutdown because of an Emergency App Close issue
        /// </summary>
        public static Boolean IsForcingClose = false;

        public static String NetTypeShortString
        {
            get
            {
                
                return GetNetTypeShortString(NetworkType);
                
            }
        }

        /// <summary>
        /// Enterprise and any unlisted value both return an empty string, so only Single and
        /// Network get a visible tag.
        /// </summary>
        public static String GetNetTypeShortString(NetworkType iNetType)
        {
            switch (iNetType)
            {
                case NetworkType.Single:
                    {
                        return "Sgl";
                    }
                case NetworkType.Network:
                    {
                        return "Net";
                    }
                case NetworkType.Enterprise:
                {
                    return "";
                }

                default:
                {
                    return "";
                }

            }
        }

		/// <summary>
		/// True for Network and Enterprise, and also for any server even under Single. For that
		/// reason a Single-mode server still counts as a network station.
		/// </summary>
		public static bool IsNetwork { get { return NetworkType == NetworkType.Network || NetworkType == NetworkType.Enterprise || IsServer; } }
		
		/// <summary>
		/// If this application is an enterprise, what IP and
		/// port does this connect to
		/// </summary>
		private static IPEndPoint _entSrv = null;
		/// <summary>
		/// Cached after the first non-null result from Tools. A null result is not cached, so the
		/// next read asks again.
		/// </summary>
		public static IPEndPoint EnterpriseIPPort
		{
			get
			{
				if (_entSrv == null)
				{
					_entSrv = Tools.EntServerEndPoint;
				}
				return _entSrv;
			}
		}

      #region SERVER CONFIGURATION

		/// <summary>
		/// The IP address this terminal uses to connect to the server
		/// known servers must have this setting during setup
		/// </summary>
		private static string _serverIP = null;
		/// <summary>
		/// Writes only to the registry. The cached _serverIP is untouched, so ServerIP returns the
		/// saved value only if nothing has been cached yet or the setter is also called.
		/// </summary>
		public static bool SaveServerIP(string iValue) { return Tools.SaveToRegistry("rmtIP", iValue); }
		/// <summary>
		/// The registry value is cached on first success. While the registry has no entry, null is
		/// returned and the registry is read again on every call.
		/// </summary>
		public static string ServerIP
		{
			get
			{
				if (_serverIP == null)
				{
					object ooip = Tools.GetFromRegistry("rmtIP");
					if (ooip == null)
					{
						return null;
					}
					_serverIP = (string)ooip;
				}

				return _serverIP;
			}
			set
			{
				_serverIP = value;
			}
		}

		private static int _serverPort = 0;
		public static bool SaveServerPort(int iValue) { return Tools.SaveToRegistry("rmtPrt", iValue); }
		/// <summary>
		/// Zero means "not loaded", so a missing registry value or a stored port of 0 causes a
		/// registry read on every call.
		/// </summary>
		public static int ServerPort
		{
			get
			{
				if (_serverPort == 0)
				{
					object oop = Tools.GetFromRegistry("rmtPrt");
					if (oop == null)
					{
						_serverPort = 0;
						return _serverPort;
					}
					_serverPort = (int)oop;
				}

				return _serverPort;
			}
			set
			{
				_serverPort = value;
			}
		}

		private static int _altPort = 0;
		public static int AltPort
		{
			get
			{
				if (_altPort == 0)
				{
					object oop = Tools.GetFromRegistry("altPrt");
					if (oop == null)
					{
						_altPort = 0;
						return _altPort;
					}
					_altPort = (int)oop;
				}

				return _altPort;
			}
			set
			{
				_altPort = value;
			}
		}

		private static string _altIP = null;
		public static string AltIP
		{
			get
			{
				if (_altIP == null)
				{
					object ooip = Tools.GetFromRegistry("altIP");
					if (ooip == null)
					{
						return null;
					}
					_altIP = (string)ooip;
				}

				return _altIP;
			}
			set
			{
				_altIP = value;
			}
		}

		private static string _mediaServerIP = null;
		public static bool SaveMediaServerIP(string iValue) { return Tools.SaveToRegistry("mediaIP", iValue); }
		/// <summary>
		/// With no "mediaIP" entry, the current ServerIP is copied and cached. A later change to
		/// ServerIP is therefore not seen here unless that copy was null.
		/// </summary>
		public static string MediaServerIP
		{

			get
			{
				if (_mediaServerIP == null)
				{
					object ooip = Tools.GetFromRegistry("mediaIP");
					if (ooip == null)
					{
                        _mediaServerIP = ServerIP;
						return _mediaServerIP;
					}
					_mediaServerIP = (string)ooip;
				}

				return _mediaServerIP;
			}
			set
			{
				_mediaServerIP = value;
			}
		}

		private static int _mediaServerPort = 0;
		public static bool SaveMediaServerPort(int iValue) { return Tools.SaveToRegistry("mediaPrt", iValue); }
		/// <summary>
		/// Same pattern as the IP: with no "mediaPrt" entry, ServerPort is copied and cached,
		/// unless it is 0, in which case the lookup repeats.
		/// </summary>
		public static int MediaServerPort
		{
			get
			{
				if (_mediaServerPort == 0)
				{
					object oop = Tools.GetFromRegistry("mediaPrt");
					if (oop == null)
					{
                        _mediaServerPort = ServerPort;
                        return _mediaServerPort;
					}
					_mediaServerPort = (int)oop;
				}

				return _mediaServerPort;
			}
			set
			{
				_mediaServerPort = value;
			}
		}

        private static string _relayServerIP = null;
        public static bool SaveRelayServerIP(string iValue) { return Tools.SaveToRegistry("relayIP", iValue); }

        /// <summary>
        /// Under Enterprise the result is cached. A station that uses a separate relay server
        /// (HasRelayServer set, RelayServerTermId above 0, and not itself the relay) reads
        /// "relayIP" and falls back to MediaServerIP. Every other Enterprise station uses
        /// MediaServerIP. Outside Enterprise the value is recomputed on every read: a network
        /// terminal takes ServerIP, and anything else takes the address of EnterpriseIPPort.
        /// </summary>
        public static string RelayServerIP
        {

            get
            {
                if (NetworkType == NetworkType.Enterprise)
                {
                    if (_relayServerIP == null)
                    {

                        if (HasRelayServer && RelayServerTermId > 0 && !_isRelayServer)
                        {
                            object ooip = Tools.GetFromRegistry("relayIP");
                            if (ooip == null)
                            {
                                _relayServerIP = MediaServerIP;
                                return _relayServerIP;
                            }
                            _relayServerIP = (string)ooip;
                        }
                        else
                        {
                            _relayServerIP = MediaServerIP;

                        }
                    }
                }
                else
                {      
                    if (IsNetworkTerminal)
                    {
                        _relayServerIP = ServerIP;
                    }
                    else
                    {
                        _relayServerIP = EnterpriseIPPort.Address.ToString();
                    }
                }
                return _relayServerIP;
            }
            set
            {
                _relayServerIP = value;
            }
        }

        private static int _relayServerPort = 0;
        private static bool SaveRelayServerPort(int iValue) { return Tools.SaveToRegistry("relayPrt", iValue); }
        /// <summary>
        /// Follows the same branches as RelayServerIP, with ports: "relayPrt", then
        /// MediaServerPort, and outside Enterprise ServerPort or the Enterprise endpoint port.
        /// Because 0 means "not loaded", a cached 0 is looked up again.
        /// </summary>
        public static int RelayServerPort
        {
            get
            {
                if (NetworkType == NetworkType.Enterprise)
                {
                    if (_relayServerPort == 0)
                    {
                        if (HasRelayServer && RelayServerTermId > 0 && !_isRelayServer)
                        {
                        
                            object oop = Tools.GetFromRegistry("relayPrt");

                            if (oop == null)
                            {
                                _relayServerPort = MediaServerPort;
                            }
                            else
                            {
                                _relayServerPort = (int)oop;
                            }
                        }
                        else
                        {
                            _relayServerPort = MediaServerPort;
                        }
                    
                    }

                }
                else
                {
                    if (IsNetworkTerminal)
                    {
                        _relayServerPort = ServerPort;
                    }
                    else
                    {
                        _relayServerPort = EnterpriseIPPort.Port;
                    }
                }
                
                return _relayServerPort;
            }
            set
            {
                _relayServerPort = value;
            }
        }

        public static bool _isRelayServer = false;
        private static bool _hasRelaySrv = false;
        /// <summary>
        /// Kept only in memory; nothing in this class saves it to the registry.
        /// </summary>
        public static bool HasRelayServer { get { return _hasRelaySrv; } set { _hasRelaySrv = value; } }

        private static int _relaySrvTermId = 0;
        /// <summary>
        /// The getter treats 0 as unset and reads "rlyTermId" until it finds a value. The setter
        /// always updates the cache but writes to the registry only when this station is not the
        /// relay server, so set IsEnterpriseRelayServer before assigning this.
        /// </summary>
        public static int RelayServerTermId
        {
            get
            {
                if (_relaySrvTermId == 0)
                {
                    object ooip = Tools.GetFromRegistry("rlyTermId");
                    if (ooip == null)
                    {
                        _relaySrvTermId = 0;
                        return 0;
                    }
                    _relaySrvTermId = (int)ooip;
                }

                return _relaySrvTermId;
            }
            set
            {
                _relaySrvTermId = value;
                if ( !IsEnterpriseRelayServer)
                {
                    Tools.SaveToRegistry("rlyTermId", value);
                }
            }
        }

		#endregion

		/// <summary>
		/// Timeouts in minutes. The second pair below holds the shorter values 5 and 1.
		/// </summary>
		public static int UserTimeoutMinutes = 180;
		public static int AppTimeoutMinutes = 30;

        public static int UserTimeoutMinutes2538 = 5;
        public static int AppTimeoutMinutes2538 = 1;
	}
}
