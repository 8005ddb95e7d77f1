/*
 * Sends batches of call records to a remote HTTP service and probes that service, using the base
 * URL and key read from the application settings in the constructor. TrySendCalls serializes the
 * records, encrypts them, wraps the result in an ApiRequest and posts it through PostJson, while
 * GetIntervalMinutes posts a small fixed JSON body to a second endpoint. Both parse the reply as
 * an ApiResponse, treat only code 0 as success, and turn any other outcome inside their try block
 * into false or 0.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using System.Text;
using ApiResponseModels;
using System;
using ApiRequests;
using ApiCallModels;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ApiClient
{
    /// <summary>
    /// 接口数据服务类
    /// </summary>
    class ApiReporter
    {
        /// <summary>
        /// Endpoint paths are appended to this value with no separator between them, so the
        /// configured base must end with one.
        /// </summary>
        private string serverUrl = "";
        private string desKey = "";

        public ApiReporter()
        {
            //接口调用记录服务器导航URL
            serverUrl = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"];

            //DESKey
            desKey = System.Configuration.ConfigurationManager.AppSettings["DesKey"];
        }

        /// <summary>
        /// 添加接口调用记录到服务器
        /// </summary>
        /// <param name="apiCallInfos">调用记录集合</param>
        /// <returns>添加成功，返回true,添加失败，返回false</returns>
        public bool TrySendCalls(List<ApiCallInfo> apiCallInfos)
        {
            string url = serverUrl + "appSystemCallCount/addAppSystemCallCountList";

            // The records are serialized and encrypted before the try block, so an exception from
            // that step reaches the caller instead of becoming false.
            ApiRequest request = new ApiRequest();
            //将请求的对象序列化后，再DES加密
            string jsonStr = StringEncryption.StringCipher.Encrypt(JsonConvert.SerializeObject(apiCallInfos), desKey);
            request.Data = jsonStr;

            try
            {
                jsonStr = JsonConvert.SerializeObject(request);

                //通过PostJson方法，将服务器响应的信息存入responseJson
                string responseJson = PostJson(url, jsonStr);

                //解析服务器返回的信息为返回信息类
                ApiResponse response = JsonConvert.DeserializeObject<ApiResponse>(responseJson);

                // A reply body that deserializes to null makes this access throw, which ends in
                // the catch and returns false.
                if (response.Code == 0)
                {

                    return true;

                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 连通性测试
        /// </summary>
        /// <returns>连通性测试返回的随机数，出现异常返回0</returns>
        public int GetIntervalMinutes()
        {
            string url = serverUrl + "appSystemCallCount/TestTheConnection";

            //Json格式字段
            JObject json = new JObject();
            //随机数
            json.Add("randomNumber", "10000");

            //转成字符串
            string jsonStr = json.ToString(Formatting.None);
            try
            {

                //通过PostJson方法，将服务器响应的信息存入responseJson
                string responseJson = PostJson(url, jsonStr);

                //解析服务器返回的信息为返回信息类
                ApiResponse response = JsonConvert.DeserializeObject<ApiResponse>(responseJson);

                // A Data value that Convert.ToInt32 cannot parse throws and also yields 0, so a
                // return of 0 cannot tell a failure from a server answer of 0.
                if (response.Code == 0)
                {
                    //获得返回结果
                    return Convert.ToInt32(response.Data);

                }

                return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Post Http请求到URL 并返回Http检索后结果 方法级别
        /// </summary>
        /// <param name="url">请求的网址</param>
        /// <param name="data">请求的参数</param>
        /// <param name="encodingIn">传入的编码,如果为null, 默认值为UTF8</param>
        /// <returns></returns>
        public string PostJson(string url, string data, System.Text.Encoding encodingIn = null)
        {
            // The header below always declares UTF-8, so passing another encoding only changes how
            // the bytes are produced and how the reply is decoded.
            if (encodingIn == null)
            {
                encodingIn = System.Text.Encoding.UTF8;
            }

            // WebClient throws on a failed connection or a non-success HTTP status, and both
            // callers catch that.
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                wc.Headers.Add("Content-Type", "application/json;charset=UTF-8");   //采取POST方式必须加的header，如果改为GET方式的话就去掉这句话即可

                //编码，尤其是汉字，事先要看对方的编码格式
                byte[] bytes = encodingIn.GetBytes(data);  //传递的数据使用UTF-8编码格式

                // The callback is process-wide through ServicePointManager and is set again on
                // every post; it accepts a certificate only when there are no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                //返回响应 
                byte[] returnData = wc.UploadData(url, "POST", bytes);
                //响应结果
                return encodingIn.GetString(returnData);
            }
        }

        /// <summary>
        /// 服务器证书验证回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
