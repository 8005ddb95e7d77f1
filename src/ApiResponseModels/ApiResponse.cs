using Newtonsoft.Json;

namespace ApiResponseModels
{
    /// <summary>
    /// 返回信息类  出现名字重复敬请屏蔽
    /// </summary>
    class ApiResponse
    {
        /// <summary>
        /// 响应代码
        /// </summary>
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        /// <summary>
        /// 响应数据
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
    }
}
