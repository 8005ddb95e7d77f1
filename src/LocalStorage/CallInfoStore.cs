/*
 * Keeps call records in one encrypted file under the application's base directory, using the same
 * configured key as the reporter. Save serializes and encrypts the whole list and overwrites the
 * file, Load reverses those steps, and Clear empties the file; all three swallow their errors.
 */
using System;
using System.Collections.Generic;
using ApiCallModels;
using System.IO;
using ApiClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalStorage
{
    /// <summary>
    /// 接口调用次数本地存储业务类
    /// </summary>
    class CallInfoStore
    {
        private readonly string filePath = "";
        private readonly string desKey = "";

        public CallInfoStore()
        {
            //接口记录本地存储路径
            filePath = AppDomain.CurrentDomain.BaseDirectory + "APIData\\B8E.fjd";

            //DES Key
            desKey = System.Configuration.ConfigurationManager.AppSettings["DesKey"];
        }

        /// <summary>
        /// 从本地文件中读取所有调用记录
        /// </summary>
        /// <returns>调用记录集合</returns>
        public List<ApiCallInfo> Load()
        {
            List<ApiCallInfo> list = new List<ApiCallInfo>();
            // A missing file, and a file that cannot be read, decrypted or parsed, both give an
            // empty list.
            if (!File.Exists(filePath))
            {
                return list;
            }

            try
            {
                string jsonStr = File.ReadAllText(filePath);

                //解密
                string decryptStr = StringEncryption.StringCipher.Decrypt(jsonStr, desKey);

                list = JsonConvert.DeserializeObject<List<ApiCallInfo>>(decryptStr);
            }
            catch (Exception ex)
            {
            }

            return list;
        }

        /// <summary>
        /// 保存所有调用记录到文件
        /// </summary>
        /// <param name="list">接口调用记录</param>
        public void Save(List<ApiCallInfo> list)
        {
            try
            {
                string jsonStr = JsonConvert.SerializeObject(list);

                //先加密
                string encryptStr = StringEncryption.StringCipher.Encrypt(jsonStr, desKey);

                // The folder is created first because the file sits in a subfolder that may not
                // exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, encryptStr);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 清空本地存储
        /// </summary>
        public void Clear()
        {
            try
            {
                // This truncates rather than deletes, so the file still exists afterwards and Load
                // will try to decrypt the empty content.
                File.WriteAllText(filePath, "");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
