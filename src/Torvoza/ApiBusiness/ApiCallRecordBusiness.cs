/*
 * Records API calls in memory, starts a background worker thread whenever none is alive, and sends
 * whatever is left when the caller shuts down. AddRecored merges each call into
 * SharedState.PendingCalls under SyncRoot, and AddRecoredAsync runs the same work off the caller's
 * thread. DisposedBefore waits for a running flush, stops the worker, sends the remaining records
 * directly, and saves them to local storage if sending fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiCallModels;
using Shared;
using System.Threading;
using ApiClient;
using RecordFlushing;
using LocalStorage;

namespace Torvoza.ApiBusiness
{
    /// <summary>
    /// 接口调用记录业务类
    /// </summary>
    public static class ApiCallRecordBusiness
    {
        private static Thread recordThread;

        /// <summary>
        /// 添加接口调用记录，包含数组（[0]客户系统表示,[1]卖家系统表示,[2]平台系统表示,[3]接口名,[4]客户系统服务器所在操作系统版本）
        /// </summary>
        /// <param name="listRecored">接口调用记录</param>
        public static void AddRecored(List<string> listRecored)
        {
            // The list needs at least five non-null entries; a shorter list or a null entry
            // throws, and the catch drops the call without recording it.
            try
            {
                ApiCallInfo info = new ApiCallInfo();
                //客户系统表示
                info.CustomerName = listRecored[0].Trim();

                //卖家系统表示
                info.SellerName = listRecored[1].Trim();

                //平台系统表示
                info.PlatformName = listRecored[2].Trim();

                //接口名
                info.ApiName = listRecored[3].Trim();

                //客户系统服务器所在操作系统版本
                info.SystemVersion = listRecored[4].Trim();

                info.SetCallTime(DateTime.Now);
                info.CallApiCount = 1;

                lock (SharedState.SyncRoot)
                {
                    // Calls are merged on the first four fields only, so a later call with a
                    // different system version or time just raises the count of the earlier entry.
                    // For example, two calls to one API from the same customer, seller and
                    // platform leave one entry with CallApiCount 2.
                    ApiCallInfo findInfo = SharedState.PendingCalls.FirstOrDefault(m => m.CustomerName == info.CustomerName
                                                        && m.SellerName == info.SellerName
                                                        && m.PlatformName == info.PlatformName
                                                        && m.ApiName == info.ApiName);
                    if (findInfo == null)
                    {
                        SharedState.PendingCalls.Add(info);
                    }
                    else
                    {
                        findInfo.CallApiCount += 1;
                    }

                    //如果没有启动中的线程，就启动线程
                    if (recordThread == null || (recordThread.ThreadState & ~ThreadState.Background) != ThreadState.Running
                        && (recordThread.ThreadState & ~ThreadState.Background) != ThreadState.Unstarted && (recordThread.ThreadState & ~ThreadState.Background) != ThreadState.WaitSleepJoin)
                    {
                        // The worker is created with AboveNormal priority so pending counts are
                        // sent promptly, and in the background so it does not keep the process
                        // alive.
                        recordThread = new Thread(Synchronization.SyncWorker.Run);
                        // The state checks mask out the Background flag, so a new worker is
                        // created only when there is none or the last one has stopped or aborted,
                        // not while it runs, sleeps or waits.
                        recordThread.IsBackground = true;
                        recordThread.Priority = ThreadPriority.AboveNormal;
                        recordThread.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private delegate void AddRecordDelegate(List<string> listRecored);
        /// <summary>
        /// 异步添加接口调用记录，包含数组（[0]客户系统表示,[1]卖家系统表示,[2]平台系统表示,[3]接口名,[4]客户系统服务器所在操作系统版本）
        /// </summary>
        /// <param name="listRecored">接口调用记录</param>
        public static void AddRecoredAsync(List<string> listRecored)
        {
            // BeginInvoke queues AddRecored and returns at once; no callback is given and
            // EndInvoke is never called.
            AddRecordDelegate addRecord = new AddRecordDelegate(AddRecored);
            addRecord.BeginInvoke(listRecored, null, null);
        }

        /// <summary>
        /// 实例对象就应释放之前，将Api调用记录发送给服务器
        /// </summary>
        public static void DisposedBefore()
        {
            if (recordThread == null)
            {
                return;
            }

            try
            {
                // There are at most five passes, one second apart, while another flush holds the
                // flag; if it is still set after the fifth pass, the method returns without
                // sending.
                for (int i = 0; i < 5; i++)
                {
                    if (SharedState.IsFlushing)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    if ((recordThread.ThreadState & ~ThreadState.Background) == ThreadState.WaitSleepJoin || (recordThread.ThreadState & ~ThreadState.Background) == ThreadState.Running)
                    {
                        //退出线程
                        recordThread.Abort();
                    }

                    CallInfoFlusher flusher = new CallInfoFlusher();
                    lock (SharedState.SyncRoot)
                    {
                        // The live list is sent while the lock is held, so no call can be added or
                        // merged between sending or saving and clearing.
                        bool isSended = flusher.TrySend(SharedState.PendingCalls);
                        if (isSended == false)
                        {
                            //保存本地
                            new CallInfoStore().Save(SharedState.PendingCalls);
                        }
                        // Sent or saved, so a worker started by a later call does not send them
                        // again.
                        SharedState.PendingCalls.Clear();
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
