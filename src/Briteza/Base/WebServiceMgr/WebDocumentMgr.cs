/*
 * Maps each document operation to a server operation of the same name, sending the revision inside
 * an anonymous object as JSON. Check-out and check-in answer with the revision, current iteration
 * and current file, which _CallDocument copies into the three ref arguments. Cancel and lifecycle
 * calls return the single object the server sends back, and continue-edit returns a checkout
 * folder path. Iteration and revision variants differ only in the operation name.
 */
using Briteza.Base.Object;

namespace Briteza.Base.WebServiceMgr
{
    /// <summary>
    /// 文档的出库、入库和生命周期
    /// </summary>
    public class WebDocumentMgr : WebServiceMgrBase
    {
        public WebDocumentMgr(string _strServerUrl = null)
            : base(_strServerUrl)
        {
        }

        /// <summary>
        /// 出库（版次）：返回版本、当前版次、当前文件
        /// </summary>
        public void DocumentItrCheckout(BritezaObject _objRev, string _strPath, string _strHost, string _strReason,
            ref BritezaObject _objReRev, ref BritezaObject _objReItr, ref BritezaObject _objReFile)
        {
            // Path, host and reason travel as JSON fields next to the revision.
            _CallDocument("DocumentItrCheckout", new { rev = _objRev, path = _strPath, host = _strHost, reason = _strReason },
                ref _objReRev, ref _objReItr, ref _objReFile);
        }

        /// <summary>
        /// 出库（版本）：返回版本、当前版次、当前文件
        /// </summary>
        public void DocumentRevCheckout(BritezaObject _objRev, string _strPath, string _strHost, string _strReason,
            ref BritezaObject _objReRev, ref BritezaObject _objReItr, ref BritezaObject _objReFile)
        {
            _CallDocument("DocumentRevCheckout", new { rev = _objRev, path = _strPath, host = _strHost, reason = _strReason },
                ref _objReRev, ref _objReItr, ref _objReFile);
        }

        public BritezaObject DocumentItrCancelCheckout(BritezaObject _objRev)
        {
            return Call<BritezaObject>("DocumentItrCancelCheckout", new { rev = _objRev });
        }

        public BritezaObject DocumentRevCancelCheckout(BritezaObject _objRev)
        {
            return Call<BritezaObject>("DocumentRevCancelCheckout", new { rev = _objRev });
        }

        /// <summary>
        /// 入库为新版次，上传的文件由FormUploadFiles记在版本的属性上
        /// </summary>
        public void DocumentItrCheckin(BritezaObject _objRev, ref BritezaObject _objReRev, ref BritezaObject _objReItr, ref BritezaObject _objReFile)
        {
            // The whole revision, properties included, is the only argument sent.
            _CallDocument("DocumentItrCheckin", new { rev = _objRev }, ref _objReRev, ref _objReItr, ref _objReFile);
        }

        /// <summary>
        /// 入库为新版本
        /// </summary>
        public void DocumentRevCheckin(BritezaObject _objRev, ref BritezaObject _objReRev, ref BritezaObject _objReItr, ref BritezaObject _objReFile)
        {
            _CallDocument("DocumentRevCheckin", new { rev = _objRev }, ref _objReRev, ref _objReItr, ref _objReFile);
        }

        /// <summary>
        /// 继续编辑：返回出库目录
        /// </summary>
        public string DocumentItrContinueEdit(BritezaObject _objRev)
        {
            return Call<string>("DocumentItrContinueEdit", new { rev = _objRev });
        }

        public string DocumentRevContinueEdit(BritezaObject _objRev)
        {
            return Call<string>("DocumentRevContinueEdit", new { rev = _objRev });
        }

        public BritezaObject DocumentRelease(BritezaObject _objRev)
        {
            return Call<BritezaObject>("DocumentRelease", new { rev = _objRev });
        }

        public BritezaObject DocumentUnRelease(BritezaObject _objRev)
        {
            return Call<BritezaObject>("DocumentUnRelease", new { rev = _objRev });
        }

        public BritezaObject DocumentObsolete(BritezaObject _objRev)
        {
            return Call<BritezaObject>("DocumentObsolete", new { rev = _objRev });
        }

        public BritezaObject DocumentUnObsolete(BritezaObject _objRev)
        {
            return Call<BritezaObject>("DocumentUnObsolete", new { rev = _objRev });
        }

        private void _CallDocument(string _strOperation, object _objArgs, ref BritezaObject _objReRev, ref BritezaObject _objReItr, ref BritezaObject _objReFile)
        {
            // The server must answer with a JSON object; fields it leaves out come back null, and
            // the incoming values of the ref arguments are overwritten, never read.
            DocumentAnswer answer = Call<DocumentAnswer>(_strOperation, _objArgs);
            _objReRev = answer.rev;
            _objReItr = answer.itr;
            _objReFile = answer.file;
        }

        /// <summary>
        /// 出库、入库的应答
        /// </summary>
        public class DocumentAnswer
        {
            /// <summary>
            /// Public fields are enough for Json.NET to fill them by name.
            /// </summary>
            public BritezaObject rev;
            public BritezaObject itr;
            public BritezaObject file;
        }
    }
}
