/*
 * Moves file contents to and from the server as raw bytes. Downloads post JSON arguments and write
 * the whole response to the target path, overwriting any existing file. Uploads post the file's
 * bytes with its name in the query string and read back the new system file as JSON. Both hold the
 * entire file in memory.
 */
using System;
using System.IO;
using System.Text;
using Briteza.Base.FormsEx;
using Briteza.Base.Object;
using Newtonsoft.Json;

namespace Briteza.Base.WebServiceMgr
{
    /// <summary>
    /// 文件的上传和下载
    /// </summary>
    public class WebFileUpDownMgr : WebServiceMgrBase
    {
        public WebFileUpDownMgr(string _strServerUrl = null)
            : base(_strServerUrl)
        {
        }

        /// <summary>
        /// 下载系统文件
        /// </summary>
        public void DownLoadFileBySysFileID(string _strPathFile, long _lSysFileID, WaitHelper _waitHelper)
        {
            _Download(_strPathFile, "FileDownload", new { id = _lSysFileID }, _waitHelper);
        }

        /// <summary>
        /// 下载文档版本的当前文件
        /// </summary>
        public void DownLoadFileByDocRev(string _strPathFile, BritezaObject _objRev, WaitHelper _waitHelper)
        {
            _Download(_strPathFile, "FileDownloadByRev", new { rev = _objRev }, _waitHelper);
        }

        /// <summary>
        /// 上传文件，返回服务端新建的系统文件
        /// </summary>
        public BritezaObject UploadFile(string _strPathFile)
        {
            // The name is escaped, so a b.dwg is sent as a%20b.dwg; the folder part of the path is
            // not sent.
            byte[] aAnswer = Post("FileUpload?name=" + Uri.EscapeDataString(Path.GetFileName(_strPathFile)), File.ReadAllBytes(_strPathFile));
            return JsonConvert.DeserializeObject<BritezaObject>(Encoding.UTF8.GetString(aAnswer));
        }

        private void _Download(string _strPathFile, string _strOperation, object _objArgs, WaitHelper _waitHelper)
        {
            if (_waitHelper != null)
            {
                _waitHelper.ResetMsg2("正在下载文件：" + Path.GetFileName(_strPathFile) + "...");
            }
            // Post runs before WriteAllBytes opens the file, so a failed request leaves any
            // existing file untouched; the target folder must already exist.
            File.WriteAllBytes(_strPathFile, Post(_strOperation, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_objArgs))));
        }
    }
}
