/*
 * A modal Windows Forms dialog sends a byte array through MediaManager asynchronously and shows
 * transfer progress until the manager reports completion or an error. UploadByte records a start
 * tick, starts the send, then blocks in ShowDialog. The manager's progress, complete and error
 * events are marshalled onto the UI thread with Invoke before they touch controls. Completion
 * stores the result of SocketPacket.FromByte in Filename and closes with OK, while an error closes
 * with Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BLUE.Global.Abstract;

namespace BLUE.Global.DAO
{
	public class VFileUploader : System.Windows.Forms.Form
	{
        public string Filename;
        public Exception Error;
		private System.ComponentModel.IContainer components;
		private MediaManager _mediaManager = new MediaManager();
        private ProgressBar _progressBar;
        private Label percent_lbl;
        private Label sizeDown_lbl;
        private Label speed_lbl;
        /// <summary>
        /// Start time in ticks, set by UploadByte; SetDataLoadProgress divides the bytes so far by
        /// the time elapsed since it to get an average speed.
        /// </summary>
        private long _lastTick;
		public delegate void SetDataCallBack(byte[] iData);
		public delegate void SetDataLoadProgressCallBack(int iTotal, int iRemaining);
		public delegate void SetDataLoadErrorCallBack(Exception iEx);

		public VFileUploader()
		{
			InitializeComponent();

			_mediaManager.TransferProgress += new MediaProgressHandler(onProgress);
			_mediaManager.TransferComplete += new MediaHandler(onComplete);
            _mediaManager.TransferError += new MediaProgressError(onError);
		}

		public void UploadByte(int iOrgId, int iOffId, int iProfileId, String iFilename, Byte[] iByte)
		{
            try
            {
                // Taken before the send starts, so the first progress callback already has a base
                // time.
                _lastTick = DateTime.Now.Ticks;
                _mediaManager.SendBytesAsync(ResourceType.Media, iOrgId, iOffId, iProfileId, iFilename, false, false, iByte, false);
                // Blocks until SetMedia or SetDataLoadError sets DialogResult, which closes the
                // modal form.
                this.ShowDialog();
            }
            catch
            {
            }
		}

		public void onProgress(int iTotal, int iRemaining)
		{
			if (this.InvokeRequired)
                this.Invoke(new SetDataLoadProgressCallBack(SetDataLoadProgress), new object[] { iTotal, iRemaining });
			else
				SetDataLoadProgress(iTotal, iRemaining);
		}

		public void onError(Exception iException)
		{
			if (this.InvokeRequired)
				this.Invoke(new SetDataLoadErrorCallBack(SetDataLoadError), new object[] { iException });
			else
				SetDataLoadError(iException);
		}

		public virtual void SetMedia(byte[] iData)
		{
            Filename = SocketPacket.FromByte(iData);
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		public virtual void SetDataLoadProgress(int iDownloaded, int iRemaining)
		{
			if (_progressBar != null)
			{
				try
				{
					TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - _lastTick);
					// Speed is bytes per second divided by 1000; for example, 2,500,000 bytes
					// after 2 s gives 1250, shown as "1 MB/s" because 1250 / 1000 truncates.
					int iSpeed = Convert.ToInt32(((iDownloaded / (float)ts.TotalSeconds) / 1000));
					if (iSpeed < 1000)
                        speed_lbl.Text = iSpeed.ToString() + " KB/s";
					else
                        speed_lbl.Text = (iSpeed / 1000).ToString() + " MB/s";
					
					int iSize = iDownloaded + iRemaining;
					sizeDown_lbl.Text = (iDownloaded / 1000).ToString() + "KB of " + (iSize / 1000).ToString() + "KB";
					// For example, 300 downloaded with 900 remaining gives 300 / 1200 * 100 = 25.
					_progressBar.Value = Convert.ToInt32(((float)iDownloaded / (float)iSize) * 100);
					percent_lbl.Text = _progressBar.Value.ToString() + "%";
				}
				catch{}
			}
		}

		public virtual void SetDataLoadError(Exception iEx)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		public void onComplete(byte[] iData)
		{
			if (this.InvokeRequired)
				this.Invoke(new SetDataCallBack(this.SetMedia), new object[] { iData });
			else
				SetMedia(iData);
		}

        /// <summary>
        /// The form's Dispose releases only components, so the manager is disposed here; nulling it
        /// makes repeated calls do nothing.
        /// </summary>
        public void DisposeFileUploader()
		{
			if (_mediaManager != null)
			{
				_mediaManager.Dispose();
				_mediaManager = null;
			}
		}

		#region		Framework Generated Code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this.percent_lbl = new System.Windows.Forms.Label();
            this.sizeDown_lbl = new System.Windows.Forms.Label();
            this.speed_lbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _progressBar
            // 
            this._progressBar.Location = new System.Drawing.Point(12, 64);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(410, 23);
            this._progressBar.TabIndex = 0;
            // 
            // percent_lbl
            // 
            this.percent_lbl.Location = new System.Drawing.Point(12, 90);
            this.percent_lbl.Name = "percent_lbl";
            this.percent_lbl.Size = new System.Drawing.Size(410, 23);
            this.percent_lbl.TabIndex = 1;
            this.percent_lbl.Text = "0%";
            this.percent_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // sizeDown_lbl
            // 
            this.sizeDown_lbl.Location = new System.Drawing.Point(12, 38);
            this.sizeDown_lbl.Name = "sizeDown_lbl";
            this.sizeDown_lbl.Size = new System.Drawing.Size(410, 23);
            this.sizeDown_lbl.TabIndex = 2;
            this.sizeDown_lbl.Text = "0MB / 0MB";
            this.sizeDown_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // speed_lbl
            // 
            this.speed_lbl.Location = new System.Drawing.Point(12, 15);
            this.speed_lbl.Name = "speed_lbl";
            this.speed_lbl.Size = new System.Drawing.Size(410, 23);
            this.speed_lbl.TabIndex = 3;
            this.speed_lbl.Text = "0 Mbp/s";
            this.speed_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // VFileUploader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 131);
            this.Controls.Add(this.speed_lbl);
            this.Controls.Add(this.sizeDown_lbl);
            this.Controls.Add(this.percent_lbl);
            this.Controls.Add(this._progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "VFileUploader";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "VFileUploader";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
