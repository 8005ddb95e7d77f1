/*
 * Moves the shared pending records to the server in one batch, with a flag in SharedState letting
 * only one flush run at a time. The batch is taken out of the shared list under the lock and sent
 * outside it, so new calls can be recorded while the request is in flight.
 */
using System.Collections.Generic;
using ApiClient;
using Shared;
using ApiCallModels;

namespace RecordFlushing
{
    /// <summary>
    /// 接口调用记录公共业务类
    /// </summary>
    class CallInfoFlusher
    {
        private ApiReporter reporter = null;

        public CallInfoFlusher()
        {
            reporter = new ApiReporter();
        }

        /// <summary>
        /// 将接口调用记录发送到服务器
        /// </summary>
        /// <param name="isAborted">true：当前线程即将关闭，false：当前线程未关闭</param>
        public void Flush(bool isAborted)
        {
            lock (SharedState.SyncRoot)
            {
                // A concurrent caller returns at once instead of waiting, and any records added
                // after the running flush took its batch stay pending for a later flush.
                if (SharedState.IsFlushing)
                {
                    return;
                }

                //加锁，同一时刻，只能由一个线程对SharedState.IsFlushing进行操作
                SharedState.IsFlushing = true;
            }

            try
            {
                List<ApiCallInfo> list = new List<ApiCallInfo>();
                lock (SharedState.SyncRoot)
                {
                    if (SharedState.PendingCalls.Count > 0)
                    {
                        list.AddRange(SharedState.PendingCalls);
                        //清空内存中之前的调用记录
                        SharedState.PendingCalls.Clear();
                    }
                }

                if (list.Count > 0)
                {
                    bool isSended = this.TrySend(list);
                    if (isSended == false)
                    {
                        // The failed batch is appended after anything recorded in the meantime, so
                        // the list can then hold two entries with the same key, and AddRecored
                        // keeps incrementing the first of them.
                        lock (SharedState.SyncRoot)
                        {
                            SharedState.PendingCalls.AddRange(list);
                        }

                    }
                }

            }
            finally
            {
                //使用完毕改为false,让同一时刻之后的线程使用
                SharedState.IsFlushing = false;
            }
        }

        /// <summary>
        /// 发送接口调用记录
        /// </summary>
        /// <param name="list">调用记录</param>
        /// <returns>发送成功，返回true,发送失败，返回false</returns>
        public bool TrySend(List<ApiCallInfo> list)
        {
            // An empty list counts as sent, and no request is made.
            if (list.Count == 0)
            {
                return true;
            }

            return reporter.TrySendCalls(list);
        }
    }
}
