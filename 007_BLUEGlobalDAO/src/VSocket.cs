/*
 * A Windows Forms dialog that also serves as a blocking request/response client: callers pass a
 * command string to SocketSend, which connects if needed, authenticates once per connection when
 * required, sends the bytes and waits for a reply. All connection state lives in one SocketPacket,
 * which is replaced on each reconnect. While a connect attempt is pending, the form can be shown
 * modally; onConnect runs on the async callback and reports its outcome by setting DialogResult,
 * which closes the dialog and steers the send loop. A one-shot 10-second timer sends "CAlive"
 * while idle; each send stops it, and it is restarted when the send loop ends.
 */
namespace BLUE.Global.DAO
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using System.Diagnostics;
	using System.Net.NetworkInformation;
	using System.Management;
	using System.Xml;
	using System.Security.Cryptography;
	using System.Text;

	using BLUE.Global.Abstract;
	using System.Data.OleDb;
	using Newtonsoft;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public class VSocket : System.Windows.Forms.Form
	{

		#region Declarations

		public static VSocket VSocketRef;
		public static VSocket VSocketRef2;
		/// <summary>
		/// Counts receive attempts that gave no valid reply and shows the count in attempts_lbl. It
		/// is reset only when it passes 10 and the user is asked about the timeout.
		/// </summary>
		private int _counter;
		private string _remoteIP;
		private int _remotePort;
		private System.Timers.Timer _aliveTimer;
		public VSocketEvent IPChanged;
		public VSocketCommunicationEvent CommunicationCancelled;
		public VSocketAuthEvent UpdateAuthBase;
		/// <summary>
		/// When false, DoAuth returns true at once and the send loop never authenticates.
		/// </summary>
		public bool RequiresAuth;
		/// <summary>
		/// Keeps the restart notice from showing more than once per instance.
		/// </summary>
		private bool xCloseGiven = false;
		/// <summary>
		/// Counts Retry results from failed connects. At 20 the user is asked whether to keep
		/// trying. A value of -1 marks a refusal; later Retry results then return null until a
		/// successful connect in onConnect resets it to 0.
		/// </summary>
		private short _numRetries = 0;

		/// <summary>
		/// Holds the socket and its Connected, Connecting and Authenticated flags. The loop swaps
		/// in a new instance whenever it finds the packet disconnected, which discards the old
		/// authentication.
		/// </summary>
		SocketPacket _socketPacket = new SocketPacket();
		public AuthBase ThisAuthBase = new AuthBase();
		bool _flag = true;
		bool _firstTime = true;
		/// <summary>
		/// When false, connect attempts run without the modal dialog, and the loop keeps iterating
		/// until onConnect's outcome changes DialogResult or the packet state.
		/// </summary>
		public bool ShowConnectionWindow = true;
		/// <summary>
		/// Serializes client-side sends so one request at a time uses the packet. Monitor locks are
		/// re-entrant, so DoAuth's nested send on the same thread can take the lock again.
		/// </summary>
		private object thisLock = new object();

		#endregion Declarations

		#region Constructors
		/// <summary>
		/// The alive timer starts here. Its first tick comes 10 seconds later and only sends if the
		/// packet is connected by then.
		/// </summary>
		public VSocket(bool iRequiresAuth)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Socket Alive
			InitializeAliveTimer();

			RequiresAuth = iRequiresAuth;
		}

		public VSocket(string iIP, int iPort, bool iRequiresAuth)
			: this(iRequiresAuth)
		{
			this._remoteIP = iIP;
			this._remotePort = iPort;
		}

		#endregion Constructors

		#region Populate Updates

		/// <summary>
		/// Wraps the update XML in an 'RequiresUpdate' element. Null is returned whenever
		/// SocketSend reports any error (null reply, ERR, INVALID, NULL or socket exception), and
		/// ioErr then carries the reason; otherwise the reply text is parsed into a new UpdateInfo.
		/// </summary>
		public UpdateInfo RequiresUpdate(UpdateInfo iUpdateInfo, out Exception ioErr)
		{

			string lCommand = "<r C='RequiresUpdate'>"
							+ iUpdateInfo.ToXmlString()
							+ "</r>";
			System.Net.Sockets.SocketException lSocEx = null;
			string info = SocketSend(lCommand, out ioErr, out lSocEx);
			if (info == null) { return null; }


			return new UpdateInfo(info);

		}

		#endregion

		#region Authentication

		/// <summary>
		/// The key data taken from the 'r' element of the last authentication reply that carried
		/// one.
		/// </summary>
		public RSAKilid csCK
		{
			get
			{
				return this._socketPacket.csCK;
			}
		}

        /// <summary>
        /// The machine details are gathered once per process and shared by every VSocket instance
        /// through these statics.
        /// </summary>
        private static bool _hasCheckedMachineConfig = false;
        private static string _authInfo = string.Empty;
        /// <summary>
        /// Builds the machine-detail fragment that DoAuth appends to its request. Each WMI query
        /// swallows its own failure, so a failed query just leaves that field empty. A sample
        /// result:
        /// &lt;u&gt;SER&lt;/u&gt;&lt;i&gt;&lt;c&gt;Maker|Model&lt;/c&gt;&lt;o&gt;Caption|OSVersion|x64&lt;/o&gt;&lt;s&gt;1920x1080|1280x1024&lt;/s&gt;&lt;/i&gt;.
        /// </summary>
        private string GetOptionalCommand()
		{
			StringBuilder sb = new StringBuilder();


			string serNum = string.Empty;
			string osVer = string.Empty;
			string cpu = string.Empty;
			string screenResolution = string.Empty;


			try
			{
				// Only the first fixed disk's serial is used; the board serial is the fallback,
				// and a fixed placeholder is used when both are empty.
				ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive WHERE MediaType LIKE '%Fixed hard disk%'");
				foreach (ManagementObject obj in search.Get())
				{
					serNum = obj["SerialNumber"].ToString().TrimStart(' ').TrimEnd(' ');
					break;
				}
			}
			catch (Exception)
			{
			}

			if (string.IsNullOrEmpty(serNum))
			{
				try
				{
					ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
					foreach (ManagementObject obj in search.Get())
					{
						serNum = obj["SerialNumber"].ToString().TrimStart(' ').TrimEnd(' ');
						break;
					}
				}
				catch (Exception)
				{
				}
			}

			if (string.IsNullOrEmpty(serNum)) { serNum = "AZ0VAZ0VA"; }


			try
			{
				ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
				foreach (ManagementObject obj in search.Get())
				{
					// Joins the WMI caption, the .NET OS version string and the bitness, as
					// "Caption|Version|x64".
					osVer = obj["Caption"]?.ToString() + "|" + System.Environment.OSVersion?.ToString() + "|" + (System.Environment.Is64BitOperatingSystem ? "x64" : "x86");
					break;
				}
			}
			catch (Exception)
			{
			}


			try
			{
				ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem");
				foreach (ManagementObject obj in search.Get())
				{
					cpu = obj["Manufacturer"]?.ToString() + "|" + obj["Model"]?.ToString();
					break;
				}
			}
			catch (Exception)
			{
			}


			foreach (Screen screen in Screen.AllScreens)
			{
				screenResolution += screen.Bounds.Width.ToString() + "x" + screen.Bounds.Height.ToString() + "|";
			}
			// Drops the trailing separator, so "1920x1080|1280x1024|" becomes
			// "1920x1080|1280x1024".
			screenResolution = screenResolution.Remove(screenResolution.Length - 1, 1);


			// The values are HTML-encoded so that characters such as < or & in WMI strings cannot
			// break the XML the server parses.
			sb.Append("<u>" + System.Web.HttpUtility.HtmlEncode(serNum) + "</u>");
			sb.Append("<i>" + "<c>" + System.Web.HttpUtility.HtmlEncode(cpu) + "</c>" + "<o>" + System.Web.HttpUtility.HtmlEncode(osVer) + "</o>" + "<s>" + System.Web.HttpUtility.HtmlEncode(screenResolution) + "</s>" + "</i>");


			return sb.ToString();
		}

		/// <summary>
		/// Creates a fresh RSA key for each attempt. It sends the ids, enum values cast to short,
		/// the version and the ports as a comma list in attribute 'o', then the cached machine
		/// details, then the key data from ASymm.ExtractKilids. The reply's 'o' attribute is
		/// decrypted with the same key into a status code; only "1" returns true. An empty reply, a
		/// missing 'o' or a parse failure leaves ioErr set and returns false.
		/// </summary>
		private bool DoAuth(out Exception ioErr)
		{
			ioErr = null;
			if (RequiresAuth)
			{
				// Setting Authenticating stops the send loop, which this method re-enters through
				// SocketSend, from starting a second authentication for its own request.
				_socketPacket.Authenticating = true;
				_socketPacket.AuthTries++;
				RSACryptoServiceProvider key = ASymm.Initiailze();
				RSAKilid karKid = ASymm.ExtractKilids(key, false);

				StringBuilder sb = new StringBuilder();
				sb.Append("<r C='Auth' o='"
						+ ThisAuthBase.OrgId + ","
						+ ThisAuthBase.OffId + ","
						+ ThisAuthBase.TermId + ","
						+ (short)ThisAuthBase.ApplicationMode + ","
						+ (short)ThisAuthBase.ConnType + ","
						+ (short)ThisAuthBase.ThisDeviceType + ","
						+ (short)ThisAuthBase.ApplicationType + ","
						+ AppSettings.AppVer.Version + ","
						+ (short)ThisAuthBase.ConnMod + ","
						+ AppSettings.ServerPort + ","
						+ AppSettings.MediaServerPort + "'>");
				if (!_hasCheckedMachineConfig)
				{
					_authInfo = this.GetOptionalCommand();
                    _hasCheckedMachineConfig = true;
				}
				sb.Append(_authInfo);
				sb.Append(karKid.Oomoomi4TX + "</r>");

				// Goes through the same send loop as any other command, but that loop skips auth
				// because Authenticating is set.
				string lRes = SocketSend(sb.ToString(), out ioErr);
				// Cleared whether or not the send succeeded, so a later loop pass can try to
				// authenticate again.
				_socketPacket.Authenticating = false;

				if (lRes != null && lRes.Length > 0)
				{
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(lRes);
						lRes = null;

						if (doc.DocumentElement.Attributes["o"] != null)
						{
							string lOutput = doc.DocumentElement.Attributes["o"].Value;
							lOutput = ASymm.DecryptData(key, lOutput);

							if (doc.DocumentElement["r"] != null)
							{
								// The inner XML is decrypted in place before the whole element is
								// parsed as key data, and the two base64 cells are then decoded to
								// bytes.
								doc.DocumentElement["r"].InnerXml = ASymm.DecryptData(key, doc.DocumentElement["r"].InnerXml);

								RSAKilid cskKid = new RSAKilid(doc.DocumentElement["r"].OuterXml);
								cskKid._cell1 = Convert.FromBase64String(cskKid.Cell1);
								cskKid._cell2 = Convert.FromBase64String(cskKid.Cell2);

								this._socketPacket.csCK = cskKid;
							}

							string error = string.Empty;

							// Maps the decrypted status to a message; for example "4" gives "Your
							// account has expired." followed by two localized texts. Any unlisted
							// code is reported by its number.
							switch (lOutput)
							{
								case "1":
									_socketPacket.AuthTries = 0;
									return true;
								case "-1":
									error = "Client and Server mode do not match.";
									break;
								case "2":
									error = "An error occurred during registration.";
									break;
								case "3":
									error = "Your account has been deactivated.";
									break;
								case "4":
									error = "Your account has expired.";
									break;
								case "8":
									error = "This terminal (#" + AppSettings.Terminal.Id + ": " + AppSettings.Terminal.Value + ") is being used by another computer.";
									break;
								case "9":
									error = "This terminal has been deleted.";
									break;
								default:
									error = "Error #" + lOutput + ". Authorization Failed.";
									break;
							}
							error += " " + LanguageText.GetLangText(221) + " " + LanguageText.GetLangText(1233);
							ioErr = new System.Exception(error);
						}
					}
					catch
					{
						ioErr = new System.Exception("Authorization Failed. " + LanguageText.GetLangText(221) + " " + LanguageText.GetLangText(1233));
					}
				}
			}
			else
			{
				return true;
			}
			// Reached when the reply was null or empty or had no 'o' attribute, so no specific
			// error was set.
			if (ioErr == null)
			{
				ioErr = new System.Exception("Authorization Failed. " + LanguageText.GetLangText(221) + " " + LanguageText.GetLangText(1233));
			}
			return false;
		}
		#endregion


		#region Alive

		/// <summary>
		/// With AutoReset false, the timer fires once per start. It is re-armed only by StartAlive,
		/// which the send loop calls when it ends, so a tick that skips sending because the packet
		/// is disconnected leaves the timer stopped until the next request.
		/// </summary>
		private void InitializeAliveTimer()
		{
			if (this._aliveTimer == null)
			{
                _aliveTimer = new System.Timers.Timer();
                _aliveTimer.Interval = 10000; // 10 seconds interval
                _aliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(_aliveTimer_Tick);
                _aliveTimer.AutoReset = false;
			}
			StartAlive();
		}

		public void StopAlive()
		{
			if (_aliveTimer != null)
			{
				_aliveTimer.Stop();
			}
		}

		public void StartAlive()
		{
			if (_aliveTimer != null)
			{
				_aliveTimer.Start();
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, because no SynchronizingObject is set. The "CAlive"
		/// request goes through the normal send path and lock. A reply of "C" is treated as a
		/// restart request, and any exception is logged rather than thrown.
		/// </summary>
		private void _aliveTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if ((this._socketPacket != null) && (this._socketPacket.Connected) && (!this._socketPacket.Connecting))
				{
					System.Net.Sockets.SocketException lSocEx = null;
					string lReturn = this.SocketSend("CAlive", out lSocEx);
					if (lReturn == "C" && !this.xCloseGiven)
					{
						this.xCloseGiven = true;
						MessageBox.Show("Restart request received, please close and re-open this application at the earliest possible time.  Thank You.");
					}
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("VSocket122", "BLUE", ex, EventLogEntryType.Error, true);
			}
		}

		#endregion Alive

		#region Sending Data To Server

		public string SocketSend(string iCommand, out System.Net.Sockets.SocketException oSocEx)
		{
			Exception err = null;
			return this.SocketSend(iCommand, out err, out oSocEx);
		}

		/// <summary>
		/// A socket exception replaces whatever error the reply classification produced.
		/// </summary>
		public string SocketSend(string iCommand, out Exception ioErr)
		{
			SocketException lSocEx = null;
			string lRes = this.SocketSend(iCommand, out ioErr, out lSocEx);
			if (lSocEx != null)
			{
				ioErr = lSocEx;
			}
			return lRes;
		}

		/// <summary>
		/// Classifies the reply. A null reply gives "Null Result"; "&lt;ERR&gt;Bad id&lt;/ERR&gt;"
		/// gives the message "Bad id"; "&lt;INVALID /&gt;" and replies starting "&lt;NULL" get
		/// fixed messages. A socket exception alongside an otherwise normal reply still counts as
		/// an error, and every error case returns null.
		/// </summary>
		public string SocketSend(string iCommand, out Exception oE, out System.Net.Sockets.SocketException oSocEx)
		{

			oE = null;
			string lRes = SocketSendDelegate(SocketPacket.ToByte(iCommand), out oSocEx);

			if (lRes == null)
			{
				oE = new Exception("Null Result");
			}
			else if (lRes.StartsWith("<ERR"))
			{
				oE = new Exception(lRes.Replace("<ERR>", "").Replace("</ERR>", ""));
			}
			else if (lRes == "<INVALID />")
			{
				oE = new Exception("Invalid Parameters");
			}
			else if (lRes.StartsWith("<NULL"))
			{
				oE = new Exception("NULL");
			}
			else if (oSocEx != null)
			{
				oE = oSocEx;
			}
			else
			{
				return lRes;
			}
			return null;
		}

		/// <summary>
		/// On a client, the send runs under the lock, and CommunicationCancelled is raised
		/// afterward if the dialog ended with Cancel or No. In server mode there is no lock and no
		/// event.
		/// </summary>
		public string SocketSendDelegate(byte[] iBytes, out SocketException oSocEx)
		{

			if (!AppSettings.IsServer)
			{
				string response = string.Empty;
				lock (thisLock)
				{
					response = this.SocketSend(iBytes, out oSocEx);
				}

				if (this.DialogResult == System.Windows.Forms.DialogResult.Cancel || this.DialogResult == System.Windows.Forms.DialogResult.No)
				{
					if (CommunicationCancelled != null)
						CommunicationCancelled(this);
				}


				return response;
			}
			else
			{
				return this.SocketSend(iBytes, out oSocEx);
			}
		}

		/// <summary>
		/// Loops until a reply arrives, the user cancels, or authentication fails. Each pass does
		/// the following: if disconnected, start a new async connect and block in ShowDialog until
		/// onConnect or a button sets DialogResult; apply the retry rules; if connected,
		/// authenticate once if needed, then send and receive.
		/// </summary>
		private string SocketSend(byte[] iBytes, out SocketException oSocEx)
		{

			oSocEx = null;
			// Resets DialogResult so a Cancel left over from a previous call does not end this one
			// at once.
			this.DialogResult = System.Windows.Forms.DialogResult.None;

			// Stops the alive timer so a keep-alive tick cannot send in the middle of this
			// request.
			this.StopAlive();
			byte[] buffer2 = null;

			try
			{
				while (true)
				{
					this.ipPort_lbl.Text = "IP: " + this._remoteIP + " Port: " + this._remotePort;

					if (this._socketPacket.Connecting)
					{
						this.status_lbl.Text = "Connecting ...";
						this.respond_lbl.Visible = false;
					}
					else
					{
						if (!this._socketPacket.Connected)
						{
							this._flag = false;
							this.status_lbl.Text = "Disconnected";
							this.respond_lbl.Visible = false;

							this._socketPacket = new SocketPacket();

							// The window's handle is made first, so that onConnect's result reaches it
							// through its message queue even when the connect ends before it shows.
							if (this.ShowConnectionWindow && !this.IsHandleCreated)
								this.CreateHandle();

							SocketPacket.BeginConnectAsync(this._socketPacket, this._remoteIP, this._remotePort, new AsyncCallback(this.onConnect));

							if (this.ShowConnectionWindow)
							{
								// Blocks this thread in a modal loop. The dialog ends when
								// onConnect, the Change button or the Cancel button sets
								// DialogResult.
								this.ShowDialog();
							}
						}

						if (this.DialogResult == DialogResult.Retry)
						{
							// For example, on the 21st Retry the count is 20, so it becomes -1 and
							// the user is asked. No or Cancel sets Cancel, which returns null
							// below; Yes starts counting again from 0.
							if (_numRetries == 20)
							{
								_numRetries = -1;
								System.Windows.Forms.DialogResult ans = MessageBox.Show("20 " + "Attempts made to connect to server on IP: " + this._remoteIP + " Port: " + this._remotePort + ".  Would you like to try again?", "Connection Failed", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
								if (ans == DialogResult.No || ans == DialogResult.Cancel)
								{
									this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
								}
								else
								{
									_numRetries = 0;
								}
							}
							else
							{
								if (_numRetries == -1)
								{
									return null;
								}
								else
								{
									_numRetries++;
									attempts_lbl.Text = _numRetries.ToString();
								}
							}
						}

						if (this.DialogResult == DialogResult.Cancel)
						{
							return null;
						}

						if (this._socketPacket.Connected)
						{
							if (_firstTime)
							{
								_firstTime = false;
							}

							this.status_lbl.Text = "Connected";
							this.respond_lbl.Visible = false;

							// Guarded by Authenticating, so the nested send issued by DoAuth skips
							// this block.
							if (this.RequiresAuth && !this._socketPacket.Authenticated && !this._socketPacket.Authenticating)
							{
								this._flag = true;
								Exception lErr = null;
								this.DoAuth(out lErr);
								if (lErr == null)
								{
									this._socketPacket.Authenticated = true;
								}
								else
								{
									MessageBox.Show(lErr.Message);
									// Processing AccessDenied marks the packet disconnected and
									// unauthenticated.
									oSocEx = new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.AccessDenied);
									this.ProcessSocketException(oSocEx);
									return null;
								}
							}

							if ((this._socketPacket.Connected) && (SocketPacket.SendData(ref this._socketPacket, iBytes)))
							{
								buffer2 = SocketPacket.RecieveData(ref this._socketPacket);
								if (this._socketPacket.SocException == null && buffer2 != null)
								{
									break;
								}
								else
								{
									this.respond_lbl.Visible = true;
									this._counter++;
									this.attempts_lbl.Text = _counter.ToString();
								}

								if (this._socketPacket.SocException != null)
								{
									// Check the error
									if (this._socketPacket.SocException.SocketErrorCode == SocketError.TimedOut)
									{
										// The prompt comes once _counter exceeds 10, that is, on
										// the 11th failure since its last reset. TimedOut is not a
										// disconnecting code, so choosing Yes only logs the
										// exception, and the next pass resends on the same
										// connection.
										if (_counter > 10)
										{
											_counter = 0;
											System.Windows.Forms.DialogResult ans = MessageBox.Show("Server did not respond in time, would you like to try again?", "Timeout", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
											if (ans == DialogResult.No || ans == DialogResult.Cancel)
											{
												this.InvokeDialogResult(System.Windows.Forms.DialogResult.Cancel);
												return null;
											}
											else
											{
												oSocEx = this._socketPacket.SocException;
												this.ProcessSocketException(oSocEx);
											}
										}
									}
								}
							}
							else
							{
								// The send failed or the packet is no longer connected. A
								// disconnecting error code clears Connected, so the next pass
								// rebuilds the packet and reconnects.
								oSocEx = this._socketPacket.SocException;
								this.ProcessSocketException(oSocEx);
							}
						}

					}

				}
			}
			catch
			{
			}

			// Only reached after a successful receive or a caught exception. The early return-null
			// paths leave the alive timer stopped.
			this.StartAlive();

			this._flag = true;
			return SocketPacket.FromByte(buffer2);
		}

		/// <summary>
		/// Runs on the async-connect callback thread and first clears both flags. When EndConnect
		/// throws a SocketException, the result is Retry (unless already cancelled); this closes
		/// the dialog and lets the loop count the attempt and reconnect. On success, Connected
		/// takes the socket's state, the retry count resets, and Yes closes the dialog. A Cancel
		/// set before success leaves Connected false.
		/// </summary>
		private void onConnect(IAsyncResult iRes)
		{
			SocketPacket soc = (SocketPacket)iRes.AsyncState;
			soc.Connecting = false;
			soc.Connected = false;
			try
			{

				soc.OSocket.EndConnect(iRes);

				if (this.DialogResult == System.Windows.Forms.DialogResult.Cancel)
				{
					return;
				}

				soc.Connected = soc.OSocket.Connected;
				this._numRetries = 0;
				this.InvokeDialogResult(System.Windows.Forms.DialogResult.Yes);
			}
			catch (System.Net.Sockets.SocketException)
			{
				if (this.DialogResult != DialogResult.Cancel)
				{
					this.InvokeDialogResult(System.Windows.Forms.DialogResult.Retry);
				}
			}
			catch (Exception)
			{

			}
			finally
			{
				soc.Connecting = false;
			}

			this._flag = true;
		}

		private void StopConnect()
		{
			this._socketPacket.OSocket.Close();
		}


		/// <summary>
		/// The listed codes clear all three packet flags, so the next loop pass reconnects and
		/// authenticates again. Other socket codes are only logged. A non-socket exception is
		/// logged, and null is ignored.
		/// </summary>
		private void ProcessSocketException(Exception iEx)
		{
			if (iEx is SocketException)
			{
				this._socketPacket.SocException = (SocketException)iEx;

				// Check the error
				switch (this._socketPacket.SocException.SocketErrorCode)
				{
					case SocketError.AccessDenied:
					case SocketError.NotSocket:
					case SocketError.ConnectionAborted:
					case SocketError.ConnectionReset:
					case SocketError.ConnectionRefused:
						this._socketPacket.Connected = false;
						this._socketPacket.Connecting = false;
						this._socketPacket.Authenticated = false;
						break;
					default:
						LogDAO.Write("VSocket122", "BLUE", this._socketPacket.SocException, EventLogEntryType.Error, true, null);
						break;
				}
			}
			else
			{
				if (iEx != null)
				{
					LogDAO.Write("VSocket123", "BLUE", iEx, EventLogEntryType.Error, true, null);
				}
			}
		}
		#endregion Sending Data To Server

		/// <summary>
		/// Stops and releases the alive timer and then the packet. Both are set to null, so
		/// repeated calls do nothing more.
		/// </summary>
		public void Dispose()
		{
			if (this._aliveTimer != null)
			{
				this._aliveTimer.Stop();
				this._aliveTimer.Dispose();
				this._aliveTimer = null;
			}
			this.DisposeSocketPacket();
		}

		public void DisposeSocketPacket()
		{
			if (this._socketPacket != null)
			{
				this._socketPacket.Dispose();
				this._socketPacket = null;
			}
		}

		public delegate void DialogResultEvent(DialogResult iDialogResult);
		/// <summary>
		/// Called from callback threads as well as the UI thread. The value is marshalled to the
		/// form's thread when needed, and setting DialogResult on the modal form closes it.
		/// Failures are logged rather than thrown.
		/// </summary>
		private void InvokeDialogResult(DialogResult iDialogResult)
		{
			try
			{
				if (this.InvokeRequired)
				{
					this.Invoke(new DialogResultEvent(setDialogResult), new object[] { iDialogResult });
				}
				else
				{
					setDialogResult(iDialogResult);
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write(
								"BLUE",
								"VSocket",
								ex,
								EventLogEntryType.Error,
								true
							);
			}

		}

		private void setDialogResult(DialogResult iDialogResult)
		{
			this.DialogResult = iDialogResult;
		}

		/// <summary>
		/// Releases the current packet and asks for a new endpoint. On OK, the endpoint is stored
		/// and the result is set to Retry, which closes the connection dialog so the loop tries
		/// again with the new address, and then IPChanged is raised.
		/// </summary>
		private void changeIP_btn_Click(object sender, System.EventArgs e)
		{
			this._socketPacket.Dispose();
			using (VServerIP server = new VServerIP(_remoteIP, _remotePort))
			{
				if (server.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					_remoteIP = server.ServerIP;
					_remotePort = server.ServerPort;

					this.InvokeDialogResult(System.Windows.Forms.DialogResult.Retry);

					if (this.IPChanged != null)
					{
						IPChanged(_remoteIP, _remotePort);
					}

				}
			}
		}

		private void cancel_btn_Click(object sender, System.EventArgs e)
		{
			// Closes the dialog with Cancel. The send loop then returns null, SocketSendDelegate
			// raises CommunicationCancelled, and onConnect no longer sets its own result.
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}
		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label attempts_lbl;
		private System.Windows.Forms.Label status_lbl;
		private System.Windows.Forms.Button changeIP_btn;
		private System.Windows.Forms.Label ipPort_lbl;
		private System.Windows.Forms.Label attempt_lbl;
		private System.Windows.Forms.Button cancel_btn;
		private System.Windows.Forms.Label respond_lbl;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VSocket));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.attempts_lbl = new System.Windows.Forms.Label();
			this.status_lbl = new System.Windows.Forms.Label();
			this.ipPort_lbl = new System.Windows.Forms.Label();
			this.changeIP_btn = new System.Windows.Forms.Button();
			this.attempt_lbl = new System.Windows.Forms.Label();
			this.cancel_btn = new System.Windows.Forms.Button();
			this.respond_lbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// attempts_lbl
			// 
			this.attempts_lbl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(201)))), ((int)(((byte)(201)))), ((int)(((byte)(201)))));
			this.attempts_lbl.ForeColor = System.Drawing.Color.DimGray;
			this.attempts_lbl.Location = new System.Drawing.Point(375, 216);
			this.attempts_lbl.Name = "attempts_lbl";
			this.attempts_lbl.Size = new System.Drawing.Size(69, 13);
			this.attempts_lbl.TabIndex = 2;
			this.attempts_lbl.Text = "0";
			this.attempts_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// status_lbl
			// 
			this.status_lbl.AutoSize = true;
			this.status_lbl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(201)))), ((int)(((byte)(201)))), ((int)(((byte)(201)))));
			this.status_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.status_lbl.ForeColor = System.Drawing.Color.Brown;
			this.status_lbl.Location = new System.Drawing.Point(49, 192);
			this.status_lbl.Name = "status_lbl";
			this.status_lbl.Size = new System.Drawing.Size(124, 20);
			this.status_lbl.TabIndex = 3;
			this.status_lbl.Text = "CONNECTING";
			// 
			// ipPort_lbl
			// 
			this.ipPort_lbl.AutoSize = true;
			this.ipPort_lbl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(201)))), ((int)(((byte)(201)))), ((int)(((byte)(201)))));
			this.ipPort_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ipPort_lbl.ForeColor = System.Drawing.Color.DimGray;
			this.ipPort_lbl.Location = new System.Drawing.Point(50, 218);
			this.ipPort_lbl.Name = "ipPort_lbl";
			this.ipPort_lbl.Size = new System.Drawing.Size(126, 13);
			this.ipPort_lbl.TabIndex = 0;
			this.ipPort_lbl.Text = "IP: 0.0.0.0 Port: ######";
			// 
			// changeIP_btn
			// 
			this.changeIP_btn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.changeIP_btn.BackColor = System.Drawing.Color.Transparent;
			this.changeIP_btn.FlatAppearance.BorderSize = 0;
			this.changeIP_btn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.changeIP_btn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.changeIP_btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.changeIP_btn.Image = ((System.Drawing.Image)(resources.GetObject("changeIP_btn.Image")));
			this.changeIP_btn.Location = new System.Drawing.Point(343, 259);
			this.changeIP_btn.Name = "changeIP_btn";
			this.changeIP_btn.Size = new System.Drawing.Size(102, 30);
			this.changeIP_btn.TabIndex = 42;
			this.changeIP_btn.Text = "Change";
			this.changeIP_btn.UseVisualStyleBackColor = false;
			this.changeIP_btn.Click += new System.EventHandler(this.changeIP_btn_Click);
			// 
			// attempt_lbl
			// 
			this.attempt_lbl.AutoSize = true;
			this.attempt_lbl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(201)))), ((int)(((byte)(201)))), ((int)(((byte)(201)))));
			this.attempt_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.attempt_lbl.ForeColor = System.Drawing.Color.DimGray;
			this.attempt_lbl.Location = new System.Drawing.Point(320, 215);
			this.attempt_lbl.Name = "attempt_lbl";
			this.attempt_lbl.Size = new System.Drawing.Size(49, 13);
			this.attempt_lbl.TabIndex = 43;
			this.attempt_lbl.Text = "Attempt :";
			// 
			// cancel_btn
			// 
			this.cancel_btn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancel_btn.BackColor = System.Drawing.Color.Transparent;
			this.cancel_btn.FlatAppearance.BorderSize = 0;
			this.cancel_btn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.cancel_btn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.cancel_btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cancel_btn.Image = ((System.Drawing.Image)(resources.GetObject("cancel_btn.Image")));
			this.cancel_btn.Location = new System.Drawing.Point(43, 259);
			this.cancel_btn.Name = "cancel_btn";
			this.cancel_btn.Size = new System.Drawing.Size(102, 30);
			this.cancel_btn.TabIndex = 44;
			this.cancel_btn.Text = "Cancel";
			this.cancel_btn.UseVisualStyleBackColor = false;
			this.cancel_btn.Click += new System.EventHandler(this.cancel_btn_Click);
			// 
			// respond_lbl
			// 
			this.respond_lbl.AutoSize = true;
			this.respond_lbl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(201)))), ((int)(((byte)(201)))), ((int)(((byte)(201)))));
			this.respond_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.respond_lbl.ForeColor = System.Drawing.Color.Brown;
			this.respond_lbl.Location = new System.Drawing.Point(194, 192);
			this.respond_lbl.Name = "respond_lbl";
			this.respond_lbl.Size = new System.Drawing.Size(186, 20);
			this.respond_lbl.TabIndex = 45;
			this.respond_lbl.Text = "Server not responding";
			this.respond_lbl.Visible = false;
			// 
			// VSocket
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.DimGray;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(476, 322);
			this.Controls.Add(this.respond_lbl);
			this.Controls.Add(this.cancel_btn);
			this.Controls.Add(this.attempt_lbl);
			this.Controls.Add(this.changeIP_btn);
			this.Controls.Add(this.status_lbl);
			this.Controls.Add(this.attempts_lbl);
			this.Controls.Add(this.ipPort_lbl);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximumSize = new System.Drawing.Size(492, 356);
			this.MinimumSize = new System.Drawing.Size(492, 356);
			this.Name = "VSocket";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "VSocket";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
#endregion

	}

#endregion

}
