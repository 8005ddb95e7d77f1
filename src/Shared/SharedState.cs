/*
 * Holds the process-wide pending records and the flush flag shared by the recorder, the flusher
 * and the shutdown code, with SyncRoot guarding the list.
 */
using System.Collections.Generic;
using ApiCallModels;
using LocalStorage;
using RecordFlushing;

namespace Shared
{
    class SharedState
    {
        /// <summary>
        /// 接口记录
        /// </summary>
        public static List<ApiCallInfo> PendingCalls = new List<ApiCallInfo>();

        /// <summary>
        /// 接口记录线程同步锁
        /// </summary>
        public static object SyncRoot = new object();

        /// <summary>
        /// 向服务器发送数据时的一个标识，同一时刻只能有一个线程进行此操作
        /// </summary>
        public static bool IsFlushing = false;
    }
}
