/*
 * Background uploader that moves queued media files for one terminal to the server. A timer fires
 * first after 20 seconds and then every 10. On each tick, unless work is in flight, it either
 * reloads up to ten queue rows through QueueDAO or takes the next row from the loaded batch. A row
 * with a file is read from local storage and handed to MediaManager, which reports back through
 * OnComplete or OnError. Those set the row's status and clear _processing so a later tick can
 * continue. OnStatusChange is raised whenever the batch or the current row changes.
 */
using BLUE.Global.Abstract;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// Implements IAsyncVMedia so it can pass itself to MediaManager as the receiver of upload
    /// callbacks.
    /// </summary>
    public class QueueBase : IDisposable, IAsyncVMedia
    {
        #region Members

        /// <summary>
        /// System.Threading.Timer runs its callback on a thread-pool thread, so the fields below
        /// are touched from timer callbacks as well as upload callbacks.
        /// </summary>
        private Timer _timer1;

        /// <summary>
        /// Rows still waiting in the current batch. Null means no batch is loaded, and the next
        /// tick reloads.
        /// </summary>
        private List<MediaQueue> _remQueues;
        /// <summary>
        /// Row being handled now. It is counted in Remaining and tells OnComplete which row
        /// finished.
        /// </summary>
        private MediaQueue _curQueue;
        private MediaManager _mediaManager;
        private int _terminalId;
        /// <summary>
        /// Set from the start of a reload or row until that step ends. For an upload it stays set
        /// until OnComplete, OnError or a failure in UploadByte clears it. Ticks do nothing while
        /// it is true.
        /// </summary>
        private bool _processing;
        private delegate void ProcessNextQueueDelegate();
        /// <summary>
        /// Per-row attempt counts keyed by queue Id. They live on this instance, so they survive
        /// batch reloads.
        /// </summary>
        private Dictionary<long, int> _uploadTries = new Dictionary<long, int>();

        /// <summary>
        /// Tick count of the last upload start. UpdateQueues uses it to call NewSocketPacket once
        /// more than a minute has passed idle.
        /// </summary>
        private long _lastSendTick = DateTime.Now.Ticks;
        public bool _keepLog;

        /// <summary>
        /// These are the total Items to Be Uploaded for Reference purposes.
        /// I use a Different Number for the Actual number remaining.
        /// </summary>
        private int _totalItemsToUpload = 0;
     
        #endregion

        #region Public Methods

        /// <summary>
        /// Bounds of today's allowed window taken from schedule. Both start at MinValue, so the
        /// first reload computes them.
        /// </summary>
        private DateTime startTime = DateTime.MinValue;
        private DateTime endTime = DateTime.MinValue;

        private List<QueueScheduleItem> schedule;

        /// <summary>
        /// Sets up the Media Manager and the Timer that Loads
        /// Queues for Terminal Connector.
        /// </summary>
        /// <param name="iTermId">Terminal Id</param>
        public QueueBase(int iOrgId, int iOffId, int iTermId, bool iKeepLog, List<QueueScheduleItem> iSchedule)
        {
            // In enterprise mode the media manager's connection identity gets the org, office and
            // terminal. Otherwise only a local connection type is set.
            this.schedule = iSchedule;
            _keepLog = iKeepLog;
            _terminalId = iTermId;
            _mediaManager = new MediaManager();
            if (AppSettings.IsEnterprise)
            {
                _mediaManager.ThisAuthBase.ConnType = ConnectionType.Enterprise;
                _mediaManager.ThisAuthBase.TermId = iTermId;
                _mediaManager.ThisAuthBase.ConnMod = ConnectingModule.EnterpriseService;
                _mediaManager.ThisAuthBase.OrgId = iOrgId;
                _mediaManager.ThisAuthBase.OffId = iOffId;
            }
            else
            {
                _mediaManager.ThisAuthBase.ConnType = ConnectionType.Local;
            }

            // First tick after 20 seconds, then every 10 seconds.
            _timer1 = new Timer(_timer1_Tick, null, 20000, 10000);
        }

        public void UpdateQueues()
        {
            _processing = true;
            StatusType downstatus = AppSettings.IsEnterpriseRelayServer ? StatusType.QueueRelayServerInRemote: StatusType.Active;
            System.Exception err = null;
            _lastLockTime = DateTime.Now;
            _curQueue = null;

            // The window is recomputed only after the previous one has ended. The schedule is
            // indexed by DayOfWeek, so Sunday is entry 0 and a seven-entry list is needed.
            if(DateTime.Now > endTime && schedule != null && schedule.Count > 0)
            {
                var w = schedule[(int)DateTime.Now.DayOfWeek];
                this.startTime = DateTime.Now.Date.Add(w.FromTime);
                this.endTime = DateTime.Now.Date;
                // A start later than the end means the window crosses midnight. For example, 22:00
                // to 06:00 runs from today 22:00 to tomorrow 06:00.
                if(w.FromTime > w.EndTime)
                {
                    this.endTime = this.endTime.AddDays(1);
                }
                this.endTime = this.endTime.Add(w.EndTime);
            }
            
            // Non-relay servers, a time inside the window, or having no schedule all pass -1 as
            // the third argument. A relay server outside its window passes 1 instead.
            if(!AppSettings.IsEnterpriseRelayServer || (DateTime.Now >= this.startTime && DateTime.Now < this.endTime) || schedule == null || schedule?.Count == 0)
            {
                _remQueues = QueueDAO.GetByTerId(_terminalId, downstatus, -1, 10, out err);
            }
            else
            {
                _remQueues = QueueDAO.GetByTerId(_terminalId, downstatus, 1, 10, out err);
            }
            
            // The batch is capped at ten rows whatever the query returns.
            if (_remQueues.Count > 10)
            {
                _remQueues.RemoveRange(10, _remQueues.Count - 10);
            }

            // Snapshot of the batch size for reference. Remaining counts down separately.
            _totalItemsToUpload = _remQueues.Count;
            CallOnStatusChange();
            if (_remQueues != null && _remQueues.Count == 0)
            {
                _remQueues = null;
                _processing = false;
                // With nothing to send, a connected manager that has started no upload for over a
                // minute gets NewSocketPacket.
                TimeSpan elapsed = DateTime.Now - new DateTime(_lastSendTick);
                if (_mediaManager != null && _mediaManager.IsConnected && elapsed.TotalMinutes > 1)
                {
                    _mediaManager.NewSocketPacket();
                }
            }
            else if (_remQueues != null && _remQueues.Count > 0)
            {
                ProcessNextQueue();
            }
        }

        private DateTime _lastLockTime = DateTime.MinValue;
        public QueueStatusChange OnStatusChange;
        private void CallOnStatusChange()
        {

            if (OnStatusChange != null)
            {
                OnStatusChange(this);
            }
        }

        /// <summary>
        /// Rows left in the batch plus one for the row in hand. For example, 3 waiting and one
        /// uploading gives 4.
        /// </summary>
        public int Remaining
        {
            get
            {

                int ret = 0;
                // First calculate Historic Remaining Items.
                if (_remQueues != null && _remQueues.Count > 0)
                {
                    ret = _remQueues.Count;
                }

                if (_curQueue != null)
                {
                    ret++;
                }
                return ret;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Takes the head of the list as the current row. Once the list is empty, it resets the
        /// total and nulls the list so the next tick reloads.
        /// </summary>
        private void ProcessNextQueue()
        {
            if (_remQueues != null && _remQueues.Count > 0)
            {
                _curQueue = _remQueues[0];
                _remQueues.RemoveAt(0);
                ProcessCurrentQueue();
            }
            else
            {
                // There are no items remaining; so reset totalItems to Upload to Zero.
                _totalItemsToUpload = 0;
                _remQueues = null;
            }

            CallOnStatusChange();
        }
        private void RemoveCurrentQueue()
        {
            _curQueue = null;
            CallOnStatusChange();
        }

        private void ProcessCurrentQueue()
        {
            _processing = true;
            _lastLockTime = DateTime.Now;
            if (_curQueue != null)
            {
                // Rows with a positive Id and a file name are uploads, and their bytes are read
                // locally first.
                if (_curQueue.Id > 0 && _curQueue.Filename.Length > 0)
                {
                    // QueueFile is A ResourceRequest
                    // We Must Now Upload This File too The Server!
                    byte[] _queueBytes = FileDAO.GetBytesLocal(_curQueue.ResourceType, _curQueue.OrgId, _curQueue.OffId, _curQueue.ProfileId, _curQueue.Filename);
                    // Both counters must stay below 3: Attempts on the row object, and the per-Id
                    // count that survives reloads. For example, the third time the same Id reaches
                    // here, tries becomes 3 and the row is marked Deleted instead of uploaded.
                    _curQueue.Attempts++;
                    int tries;
                    _uploadTries.TryGetValue(_curQueue.Id, out tries);
                    _uploadTries[_curQueue.Id] = ++tries;
                    if (_queueBytes != null && _curQueue.Attempts < 3 && tries < 3)
                    {
                        UploadByte(_curQueue, _queueBytes);
                        // Returns with _processing still true, because the upload callbacks clear
                        // it.
                        return;
                    }
                    else
                    {
                        // This is Bad Because Source File Disappeared.
                        // No Use in Keeping Queue Anymore.
                        _uploadTries.Remove(_curQueue.Id);
                        System.Exception err = null;
                        // The row is dropped from memory even if the status update fails.
                        if (QueueDAO.QueueUpdateStatus(_curQueue.Id, StatusType.Deleted, out err))
                        {
                            _curQueue.Status = StatusType.Deleted;
                        }

                        RemoveCurrentQueue();
                    }
                }
                else if (_curQueue.Id > 0 && !AppSettings.IsEnterpriseRelayServer)
                {
                    //Update status of nested queue items
                    System.Exception err = null;
                    // Rows with an Id but no file name are marked QueueItemsSubQueued, but not on
                    // a relay server.
                    if (QueueDAO.QueueUpdateStatus(_curQueue.Id, StatusType.QueueItemsSubQueued, out err))
                    {
                        _curQueue.Status = StatusType.QueueItemsSubQueued;
                    }

                    RemoveCurrentQueue();
                }
            }

            // Reached for every outcome other than a started upload, so the next tick can proceed.
            _processing = false;
        }

        public void UploadByte(MediaQueue iQueue, byte[] iByte)
        {
            try
            {
                _lastSendTick = DateTime.Now.Ticks;
                // Builds an upload request for the row's resource and queues it with MediaManager,
                // passing this object as the callback target.
                ResourceRequest _resourceReq = new ResourceRequest(iQueue.ResourceType, iQueue.OrgId, iQueue.OffId, iQueue.ProfileId, iQueue.Filename, false, true, false);
                _resourceReq.MediaDir = MediaDirection.Upload;
                //This is where the uploads happen.
                _mediaManager.AddItemToProcess(this, _resourceReq, iByte);
            }
            catch (Exception ex)
            {
                // A failure is logged and _processing is cleared, since no callback will follow.
                LogDAO.Write("QueueBase", "BLUE", ex, EventLogEntryType.Error, true);
                _processing = false;
            }
        }
        /// <summary>
        /// Skipped while _processing is true, so a slow upload only delays later ticks.
        /// </summary>
        private void _timer1_Tick(object iState)
        {
            if (!_processing)
            {
                if (_remQueues == null || _remQueues?.Count == 0)
                {
                    this.UpdateQueues();
                }
                else
                {
                    ProcessNextQueue();
                }
            }
        }

        /// <summary>
        /// Stops the timer before disposing the manager. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_timer1 != null)
            {
                _timer1.Dispose();
                _timer1 = null;
            }
            if (_mediaManager != null)
            {
                _mediaManager.Dispose();
                _mediaManager = null;
            }
        }

        #endregion

        #region Implemented Interfaces

        public void DownloadStarted()
        {
        }

        public void WaitingForDownload()
        {

        }

        public void OnProgress(int iTotal, int iRemaining)
        {
        }

        /// <summary>
        /// With a null payload, this only clears _processing. Otherwise the status defaults to
        /// Received. Unless the relay is bypassed, an enterprise relay server marks
        /// QueueOrgInRemote and a site with a relay marks QueueRelayServerInRemote.
        /// </summary>
        public void OnComplete(ResourceRequest iResourceRequest, byte[] iData)
        {
            if (iData != null)
            {
                Exception err = null;
                StatusType status = StatusType.Received;

                if (AppSettings.ByPassRelayServer == false)
                {
                    if (AppSettings.IsEnterpriseRelayServer)
                    {
                        status = StatusType.QueueOrgInRemote;
                    }
                    else if (AppSettings.HasRelayServer)
                    {
                        status = StatusType.QueueRelayServerInRemote;
                    }
                }

                QueueDAO.QueueUpdateStatus(_curQueue.Id, status, out err);
                // The row finished, so its retry count is dropped.
                _uploadTries.Remove(_curQueue.Id);

                // Update terminal id for Enterprise Queue if Relay Server;
                if (err == null && AppSettings.ByPassRelayServer == false && AppSettings.HasRelayServer && AppSettings.IsEnterpriseRelayServer == false)
                {
                    // When the row went to a relay, it is reassigned to the relay server's
                    // terminal Id, but only if the status update succeeded.
                    QueueDAO.UpdateTerminalId(_curQueue.Id, AppSettings.RelayServerTermId, out err);
                }
            }

            // _curQueue stays set; the next tick either replaces it or a reload clears it.
            _processing = false;
        }

        /// <summary>
        /// Logs only when _keepLog is on. The row's status is left unchanged here, and its
        /// _uploadTries entry is kept.
        /// </summary>
        public void OnError(Exception iException)
        {
            if (_keepLog)
            {
                LogDAO.Write("ImageRelayer", "BLUE", iException, EventLogEntryType.Error, true);
            }

            _processing = false;
        }

        #endregion
    }

}
