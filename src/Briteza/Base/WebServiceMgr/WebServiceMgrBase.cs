/*
 * Sends every service operation as an HTTP POST through WebClient, whose UploadData posts by
 * default, and turns transport and server errors into ITMException. Call serializes the arguments
 * with Json.NET, posts them as UTF-8 and deserializes the UTF-8 answer into T; Post is also used
 * directly for raw file bytes.
 */
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Briteza.Base.Global;
using Newtonsoft.Json;

namespace Briteza.Base.WebServiceMgr
{
    /// <summary>
    /// PDM服务端的HTTP客户端：每个操作POST到 服务地址+操作名，请求和应答为JSON；
    /// 服务地址取配置文件appSettings的ServerUrl，服务端的错误以ITMException抛出
    /// </summary>
    public class WebServiceMgrBase
    {
        private readonly string m_strServerUrl;

        protected internal WebServiceMgrBase(string _strServerUrl)
        {
            // Read once here; a missing setting is only reported when the first request is made.
            m_strServerUrl = _strServerUrl ?? ConfigurationManager.AppSettings["ServerUrl"];
        }

        internal byte[] Post(string _strOperation, byte[] _aBody)
        {
            if (string.IsNullOrEmpty(m_strServerUrl))
            {
                throw new ITMException(emErrorCodeLevel.Error, "没有配置服务地址[ServerUrl]!");
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    // Trailing slashes are trimmed so exactly one slash separates the base address
                    // from the operation name.
                    return client.UploadData(m_strServerUrl.TrimEnd('/') + "/" + _strOperation, _aBody);
                }
                catch (WebException ex)
                {
                    if (ex.Response == null)
                    {
                        // No response means the server was not reached, for example a refused
                        // connection or a timeout.
                        throw new ITMException((int)emErrorCodeLevel.Error, "连接服务失败:" + ex.Message, _strOperation);
                    }
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        // The body of an HTTP error response becomes the message, with the
                        // operation name as Source.
                        throw new ITMException((int)emErrorCodeLevel.Error, reader.ReadToEnd(), _strOperation);
                    }
                }
            }
        }

        internal T Call<T>(string _strOperation, object _objArgs)
        {
            byte[] aBody = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_objArgs));
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Post(_strOperation, aBody)));
        }
    }
}
