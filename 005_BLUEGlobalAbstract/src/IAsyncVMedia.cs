/*
 * Callbacks through which an asynchronous resource download reports its start, waiting, progress,
 * received bytes or failure.
 */
using System;

namespace BLUE.Global.Abstract
{
    public interface IAsyncVMedia
    {
        void DownloadStarted();
        void WaitingForDownload();
        void OnProgress(int iTotal, int iRemaining);
        void OnComplete(ResourceRequest iResourceRequest, byte[] iData);
        void OnError(Exception iException);
    }
}
