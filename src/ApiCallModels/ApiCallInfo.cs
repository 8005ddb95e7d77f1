using System;
using Newtonsoft.Json;

namespace ApiCallModels
{
    /// <summary>
    /// 接口调用记录
    /// </summary>
    class ApiCallInfo
    {
        /// <summary>
        /// Kept as a field with get and set methods rather than a property, so Json.NET leaves it
        /// out of the sent and saved JSON.
        /// </summary>
        private DateTime callTime;

        /// <summary>
        /// 客户系统表示
        /// </summary>
        [JsonProperty(PropertyName = "customername")]
        public string CustomerName { get; set; }

        /// <summary>
        /// 卖家系统表示
        /// </summary>
        [JsonProperty(PropertyName = "sellername")]
        public string SellerName { get; set; }

        /// <summary>
        /// 平台系统表示
        /// </summary>
        [JsonProperty(PropertyName = "platformname")]
        public string PlatformName { get; set; }

        /// <summary>
        /// 接口名
        /// </summary>
        [JsonProperty(PropertyName = "apiname")]
        public string ApiName { get; set; }

        /// <summary>
        /// 接口调用次数
        /// </summary>
        [JsonProperty(PropertyName = "callapicount")]
        public int CallApiCount { get; set; }

        /// <summary>
        /// 客户系统服务器所在操作系统版本
        /// </summary>
        [JsonProperty(PropertyName = "systemversion")]
        public string SystemVersion { get; set; }

        /// <summary>
        /// 获取调用时间
        /// </summary>
        /// <returns>调用时间</returns>
        public DateTime GetCallTime()
        {
            return callTime;
        }

        /// <summary>
        /// 设置调用时间
        /// </summary>
        /// <param name="value">调用时间</param>
        public void SetCallTime(DateTime value)
        {
            callTime = value;
        }
    }
}
