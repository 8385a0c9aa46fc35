/*
 * Runs media downloads and uploads for ResourceRequest objects and reports each result to the
 * request's Sender, or to the base class's Transfer* members when no Sender is set. Each request
 * is sent through GenericWebApi as an encrypted, pipe-joined parameter string. Uploads wait in
 * itemsToProcess while curObjObj holds the item in flight, and new uploads start at once only when
 * curObjObj is null. Downloads given to AddItemToProcess bypass the queue and run on a thread-pool
 * thread. The completion and error handlers call RemoveCurrentObjObj, which pulls the next queued
 * item, so each finished transfer moves the queue on.
 */
using BLUE.Global.Abstract;
using System;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.Threading;

namespace BLUE.Global.DAO
{
    public class MediaManager : SocketBase
    {
        /// <summary>
        /// Used only to pick a delay of 0 to 24 ms (Next(25) excludes 25) before a download is
        /// handed to the thread pool.
        /// </summary>
        Random xRnd = new Random();
        public object Tag;

        /// <summary>
        /// Points the base socket at the relay server from AppSettings and marks it as a media
        /// socket.
        /// </summary>
        public MediaManager()
            : base(AppSettings.RelayServerIP, AppSettings.RelayServerPort)
        {
            _isMediaSocket = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the relay address and media flag are
        /// set before the buffer size is overridden.
        /// </summary>
        public MediaManager(int iInitBuffSize)
            : this()
        {
            this.InitialBuffSize = iInitBuffSize;
        }

        private void PrintItems()
        {
            if (itemsToProcess != null)
            {
                string xOutput = "";

                itemsToProcess.ForEach(delegate (ObjObj x)
                {
                    xOutput += (x.Obj1 as ResourceRequest).Filename + "\n";
                });
            }
        }

        /// <summary>
        /// The item in flight; null means idle. Obj1 holds the ResourceRequest, Obj2 the upload
        /// bytes, and Int1 counts how many times ProcessCurrentObjObj has started it.
        /// </summary>
        private ObjObj curObjObj = null;
        /// <summary>
        /// Created lazily; index 0 is always the next item ProcessNextObjObj takes.
        /// </summary>
        private List<ObjObj> itemsToProcess;
        /// <summary>
        /// Appends in list order whatever each request's direction or priority, and starts
        /// processing only when nothing is in flight.
        /// </summary>
        public void AddListOfItemsToProcess(List<ResourceRequest> iResReqList)
        {
            if (itemsToProcess == null)
            {
                itemsToProcess = new List<ObjObj>();
            }

            foreach (ResourceRequest x in iResReqList)
            {
                itemsToProcess.Add(new ObjObj(x));
            }

            if (curObjObj == null)
            {
                ProcessNextObjObj();
            }
        }



        public void AddItemToProcess(ResourceRequest iResourceRequest)
        {
            // Reuses the request's own Sender, so the assignment in the three-argument overload
            // writes the same value back.
            AddItemToProcess(iResourceRequest.Sender, iResourceRequest, null);
        }

        public void AddItemToProcess(IAsyncVMedia iSender, ResourceRequest iResourceRequest)
        {
            AddItemToProcess(iSender, iResourceRequest, null);
        }

        public void AddItemToProcess(IAsyncVMedia iSender, ResourceRequest iResourceRequest, byte[] iBytes)
        {
            // Only Download and Upload are handled; a request with any other MediaDir gets its
            // Sender set and nothing more.
            iResourceRequest.Sender = iSender;
            if (iResourceRequest.MediaDir == MediaDirection.Download)
            {
                // Called on the caller's thread, so the sender hears of the start before the pool
                // thread runs.
                iResourceRequest.Sender.DownloadStarted();

                //Sleep a bit before using a new thread
                Thread.Sleep(xRnd.Next(25));
                // WaitCallback passes an object, which selects the GetByBytesAsync(object)
                // overload; curObjObj and the queue are left untouched.
                ThreadPool.QueueUserWorkItem(new WaitCallback(GetByBytesAsync), iResourceRequest);
            }
            else if (iResourceRequest.MediaDir == MediaDirection.Upload)
            {
                if (itemsToProcess == null)
                {
                    itemsToProcess = new List<ObjObj>();
                }

                ObjObj xObjObj = new ObjObj(iResourceRequest, iBytes);

                // A High item goes to index 0, ahead of earlier High items too: with [A,B] queued,
                // adding High C then High D gives [D,C,A,B].
                if (iResourceRequest.Priority == PriorityTypes.High)
                {
                    itemsToProcess.Insert(0, xObjObj);
                }
                else
                {
                    itemsToProcess.Add(xObjObj);
                }

                // When idle, ProcessNextObjObj takes index 0, which is this item only if it was
                // High or the queue was empty; otherwise the sender is told it is waiting.
                if (curObjObj == null)
                {
                    ProcessNextObjObj();
                }
                else
                {
                    iSender.WaitingForDownload();
                }
            }
        }

        /// <summary>
        /// Matches by reference, and only items still queued; the one in curObjObj is not in the
        /// list. An item already at index 0 is left in place.
        /// </summary>
        public void MakeHighPriority(ResourceRequest iResourceRequest)
        {
            if (itemsToProcess != null)
            {
                foreach (ObjObj item in itemsToProcess)
                {
                    ResourceRequest temp = item.Obj1 as ResourceRequest;
                    if (temp != null && temp == iResourceRequest && itemsToProcess.IndexOf(item) > 0)
                    {
                        itemsToProcess.Remove(item);
                        itemsToProcess.Insert(0, item);
                        // Leaving the loop right after changing the list keeps the foreach from
                        // resuming over a modified List, which would throw
                        // InvalidOperationException.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first queued item that is the same reference; the break plays the same role
        /// as in MakeHighPriority. The item in flight is not affected.
        /// </summary>
        public void RemoveItemFromProcess(ResourceRequest iResourceRequest)
        {
            if (itemsToProcess != null)
            {
                foreach (ObjObj item in itemsToProcess)
                {
                    ResourceRequest temp = item.Obj1 as ResourceRequest;
                    if (temp != null && temp == iResourceRequest)
                    {
                        itemsToProcess.Remove(item);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// On an empty or missing queue curObjObj keeps its value, which after RemoveCurrentObjObj
        /// is null, so the manager goes idle.
        /// </summary>
        private void ProcessNextObjObj()
        {
            if (itemsToProcess != null && itemsToProcess.Count > 0)
            {
                curObjObj = itemsToProcess[0];
                itemsToProcess.RemoveAt(0);
                ProcessCurrentObjObj();
            }
        }

        /// <summary>
        /// Int1 starts at 0 and becomes 1 on the first run; a second run for the same item sees
        /// Int1 &gt; 0, reports "Error Downloading" and drops it, so each item gets one attempt.
        /// </summary>
        private void ProcessCurrentObjObj()
        {
            if (curObjObj != null)
            {
                ResourceRequest xRR = (ResourceRequest)curObjObj.Obj1;
                if (curObjObj.Int1 > 0)
                {
                    xRR.Sender.OnError(new Exception("Error Downloading"));
                    RemoveCurrentObjObj();
                    return;

                }
                curObjObj.Int1++;
                if (xRR.MediaDir == MediaDirection.Download)
                {
                    xRR.Sender.DownloadStarted();
                    GetByBytesAsync((ResourceRequest)curObjObj.Obj1);
                }
                else if (xRR.MediaDir == MediaDirection.Upload)
                {
                    // The upload bytes travel in Obj2 from the moment the item was queued.
                    SendBytesAsync((byte[])curObjObj.Obj2, (ResourceRequest)curObjObj.Obj1);
                }
            }
            else
            {
                ProcessNextObjObj();
            }
        }

        /// <summary>
        /// Clearing before pulling the next item leaves the manager idle when the queue is empty,
        /// so the next upload added starts immediately.
        /// </summary>
        private void RemoveCurrentObjObj()
        {
            curObjObj = null;
            ProcessNextObjObj();
        }

        /// <summary>
        /// Also copies the org and office ids into the base's ThisAuthBase, and replaces curObjObj
        /// with the new request without queueing it.
        /// </summary>
        public void GetByBytesAsync(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, bool iThumbnail, bool iSaveReturn)
        {
            ResourceRequest xResReq = new ResourceRequest
            {
                ResType = iResourceType,
                OrgId = iOrgId,
                OffId = iOffId,
                ProfileId = iProfileId,
                Filename = iFilename,
                Thumbnail = iThumbnail,
                SaveReturn = iSaveReturn
            };

            base.ThisAuthBase.OrgId = iOrgId;
            base.ThisAuthBase.OffId = iOffId;

            curObjObj = new ObjObj(xResReq, null);
            GetByBytesAsync((ResourceRequest)curObjObj.Obj1);
        }

        /// <summary>
        /// Sets the shared MediaDir and _responded, so the socket overrides see a download. A blank
        /// filename returns without any callback to the sender, and every exception is swallowed.
        /// </summary>
        public void GetByBytesAsync(object iResourceRequest)
        {
            try
            {
                ResourceRequest xResReq = (ResourceRequest)iResourceRequest;
                MediaDir = MediaDirection.Download;
                _responded = false;

                if (string.IsNullOrWhiteSpace(xResReq.Filename))
                    return;

                // With ResType 2, OrgId 10, OffId 4, ProfileId 7, file a.jpg and Thumbnail true,
                // the text encrypted is 2|10|4|7|a.jpg|1.
                string xEncryptString = GenericAbstract.EncryptUrlSafe(((short)xResReq.ResType) + "|" + xResReq.OrgId + "|" + xResReq.OffId + "|" + xResReq.ProfileId + "|" + xResReq.Filename + "|" + (xResReq.Thumbnail == true ? "1" : "0"));
                Exception exception;
                // The request is the user state, which is how the progress and completion handlers
                // find its Sender.
                GenericWebApi.SendWebApiRequest(OnDownloadDataCompleted, OnDownloadProgressChanged, xResReq, "DAO", "Download", MethodType.Get, out exception, xEncryptString);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets curObjObj first because the core SendBytesAsync reads the request from curObjObj.
        /// </summary>
        public bool SendBytesAsync(ResourceRequest iResReq, byte[] iBytes)
        {
            curObjObj = new ObjObj(iResReq, iBytes);
            return SendBytesAsync(iBytes, (ResourceRequest)curObjObj.Obj1);
        }

        public bool SendBytesAsync(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, bool iThumbnail, bool iSaveReturn, byte[] iBytes, bool iForceName)
        {
            ResourceRequest xResReq = new ResourceRequest
            {
                ResType = iResourceType,
                OrgId = iOrgId,
                OffId = iOffId,
                ProfileId = iProfileId,
                Filename = iFilename,
                Thumbnail = iThumbnail,
                SaveReturn = iSaveReturn,
                ForceName = iForceName
            };

            curObjObj = new ObjObj(xResReq, iBytes);
            return SendBytesAsync(iBytes, (ResourceRequest)curObjObj.Obj1);
        }

        /// <summary>
        /// The request sent is curObjObj.Obj1, not iResourceRequest, so curObjObj must be set
        /// beforehand; a null one throws inside the try and the method returns false.
        /// </summary>
        public bool SendBytesAsync(byte[] iBytes, ResourceRequest iResourceRequest)
        {
            try
            {
                ResourceRequest xResReq = (ResourceRequest)curObjObj.Obj1;

                MediaDir = MediaDirection.Upload;
                _responded = false;
                _dataToSend = iBytes;

                // The last field is ForceName as 1/0 where downloads send Thumbnail, and this path
                // never encodes Thumbnail.
                string xEncryptString = GenericAbstract.EncryptUrlSafe(((short)xResReq.ResType) + "|" + xResReq.OrgId + "|" + xResReq.OffId + "|" + xResReq.ProfileId + "|" + xResReq.Filename + "|" + (xResReq.ForceName == true ? "1" : "0"));
                Exception exception;
                GenericWebApi.SendWebApiRequest(OnUploadDataCompleted, xResReq, "DAO", "Upload", MethodType.Post, iBytes, out exception, xEncryptString);
                // The item is cleared as soon as the request is issued, so the next queued upload
                // starts without waiting for OnUploadDataCompleted; true means only that the
                // request was issued.
                RemoveCurrentObjObj();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void OnUploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            try
            {
                // Appends one line to a per-day, per-terminal log under the working directory's
                // log folder; any failure to write it is ignored.
                using (var xStreamWriter = new System.IO.StreamWriter(Environment.CurrentDirectory + "\\log\\webapi_" + AppSettings.Terminal.Id + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", true))
                {
                    xStreamWriter.WriteLine("Media Upload | " + (e.Error != null ? e.Error.ToString() : "") + " | " + (e.Result != null ? e.Result.Length.ToString() : "") + " | " + DateTime.Now);
                }
            }
            catch (Exception) { }

            if (e.Error == null)
            {
                // This handler does not advance the queue; SendBytesAsync already did.
                ResourceRequest xResReq = (ResourceRequest)e.UserState;

                if (xResReq.MediaDir == MediaDirection.Upload)                
                    _dataToSend = null;

                if (xResReq.Sender != null)
                {
                    xResReq.Sender.OnComplete(xResReq, e.Result);
                }
                else
                {
                    TransferComplete(e.Result);
                }
            }
            else
            {
                try
                {
                    // An ExpectationFailed response clears the shared token and marks it expired.
                    // As for downloads, the null-conditionals cover a WebException that carries no
                    // response (the server could not be reached), so the sender still hears of it.
                    if (((HttpWebResponse)((WebException)e.Error)?.Response)?.StatusCode == HttpStatusCode.ExpectationFailed)
                    {
                        GenericAbstract.Token = "";
                        GenericAbstract.TokenIsExpired = true;
                    }

                    // With no user state, nobody is told of the error.
                    ResourceRequest xResReq = (ResourceRequest)e.UserState;
                    if (xResReq != null)
                    {
                        if (xResReq.Sender != null)
                        {
                            xResReq.Sender.OnError(e.Error);
                        }
                        else
                        {
                            TransferError(e.Error);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Until _responded is set, each receive asks for 5 bytes; after that it uses the initial
        /// buffer size. Each new transfer here resets _responded to false.
        /// </summary>
        protected override void BeginRecieveNew(SocketPacket iSocketPacket)
        {
            if (_responded)
            {
                _recRx = _initBuffSize;
            }
            else
            {
                _recRx = 5;
            }
            base.BeginRecieveNew(iSocketPacket);
        }

        /// <summary>
        /// Remaining is total minus received: 400 of 1000 bytes gives OnProgress(400, 600).
        /// WebClient reports a total of -1 when the length is unknown, which makes remaining -401.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                ResourceRequest xResReq = (ResourceRequest)e.UserState;
                if (xResReq.Sender != null)
                {
                    xResReq.Sender.OnProgress((int)e.BytesReceived, (int)(e.TotalBytesToReceive - e.BytesReceived));
                }
                else
                {
                    // Calls the base implementation directly, skipping this class's override,
                    // which would route by curObjObj instead of the request in user state.
                    base.OnTransferProgress((int)e.BytesReceived, (int)(e.TotalBytesToReceive - e.BytesReceived));
                }
            }
            else
            {
                TransferProgress((int)e.BytesReceived, (int)(e.TotalBytesToReceive - e.BytesReceived));
            }
        }

        /// <summary>
        /// Socket-side progress is tied to whichever item is current, not to a request passed in.
        /// </summary>
        protected override void OnTransferProgress(int iTotal, int iRemaining)
        {
            if (curObjObj != null)
            {
                ResourceRequest xResReq = (ResourceRequest)curObjObj.Obj1;
                if (xResReq.Sender != null)
                {
                    xResReq.Sender.OnProgress(iTotal, iRemaining);
                }
                else
                {
                    base.OnTransferProgress(iTotal, iRemaining);
                }
            }
            else
            {
                TransferProgress(iTotal, iRemaining);
            }
        }

        /// <summary>
        /// Runs for downloads from both the thread-pool path and the queue path; the request comes
        /// from the user state, not from curObjObj.
        /// </summary>
        private void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                using (var xStreamWriter = new System.IO.StreamWriter(Environment.CurrentDirectory + "\\log\\webapi_" + AppSettings.Terminal.Id + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", true))
                {
                    xStreamWriter.WriteLine("Media Download | " + (e.Error != null ? e.Error.ToString() : "") + " | " + (e.Result != null ? e.Result.Length.ToString() : "") + " | " + DateTime.Now);
                }
            }
            catch (Exception) { }

            try
            {
                ResourceRequest xResReq = (ResourceRequest)e.UserState;
                if (e.Error == null)
                {
                    // Saves locally only when SaveReturn is set and the body is non-empty; the
                    // sender is notified either way.
                    if (xResReq.MediaDir == MediaDirection.Download && e.Result != null && e.Result.Length > 0 && xResReq.SaveReturn)
                    {
                        FileDAO.SaveImageBytesLocal(xResReq.ResType, xResReq.OrgId, xResReq.OffId, xResReq.ProfileId, xResReq.Filename, xResReq.Thumbnail, e.Result, xResReq.ForceName);
                    }

                    if (xResReq.Sender != null)
                    {
                        xResReq.Sender.OnComplete(xResReq, e.Result);
                    }
                    else
                    {
                        TransferComplete(e.Result);
                    }
                }
                else
                {
                    if (((HttpWebResponse)((WebException)e.Error)?.Response)?.StatusCode == HttpStatusCode.ExpectationFailed)
                    {
                        GenericAbstract.Token = "";
                        GenericAbstract.TokenIsExpired = true;
                    }

                    if (xResReq != null)
                    {
                        if (xResReq.Sender != null)
                        {
                            xResReq.Sender.OnError(e.Error);
                        }
                        else
                        {
                            TransferError(e.Error);
                        }
                    }
                }
            }
            finally
            {
                // Disposes the web client that raised the event once its result has been handled.
                if (sender is CookieAwareWebClient && sender != null)
                {
                    (sender as Component)?.Dispose();
                }
                // Clearing the current item starts the next queued item.
                RemoveCurrentObjObj();
            }
        }

        /// <summary>
        /// Reads the request from curObjObj, so a socket transfer must have a current item; a null
        /// one throws a NullReferenceException here.
        /// </summary>
        protected override void OnTransferComplete(byte[] iData)
        {
            ResourceRequest xResReq = (ResourceRequest)curObjObj.Obj1;

            if (xResReq.MediaDir == MediaDirection.Download)
            {
                if (iData != null && iData.Length > 0 && xResReq.SaveReturn)
                {
                    FileDAO.SaveImageBytesLocal(xResReq.ResType, xResReq.OrgId, xResReq.OffId, xResReq.ProfileId, xResReq.Filename, xResReq.Thumbnail, iData, xResReq.ForceName);
                }
            }
            else if (xResReq.MediaDir == MediaDirection.Upload)
            {
                _dataToSend = null;
            }

            if (xResReq.Sender != null)
            {
                xResReq.Sender.OnComplete(xResReq, iData);
            }
            else
            {
                TransferComplete(iData);
            }
            // Advances only after the sender has been notified, so it sees its own result before
            // the next item starts.
            RemoveCurrentObjObj();
        }

        protected override void OnTransferError(Exception iErr)
        {
            try
            {
                // While nothing is current but items are queued, each pass pulls the next item; an
                // upload clears itself at once, so the loop can run more than once. The item it
                // settles on receives the error.
                while (curObjObj == null && itemsToProcess != null && itemsToProcess.Count > 0)
                {
                    RemoveCurrentObjObj();
                }
                // This return still runs the finally block, so RemoveCurrentObjObj is called.
                if (curObjObj == null)
                    return;
                ResourceRequest xResReq = (ResourceRequest)curObjObj.Obj1;
                if (xResReq != null)
                {
                    if (xResReq.Sender != null)
                    {
                        xResReq.Sender.OnError(iErr);
                    }
                    else
                    {
                        TransferError(iErr);
                    }
                }
            }
            finally
            {
                try
                {
                    // Runs on every path, so the errored item is dropped and the next queued one
                    // starts; exceptions from starting it are swallowed.
                    RemoveCurrentObjObj();
                }
                catch { }
            }
        }
    }
}
