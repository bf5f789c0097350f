/*
 * Downloads a queued list of map tiles over HTTP into local files, running up to four requests at
 * once, and lets callers block until a given tile has finished. QueueTileList takes over the
 * caller's list and builds a fresh HttpClient and cancellation source with the given credentials.
 * It then marks every entry Pending and starts DownloadTilesAsync without awaiting it. That loop
 * skips tiles whose file already exists, starts DownloadTileAsync for the rest, and refills free
 * slots as tasks finish. Each entry's mState is the shared state: download tasks write it and
 * WaitTileDownload polls it from the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Media;
using Android.Util;
using static WelvaZo.Core.OnlineRasterOverlay;

namespace WelvaZo.Core
{
	public class TileDownloader
	{
        /// <summary>
        /// Caps the number of DownloadTileAsync tasks that DownloadTilesAsync keeps in flight, and
        /// sizes its task list.
        /// </summary>
        private const int MaxSimultaneousDownloads = 4;

        /// <summary>
        /// Entries start as Unknown, become Pending when queued and Active when their request
        /// starts, and end as Completed, Failed or Canceled.
        /// </summary>
        public enum DownloadState { Unknown, Pending, Active, Failed, Completed, Canceled };

        public const int DefaultRequestTimeoutMS = 30000;
        /// <summary>
        /// Zero retries still means one attempt, because DownloadTileAsync starts with mRetries + 1
        /// attempts.
        /// </summary>
        public const int DefaultRequestRetrys = 0;

        private OnlineRasterOverlay mLayer;
        private string mBaseURL;
        private int mTimeoutMS;
        private int mRetries;
        private string mUserName;
        private string mPassword;

        /// <summary>
        /// Holds one tile's request and outcome; a background download task writes mState and
        /// mDownloadError while WaitTileDownload reads them from another thread.
        /// </summary>
        public class TileDownloadInfo
        {
            public OnlineRasterOverlay.TileID mTileID;
            public string mURL;
            public string mFilename;
            public DownloadState mState;
            public bool mIsNoDataTile;
            /// <summary>
            /// Stays empty unless the server answers with a status other than OK, or the request
            /// throws something other than TaskCanceledException.
            /// </summary>
            public string mDownloadError;

            public TileDownloadInfo(OnlineRasterOverlay.TileID aTileID, string aURL, string aFilename)
            {
                mTileID = aTileID;
                mURL = aURL;
                mFilename = aFilename;
                mState = DownloadState.Unknown;
                mIsNoDataTile = false;
                mDownloadError = "";
            }

            public void MarkAsNoDataTile()
            {
                mIsNoDataTile = true;
            }
        }

        public class TileDownloadInfoList : ListEx<TileDownloadInfo>
        {

            public TileDownloadInfoList()
            {
            }

            public TileDownloadInfoList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        private TileDownloadInfoList mTileDownloadInfoList;
        private HttpClient mClient;
        private CancellationTokenSource mCTS;
        private bool mDownloadInProgress;

        /// <summary>
        /// No HttpClient or cancellation source exists until the first QueueTileList call creates
        /// them.
        /// </summary>
        public TileDownloader(OnlineRasterOverlay aLayer)
        {
            mLayer = aLayer;
            mBaseURL = "";
            mTimeoutMS = TileDownloader.DefaultRequestTimeoutMS;
            mRetries = TileDownloader.DefaultRequestRetrys;
            mUserName = "";
            mPassword = "";

            mTileDownloadInfoList = new TileDownloadInfoList();

            mClient = null;
            mCTS = null;
            mDownloadInProgress = false;
        }

        public void SetBaseURL(string aURL)
        {
            mBaseURL = aURL;
        }

        /// <summary>
        /// The value is only read by CreateClient, so a change takes effect at the next
        /// QueueTileList.
        /// </summary>
        public void SetTimeoutMS(int aTimeout)
        {
            exc.Assert(aTimeout > 0);
            mTimeoutMS = aTimeout;
        }

        public void SetRetries(int aRetries)
        {
            exc.Assert(aRetries >= 0);
            mRetries = aRetries;
        }

        /// <summary>
        /// Returns false without queuing anything while a batch is still running. The given list
        /// object becomes the active list, and the states of its entries are overwritten.
        /// </summary>
        public bool QueueTileList(TileDownloader.TileDownloadInfoList aTileDownloadInfoList, string aUserName, string aPassword)
        {
            if (mDownloadInProgress)
            {
                exc.Assert(false);
                return false;
            }
            else // We don't want two downloads running at once
            {
                mTileDownloadInfoList = aTileDownloadInfoList;
                mUserName = aUserName;
                mPassword = aPassword;

                // Must follow the credential assignments, because CreateClient reads them. It also
                // replaces mCTS, so a cancellation of an earlier batch does not carry over.
                CreateClient();

                // Update downloads from completed to pending
                foreach (TileDownloadInfo lInfo in mTileDownloadInfoList)
                {
                    lInfo.mState = DownloadState.Pending;
                }
                // Not awaited. The async method runs synchronously up to its first await, so
                // mDownloadInProgress is already true when this method returns true.
                DownloadTilesAsync();

                return true;
            }
        }

        /// <summary>
        /// Replaces the whole active list with a one-entry list, so WaitTileDownload can no longer
        /// find tiles from an earlier batch.
        /// </summary>
        public bool QueueTile(TileDownloader.TileDownloadInfo aTileDownloadInfo, string aUserName, string aPassword)
        {
            TileDownloadInfoList vNewList = new TileDownloadInfoList();
            vNewList.Add(aTileDownloadInfo);
            return QueueTileList(vNewList, aUserName, aPassword);
        }

        /// <summary>
        /// Returns null at once if the tile is not in the active list. Otherwise it blocks the
        /// calling thread, checking every 200 ms, until the state leaves Unknown, Pending or
        /// Active.
        /// </summary>
        public TileDownloadInfo WaitTileDownload(TileID aTileID)
        {
            TileDownloadInfo vTileDownloadInfo = GetTileDownloadInfo(aTileID);
            if (vTileDownloadInfo != null)
            {
                bool lWait = true;
                while (lWait)
                {
                    switch (vTileDownloadInfo.mState)
                    {
                        case DownloadState.Unknown:
                        case DownloadState.Pending:
                        case DownloadState.Active:
                            lWait = true;
                            break;

                        default:
                            lWait = false;
                            break;
                    }

                    if (lWait)
                    {
                        Thread.Sleep(200);
                    }
                }

                // Copies this tile's error to the layer only when the layer has none yet, so the
                // first reported error is kept.
                if (vTileDownloadInfo.mState != DownloadState.Completed &&
                        !String.IsNullOrEmpty(vTileDownloadInfo.mDownloadError) &&
                        String.IsNullOrEmpty(mLayer.GetLastDownloadError()))
                {
                    mLayer.SetLastDownloadError(vTileDownloadInfo.mDownloadError);
                }
            }

            return vTileDownloadInfo;
        }

        /// <summary>
        /// Signals the single token shared by every request in the current batch. The loop in
        /// DownloadTilesAsync still starts any tiles it has not reached, using the same token.
        /// </summary>
        public void CancelPendingDownloads()
        {
            if (mCTS != null)
            {
                mCTS.Cancel();
            }
        }

        /// <summary>
        /// Disposes any previous client and token source before creating new ones. The credentials
        /// travel with the handler, not as headers.
        /// </summary>
        private void CreateClient()
        {
            if (mClient != null)
            {
                mClient.Dispose();
                mClient = null;
            }

            HttpClientHandler handler = new HttpClientHandler();
            handler.Credentials = new NetworkCredential(mUserName, mPassword);
            mClient = new HttpClient(handler);
            mClient.DefaultRequestHeaders.Accept.Clear();

            string lUserAgent = WebUtils.GetInternetSessionAgent();

            if (!mClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", lUserAgent))
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Failed to add User-Agent");
            }

            if (!String.IsNullOrEmpty(mBaseURL))
            {
                mClient.BaseAddress = new System.Uri(mBaseURL);
            }

            mClient.Timeout = WebUtils.MillisecondToRequestTimeout(mTimeoutMS);

            if (mCTS != null)
            {
                mCTS.Dispose();
                mCTS = null;
            }

            mCTS = new CancellationTokenSource();
        }

        /// <summary>
        /// With ten tiles and no files on disk, four tasks start at once. Each time one finishes,
        /// the next tile is started, until the index passes the end and no tasks remain.
        /// </summary>
        private async void DownloadTilesAsync()
        {
            mDownloadInProgress = true;

            Stopwatch downloadTimer = new Stopwatch();
            downloadTimer.Start();

            int lNextTileIdx = 0;

            List<Task<bool>> downloadTasks = new List<Task<bool>>(MaxSimultaneousDownloads);

            do
            {
                while(downloadTasks.Count < MaxSimultaneousDownloads &&
                    lNextTileIdx < mTileDownloadInfoList.Count)
                {
                    TileDownloadInfo lTileDownloadInfo = mTileDownloadInfoList[lNextTileIdx++];

                    // A tile whose file already exists is marked Completed without a request and
                    // does not take a slot, so the loop keeps filling.
                    if(FileSysUtils.FileExists(lTileDownloadInfo.mFilename))
                    {
                        lTileDownloadInfo.mState = DownloadState.Completed;
                    }
                    else
                    {
                        downloadTasks.Add(DownloadTileAsync(lTileDownloadInfo));
                    }
                }

                if(downloadTasks.Count > 0)
                {
                    // Removing the finished task frees a slot for the next pass. Reading Result
                    // does not block because the task has already completed.
                    Task<bool> finishedTask = await Task.WhenAny(downloadTasks);
                    downloadTasks.Remove(finishedTask);

                    bool downloadSuccessful = finishedTask.Result;
                }
            } while (downloadTasks.Count > 0 || lNextTileIdx < mTileDownloadInfoList.Count);

            downloadTimer.Stop();

            // Cleared only after every task has settled, which allows the next QueueTileList call.
            mDownloadInProgress = false;
        }

        /// <summary>
        /// Linear search that returns the first entry whose TileID is Equal to the argument.
        /// </summary>
        private TileDownloadInfo GetTileDownloadInfo(TileID aTileID)
        {
            foreach (TileDownloadInfo lInfo in mTileDownloadInfoList)
            {
                if (lInfo.mTileID.Equals(aTileID))
                {
                    return lInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when the server answered at all, whether the tile was saved or marked
        /// Failed. It returns false on cancellation or on a thrown error.
        /// </summary>
        private async Task<bool> DownloadTileAsync(TileDownloadInfo aTileDownloadInfo)
        {
            aTileDownloadInfo.mState = DownloadState.Active;

            string baseErrStr = String.Format(Localization.GetString("core_fmt_tile_download_base_error"), 
                mLayer.GetDescription(), 
                WebUtils.ScrubURL(aTileDownloadInfo.mURL));

            // Post-decrement check: with mRetries = 2, attemptsLeft starts at 3, so the loop runs
            // up to three times.
            int attemptsLeft = mRetries + 1;
            while (attemptsLeft-- > 0)
            {
                try
                {
                    HttpResponseMessage response = await mClient.GetAsync(aTileDownloadInfo.mURL, mCTS.Token);
                    // Any status other than 200, including other 2xx codes, fails the tile at once
                    // with the status name appended, and is not retried.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        aTileDownloadInfo.mDownloadError = baseErrStr + response.StatusCode.ToString();
                        aTileDownloadInfo.mState = DownloadState.Failed;
                        return true;
                    }
                    else
                    {
                        // Creates the tile's folder if needed. FileMode.Create overwrites any
                        // partial file left by an earlier attempt.
                        FileSysUtils.CreateDirectory(FileSysUtils.GetFilePath(aTileDownloadInfo.mFilename));

                        using (var stream = new FileStream(aTileDownloadInfo.mFilename, FileMode.Create, FileAccess.Write))
                        {
                            await response.Content.CopyToAsync(stream);
                        }

                        aTileDownloadInfo.mState = DownloadState.Completed;
                        return true;
                    }
                }
                catch (TaskCanceledException)
                {
                    // HttpClient raises this both on its own timeout and on token cancellation,
                    // but only a timeout with attempts remaining is retried. With mRetries = 0,
                    // attemptsLeft is already 0 here, so the first timeout marks the tile
                    // Canceled.
                    if(mCTS.IsCancellationRequested || attemptsLeft <= 0)
                    {
                        aTileDownloadInfo.mState = DownloadState.Canceled;
                        return false;
                    }

                    Console.WriteLine("Retry tile download");
                }
                catch (Exception e)
                {
                    // Errors other than cancellation fail the tile immediately, with no retry.
                    aTileDownloadInfo.mDownloadError = baseErrStr + e.Message;
                    aTileDownloadInfo.mState = DownloadState.Failed;
                    return false;
                }
            }

            aTileDownloadInfo.mState = DownloadState.Failed;
            return false;
        }
    }
}
