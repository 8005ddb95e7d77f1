using Newtonsoft.Json;

namespace ApiRequests
{
    /// <summary>
    /// 请求类
    /// </summary>
    class ApiRequest
    {
        /// <summary>
        /// 加密后的请求数据
        /// </summary>
        [JsonProperty(PropertyName = "apirequest")]
        public string Data { get; set; }
    }
}
