/*
 * Runs the endless background upload loop. It takes its interval in minutes from the server, then
 * uploads the calls left in the local store by an earlier run. If that upload fails, the calls
 * move into the shared pending list, so the store is cleared either way. After that it flushes
 * once per interval, forever.
 */
using ApiClient;
using ApiCallModels;
using LocalStorage;
using RecordFlushing;
using Shared;
using System;
using System.Collections.Generic;

namespace Synchronization
{
    internal class SyncWorker
    {
        public static void Run()
        {
            // Kept when the server returns zero or less, or when the request throws before the
            // value is replaced.
            int intervalMinutes = 30;

            CallInfoFlusher flusher = new CallInfoFlusher();
            try
            {
                var serverInterval = new ApiReporter().GetIntervalMinutes();
                if (serverInterval > 0)
                {
                    intervalMinutes = serverInterval;
                }

                // 获取未上传的列表
                var store = new CallInfoStore();
                List<ApiCallInfo> pendingList = store.Load();
                if (pendingList.Count > 0)
                {
                    var sent = flusher.TrySend(pendingList);
                    if (sent)
                    {
                        store.Clear();
                    }
                    else
                    {
                        // 上传失败,添加到API列表缓存中
                        lock (SharedState.SyncRoot)
                        {
                            SharedState.PendingCalls.AddRange(pendingList);
                        }
                        // They are pending now, and sent or saved from there, so the file must not
                        // bring them back at the next start.
                        store.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
            }

            while (true)
            {
                // With the default 30 minutes this sleeps 1,800,000 ms, and the first flush comes
                // only after one full interval.
                System.Threading.Thread.Sleep(60000 * intervalMinutes); //ms

                // A flush that throws is caught here, so the loop still runs at the next interval.
                try
                {
                    flusher.Flush(false);
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
