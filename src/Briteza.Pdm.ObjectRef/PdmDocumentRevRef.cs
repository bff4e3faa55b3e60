/*
 * Wraps a server-side document revision object and exposes its current iteration and file, its
 * checkout and check-in, release and obsolete actions, and several download modes. Each accessor
 * resolves the chain from revision to current iteration to file on demand, using a relation role
 * chosen from the revision's type, and caches each step in a field. The checkout, check-in and
 * state-change methods call the document web service and then fold the returned revision
 * properties back into rawObject, so the wrapped object reflects the server's state. The download
 * methods build a DownloadAssociater that is keyed by a purpose name, add optional rewrite and
 * signature actions according to application parameters, and run it with the form set through
 * SetFormAssign.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.ObjectRef;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.FormsEx;
using System.IO;
using Briteza.Base.DataHandler;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.CommonUI;
using Briteza.Base.Configuration;
using System.Net;
using System.Net.Sockets;
using Briteza.Base.FunctionAssistant;
using Briteza.Pdm.Global;
using Briteza.Pdm.DataHandler;

namespace Briteza.Pdm.ObjectRef
{
    public class PdmDocumentRevRef
        : BritezaObjectRef
    {
        // ============================ Define ============================
        private BritezaObject m_objDocItr = null;
        /// <summary>
        /// Cached file object of the current iteration, filled by currentFile or by the check-in
        /// calls; InitData clears it together with the iteration cache so the next access queries
        /// the server again.
        /// </summary>
        private BritezaObject m_objFile = null;
        /// <summary>
        /// Size cache read by fileSize; any value at or below 0.000001 counts as not yet loaded, so
        /// zero means the value is read from the file object.
        /// </summary>
        private double m_dbFileSize = 0.0;
        /// <summary>
        /// Form handed to every DownloadAssociater and PdmDocumentItrRef this class creates; it
        /// stays null until SetFormAssign is called.
        /// </summary>
        private Form m_formAssign = null;

        // ============================ Property ============================
        /// <summary>
        /// 引用对象-引用1
        /// </summary>
        public BritezaObject currentRev
        {
            get
            {
                // The revision is the wrapped object itself, so this never queries the server.
                return rawObject;
            }
        }

        /// <summary>
        /// 引用对象-引用2
        /// </summary>
        public BritezaObject currentItr
        {
            // Resolves the iteration lazily: it returns null for a null revision, returns the
            // cached iteration if there is one, and otherwise queries the revision's related nodes
            // and caches the first whose relation has CurrentItr true.
            get
            {
                if (rawObject == null)
                {
                    return null;
                }
                if (m_objDocItr != null)
                {
                    return m_objDocItr;
                }
                // The role name depends on rawObject.type; a type outside the four handled in
                // _GetRoleA_DocRevItr throws before any query runs.
                IList<BritezaGraphNode> iGraphNodeList = (new WebQueryMgr()).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocRevItr(),
                    null, null, false);
                foreach (BritezaGraphNode iGraphNode in iGraphNodeList)
                {
                    // Only the relation flag decides which iteration is current; when several
                    // nodes carry it, the first one returned wins.
                    if (CommonFunction.ConvertToBool(iGraphNode.relation.GetPropVal("CurrentItr")))
                    {
                        m_objDocItr = iGraphNode.entity;
                        break;
                    }
                }
                // A revision with no flagged iteration is an error rather than a null result, so
                // callers of currentFile, GetFile and the download methods can get this exception.
                if (m_objDocItr == null)
                {
                    throw new Exception(string.Format("文档({0}找不到当前版次!)", rawObject.GetKeyString()));
                }
                return m_objDocItr;
            }
        }

        /// <summary>
        /// 引用对象-引用3
        /// </summary>
        public BritezaObject currentFile
        {
            // Resolves the file from the current iteration and caches it; because it goes through
            // currentItr, it can trigger both server queries and either exception.
            get
            {
                if (m_objFile != null)
                {
                    return m_objFile;
                }
                // Assigning the result back to the field keeps the iteration cache filled even if
                // it was null before.
                m_objDocItr = currentItr;
                if (m_objDocItr == null)
                {
                    return null;
                }
                IList<BritezaGraphNode> iGraphNodeList = (new WebQueryMgr()).QueryRelatedGraphNode(null, m_objDocItr, _GetRoleA_DocItrFile(),
                    null, null, false);
                // The loop takes only the first related node, so an iteration linked to several
                // files yields whichever the query returns first.
                foreach (BritezaGraphNode iGraphNode in iGraphNodeList)
                {
                    m_objFile = iGraphNode.entity;
                    break;
                }
                // No related file is treated as an error, which means MD5 and fileSize throw
                // rather than return empty for such iterations.
                if (m_objFile == null)
                {
                    throw new Exception(string.Format("文档版次({0}找不到当前文件!)", m_objDocItr.GetKeyString()));
                }
                return m_objFile;
            }
        }

        /// <summary>
        /// 文件大小
        /// old值
        /// </summary>
        public double fileSize
        {
            // Converts the file's fileSize property from bytes to KB with one decimal, for example
            // 1536000 bytes gives 1536000 / 1024 = 1500.0 and 1000 bytes gives 0.97 rounded to
            // 1.0.
            get
            {
                if (m_dbFileSize > 0.000001)
                {
                    return m_dbFileSize;
                }
                m_objFile = currentFile;
                double dbFileSize = 0.0;
                // If the property is missing or not numeric, TryParse leaves zero, so the result
                // is 0.0 rather than an exception.
                double.TryParse(m_objFile.GetPropVal("fileSize"), out dbFileSize);
                return Math.Round(dbFileSize / 1024, 1);
            }
        }

        /// <summary>
        /// Read from the file object on every access, so it may trigger the iteration and file
        /// lookups; the check-in methods compare it with the local file hash.
        /// </summary>
        public string MD5
        {
            get
            {
                return currentFile.GetPropVal("MD5");
            }
        }

        // ============================ Construction ============================
        /// <summary>
        /// 构造函数
        /// </summary>
        public PdmDocumentRevRef(
            BritezaObject _objRev, BritezaObject _objItr = null, BritezaObject _objFile = null)
            : base(_objRev)
        {
            // Passing an iteration or file up front fills the caches, so currentItr and
            // currentFile return them without querying; the caller must make sure they belong to
            // this revision.
            m_objDocItr = _objItr;
            m_objFile = _objFile;
        }

        // ============================ Public ============================
        private void DownloadFile(
            string _strFile, string _strMD5, WaitHelper _waitHelper)
        {
            // Downloads by revision through the web file manager into the given target, reporting
            // progress through the optional wait helper.
            new WebFileUpDownMgr().DownLoadFileByDocRev(_strFile, rawObject, _waitHelper);
        }

        /// <summary>
        /// Maps the extension of the name property to a signature file type; .xls and .xlsx share
        /// one value, as do .doc and .docx, and the comparison ignores case.
        /// </summary>
        private bool IsSupportSignature(out emSignFileType emSignType)
        {
            emSignType = default(emSignFileType);

            if (rawObject == null)
            {
                return false;
            }

            bool isSupport = true;

            // A name without an extension yields an empty string, which matches no branch and
            // falls through to unsupported.
            string strExtName = Path.GetExtension(GetPropVal("name"));
            if (strExtName.Equals(".dwg", StringComparison.CurrentCultureIgnoreCase))
            {
                emSignType = emSignFileType.eSFT_DWG;
            }
            else if (strExtName.Equals(".exb", StringComparison.CurrentCultureIgnoreCase))
            {
                emSignType = emSignFileType.eSFT_EXB;
            }
            else if (strExtName.Equals(".xls", StringComparison.CurrentCultureIgnoreCase) ||
                strExtName.Equals(".xlsx", StringComparison.CurrentCultureIgnoreCase))
            {
                emSignType = emSignFileType.eSFT_XLS;
            }
            else if (strExtName.Equals(".doc", StringComparison.CurrentCultureIgnoreCase) ||
                strExtName.Equals(".docx", StringComparison.CurrentCultureIgnoreCase))
            {
                emSignType = emSignFileType.eSFT_DOC;
            }
            else if (strExtName.Equals(".slddrw", StringComparison.CurrentCultureIgnoreCase))
            {
                emSignType = emSignFileType.ESFT_SW;
            }
            else
            {
                // For unsupported extensions emSignType keeps its default value, so callers must
                // check the return value before using it.
                isSupport = false;
            }

            return isSupport;
        }

        /// <summary>
        /// Must be called before any download or GetFile call that should use an owner form; the
        /// reference is only stored, not validated.
        /// </summary>
        public void SetFormAssign(Form _form)
        {
            m_formAssign = _form;
        }

        /// <summary>
        /// 初始化时清空数据
        /// </summary>
        public void InitData()
        {
            // Clears all three caches so the next read of currentItr, currentFile or fileSize goes
            // back to the server, which is needed after the revision's iteration changes.
            m_objDocItr = null;
            m_objFile = null;
            m_dbFileSize = 0.0;
        }

        /// <summary>
        /// 下载引用对象
        /// </summary>
        public string GetFile(string _strDownloadPath, WaitHelper _waitHelper = null)
        {
            // Delegates to an iteration wrapper built from the resolved revision and iteration, so
            // resolving currentItr here can throw before any download starts.
            PdmDocumentItrRef objItrRef = new PdmDocumentItrRef(currentRev, currentItr);
            objItrRef.SetFormAssign(m_formAssign);
            return objItrRef.GetFile(_strDownloadPath, _waitHelper);
        }

        /// <summary>
        /// 在临时文件夹获取文件
        /// </summary>
        public string GetFileInTempFolder(string _strReplaceTempFolderName="")
        {
            // Same delegation as GetFile; the optional name is passed through to the iteration
            // wrapper for choosing the temp folder.
            PdmDocumentItrRef objItrRef = new PdmDocumentItrRef(currentRev, currentItr);
            objItrRef.SetFormAssign(m_formAssign);
            return objItrRef.GetFileInTempFolder(_strReplaceTempFolderName);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public string DownLoadFileForDownload(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {
            // The purpose name "Download" selects the download configuration; the rewrite action
            // is added before the signature action, so they are registered in that order.
            var objAssociater = new DownloadAssociater(this, "Download", m_formAssign);
            // A parameter value of exactly 1 skips the step; any other value keeps it, so both
            // actions are on unless each is switched off separately.
            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentDownloadWithoutRewrite") != 1)
            {
                objAssociater.AddDownloadAction(new RewriteDoc());
            }

            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentDownloadWithoutSignature") != 1)
            {
                objAssociater.AddDownloadAction(new SignatureDoc());
            }

            return objAssociater.DoDownload(_strDownloadFolderPath, _waitHelper);
        }

        /// <summary>
        /// Same pipeline as DownLoadFileForDownload but under the "View" purpose and its own pair
        /// of parameters, so viewing and downloading can be configured apart.
        /// </summary>
        public string DownloadFileForView(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {
            var objAssociater = new DownloadAssociater(this, "View", m_formAssign);
            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentViewWithoutRewrite") != 1)
            {
                objAssociater.AddDownloadAction(new RewriteDoc());
            }

            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentViewWithoutSignature") != 1)
            {
                objAssociater.AddDownloadAction(new SignatureDoc());
            }

            return objAssociater.DoDownload(_strDownloadFolderPath, _waitHelper);
        }

        /// <summary>
        /// Checkout downloads add no rewrite or signature action, so the file is fetched under the
        /// "CheckOut" purpose only; the checkout methods below use this after the server call.
        /// </summary>
        public string DownloadFileForCheckOut(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {
            var objAssociater = new DownloadAssociater(this, "CheckOut", m_formAssign);
            return objAssociater.DoDownload(_strDownloadFolderPath, _waitHelper);
        }

        public string DownloadFileForExtract(string _strDownloadPath, WaitHelper _waitHelper)
        {
            var objAssociater = new DownloadAssociater(this, "Extract", m_formAssign);
            // Unlike the other modes, this passes false as the third DoDownload argument.
            return objAssociater.DoDownload(_strDownloadPath, _waitHelper, false);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public string DownloadFileForPrint(WaitHelper _waitHelper)
        {
            // The iteration wrapper is used only to get a "Print" temp folder; the download itself
            // runs on this revision wrapper.
            PdmDocumentItrRef itrRef = new PdmDocumentItrRef(currentRev, currentItr);
            String strDownloadPath = itrRef.GetTempFolderPath("Print");
            var objAssociater = new DownloadAssociater(this, "Print", m_formAssign);
            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentPrintWithoutRewrite") != 1)
            {
                objAssociater.AddDownloadAction(new RewriteDoc());
            }

            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentPrintWithoutSignature") != 1)
            {
                objAssociater.AddDownloadAction(new SignatureDoc());
            }

            return objAssociater.DoDownload(strDownloadPath, _waitHelper);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public string DownloadFileForSend(WaitHelper _waitHelper)
        {
            // Mirrors DownloadFileForPrint with the "Send" temp folder, purpose and parameters.
            PdmDocumentItrRef itrRef = new PdmDocumentItrRef(currentRev, currentItr);
            String strDownloadPath = itrRef.GetTempFolderPath("Send");
            var objAssociater = new DownloadAssociater(this, "Send", m_formAssign);
            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentSendWithoutRewrite") != 1)
            {
                objAssociater.AddDownloadAction(new RewriteDoc());
            }

            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentSendWithoutSignature") != 1)
            {
                objAssociater.AddDownloadAction(new SignatureDoc());
            }

            return objAssociater.DoDownload(strDownloadPath, _waitHelper);
        }

        /// <summary>
        /// Generic entry point where the caller names the configuration; no optional actions are
        /// added and true is passed as the third DoDownload argument.
        /// </summary>
        public string Download(string _strFolderPath, string _strCfgName, WaitHelper _waitHelper)
        {
            var objAssociater = new DownloadAssociater(this, _strCfgName, m_formAssign);
            return objAssociater.DoDownload(_strFolderPath, _waitHelper, true);
        }

        /// <summary>
        /// 获取数据包接受目录
        /// </summary>
        public string GetRetrievePath(bool b3D = false)
        {
            // Starts from the application's cache retrieve folder and, when a revision is wrapped,
            // adds a subfolder named from its key; the IsFolderNameWithoutPoint check on the name
            // decides which key form is used.
            string strPath = SinglePathMgr.GetInstance().GetCacheRetrievePath_App();
            if (rawObject != null)
            {
                strPath = Path.Combine(strPath, PdmFileHelper.IsFolderNameWithoutPoint(rawObject.GetPropVal("name")) ? GetKeyString2() : GetKeyString());
            }
            // The folder is created on demand, so callers always get an existing directory.
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }
            return strPath;
        }

        public string GetDefaultCheckOutPath()
        {
            // Default location is the cache checkout folder plus a key-based subfolder, unless the
            // "Checkout" download association provides its own default.
            string strPath = SinglePathMgr.GetInstance().GetCacheCheckoutPath_App();
            IDownloadDefaultPath filePath = SingleDownloadCfg.Instance.GetDownloadAssociation("Checkout") as IDownloadDefaultPath;
            if (filePath != null)
            {
                // When the association implements IDownloadDefaultPath, its folder replaces the
                // cache path entirely and no key subfolder is added.
                strPath = filePath.GetDefaultFolderName(rawObject);
            }
            else if (rawObject != null)
            {
                strPath = Path.Combine(strPath, PdmFileHelper.IsFolderNameWithoutPoint(rawObject.GetPropVal("name")) ? GetKeyString2() : GetKeyString());
            }

            // GetFullPath turns a relative folder from the association into an absolute path
            // against the current directory before it is checked and created.
            strPath = Path.GetFullPath(strPath);
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }
            return strPath;
        }

        /// <summary>
        /// Checks the current iteration out to the default checkout folder, then downloads it
        /// there; the server is told the folder, a host string and the reason.
        /// </summary>
        public string CheckOutItr(string _strReason, WaitHelper _waitHelper = null)
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能出库!", "CheckOut");
            }

            // The folder is computed and created before the server call, so it exists even if the
            // checkout then fails.
            string strPath = GetDefaultCheckOutPath();

            // 获取IP地址
            string hostName = Dns.GetHostName();   //获取本机名
            // Fallback text kept when the host has no IPv4 address; only the first IPv4 address is
            // used and IPv6 addresses are skipped.
            string addressIP = "未获取到IP";
            IPHostEntry localhost = Dns.GetHostEntry(hostName);
            foreach(IPAddress ipa in localhost.AddressList)
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    addressIP = ipa.ToString(); // IPv4
                    break;
                }
            }

            string strHost = string.Format("[{0}]:{1}", addressIP, hostName);

            BritezaObject objReBodyRev = null;
            BritezaObject objReBodyItr = null;
            BritezaObject objReBodyFile = null;
            new WebDocumentMgr(null).DocumentItrCheckout(
                rawObject, strPath, strHost, _strReason, ref objReBodyRev, ref objReBodyItr, ref objReBodyFile);
            // Only the returned revision is merged into rawObject; the returned iteration and file
            // are not stored, so the caches still hold their older values.
            rawObject.AppendProp(objReBodyRev.properties, true);

            return DownloadFileForCheckOut(strPath, _waitHelper);
        }

        /// <summary>
        /// Same as the overload above, except that the caller supplies the folder; it is neither
        /// created nor normalized here before being sent and used for the download.
        /// </summary>
        public string CheckOutItr(string _strReason, string _strPath, WaitHelper _waitHelper = null)
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能出库!", "CheckOut");
            }

            // 获取IP地址
            string hostName = Dns.GetHostName();   //获取本机名
            string addressIP = "未获取到IP";
            IPHostEntry localhost = Dns.GetHostEntry(hostName);
            foreach (IPAddress ipa in localhost.AddressList)
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    addressIP = ipa.ToString(); // IPv4
                    break;
                }
            }

            string strHost = string.Format("[{0}]:{1}", addressIP, hostName);

            BritezaObject objReBodyRev = null;
            BritezaObject objReBodyItr = null;
            BritezaObject objReBodyFile = null;
            new WebDocumentMgr(null).DocumentItrCheckout(
                rawObject, _strPath, strHost, _strReason, ref objReBodyRev, ref objReBodyItr, ref objReBodyFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            return DownloadFileForCheckOut(_strPath, _waitHelper);
        }

        public void CancelCheckOutItr()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能操作!", "CancelCheckOut");
            }

            // The service returns the revision, whose properties then overwrite those held
            // locally, for example the lock state.
            BritezaObject objReBodyRev = new WebDocumentMgr(null).DocumentItrCancelCheckout(rawObject);
            rawObject.AppendProp(objReBodyRev.properties, true);
        }

        public void CheckInItr()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能入库!", "CheckIn");
            }

            // The checkout relation shows who holds the lock; exactly one is required, so a
            // revision that is not checked out or that has several locks is rejected.
            IList<BritezaGraphNode> iGraphNodeList = (new WebQueryMgr()).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocRevLocker(),
                null, null, false);
            if (iGraphNodeList.Count != 1)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("文档没有出库或存在多个[数据个数:{0}个, 文档对象:{1}]", iGraphNodeList.Count, rawObject.GetKeyString()), "CheckIn");  
            }

            // The local file is the checkout folder stored on the relation plus the revision name,
            // for example "C:\out" and "a.dwg" give "C:\out\a.dwg".
            string strFile = iGraphNodeList[0].relation.GetPropVal("path") + "\\" + rawObject.GetPropVal("name");

            if (!File.Exists(strFile))
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("入库文件不存在{0}!",strFile), "CheckIn");  
            }

            // 是否升版
            string strMD5HashCode = CommonFunction.GetMD5HashFromFile(strFile);
            // When UpgreadNotModifyDoc is true and the local hash equals the server file's MD5
            // (ignoring case), nothing is uploaded and the checkout is cancelled instead, so an
            // unchanged file creates no new iteration.
            if (CommonFunction.ConvertToBool(SysSystemParameterHelper.GetAppStringParameter(BritezaBaseAppInfo.m_strAppInnerName, "UpgreadNotModifyDoc")) &&
                strMD5HashCode.Equals(MD5, StringComparison.CurrentCultureIgnoreCase))
            {
                CancelCheckOutItr();
                return;
            }

            // The upload dialog reads the local path from the FullPath property, so it is set on
            // rawObject itself before the list is passed in.
            IList<BritezaObject> iObjectList = new List<BritezaObject>();
            rawObject.SetPropVal("FullPath", strFile);
            iObjectList.Add(rawObject);
            FormUploadFiles formUploadFiles = new FormUploadFiles(ref iObjectList, "FullPath");
            // Cancelling the dialog throws a warning-level exception, so callers must handle it as
            // a user abort; the server check-in is not made.
            if (DialogResult.OK != formUploadFiles.ShowDialog())
            {
                throw new ITMException((int)emErrorCodeLevel.warning, string.Format("取消版次入库".ToLangCHS()), "CheckIn");
            }

            BritezaObject objReBodyRev = null;
            // The check-in writes the new iteration and file straight into the cache fields, so
            // currentItr and currentFile then return the new objects.
            new WebDocumentMgr(null).DocumentItrCheckin(rawObject, ref objReBodyRev, ref m_objDocItr, ref m_objFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            // A revision whose returned LifeState is "2" is unreleased right after check-in, which
            // is a second server call.
            if (rawObject.GetPropVal("LifeState") == "2")
            {
                DocumentUnRelease();
            }
        }

        /// <summary>
        /// Same flow as CheckInItr, but it also stores the reason as the new iteration's
        /// description and saves it.
        /// </summary>
        public void CheckInItr(string _strReason)
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能入库!", "CheckIn");
            }

            IList<BritezaGraphNode> iGraphNodeList = (new WebQueryMgr()).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocRevLocker(),
                null, null, false);
            if (iGraphNodeList.Count != 1)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("文档没有出库或存在多个[数据个数:{0}个, 文档对象:{1}]", iGraphNodeList.Count, rawObject.GetKeyString()), "CheckIn");
            }

            string strFile = iGraphNodeList[0].relation.GetPropVal("path") + "\\" + rawObject.GetPropVal("name");

            if (!File.Exists(strFile))
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("入库文件不存在{0}!",strFile), "CheckIn");
            }

            // 是否升版
            string strMD5HashCode = CommonFunction.GetMD5HashFromFile(strFile);
            if (CommonFunction.ConvertToBool(SysSystemParameterHelper.GetAppStringParameter(BritezaBaseAppInfo.m_strAppInnerName, "UpgreadNotModifyDoc")) &&
                strMD5HashCode.Equals(MD5, StringComparison.CurrentCultureIgnoreCase))
            {
                CancelCheckOutItr();
                return;
            }

            IList<BritezaObject> iObjectList = new List<BritezaObject>();
            rawObject.SetPropVal("FullPath", strFile);
            iObjectList.Add(rawObject);
            FormUploadFiles formUploadFiles = new FormUploadFiles(ref iObjectList, "FullPath");
            if (DialogResult.OK != formUploadFiles.ShowDialog())
            {
                throw new ITMException(emErrorCodeLevel.warning, string.Format("取消版次入库".ToLangCHS()));
            }

            BritezaObject objReBodyRev = null;
            new WebDocumentMgr(null).DocumentItrCheckin(rawObject, ref objReBodyRev, ref m_objDocItr, ref m_objFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            // The iteration returned by the check-in is updated through the persistence service,
            // and the cache keeps the object that service returns.
            if (m_objDocItr != null)
            {
                WebPersistenceMgr webPersistenceMgr = new WebPersistenceMgr(null);
                m_objDocItr.SetPropVal("description", _strReason);
                m_objDocItr = webPersistenceMgr.Update(m_objDocItr);
            }

            if (rawObject.GetPropVal("LifeState") == "2")
            {
                DocumentUnRelease();
            }
        }

        /// <summary>
        /// The service returns a folder; the revision name is joined to it with a backslash to form
        /// the file path.
        /// </summary>
        public string ContinueEditItr()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能编辑!", "ContinueEdit");
            }

            return (new WebDocumentMgr(null)).DocumentItrContinueEdit(rawObject)
                        + "\\" + rawObject.GetPropVal("name");
        }

        /// <summary>
        /// Revision-level counterpart of CheckOutItr; it differs only in calling
        /// DocumentRevCheckout on the service.
        /// </summary>
        public string CheckOutRev(string _strReason, WaitHelper _waitHelper = null)
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能出库!", "CheckOut");
            }

            string strPath = GetDefaultCheckOutPath();

            // 获取IP地址
            string hostName = Dns.GetHostName();   //获取本机名
            string addressIP = "未获取到IP";
            IPHostEntry localhost = Dns.GetHostEntry(hostName);
            foreach (IPAddress ipa in localhost.AddressList)
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    addressIP = ipa.ToString(); // IPv4
                    break;
                }
            }

            string strHost = string.Format("[{0}]:{1}", addressIP, hostName);

            BritezaObject objReBodyRev = null;
            BritezaObject objReBodyItr = null;
            BritezaObject objReBodyFile = null;
            // The returned iteration and file are discarded here as in the iteration checkout, so
            // call InitData if later reads must see them.
            new WebDocumentMgr(null).DocumentRevCheckout(
                rawObject, strPath, strHost, _strReason, ref objReBodyRev, ref objReBodyItr, ref objReBodyFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            return DownloadFileForCheckOut(strPath, _waitHelper);
        }

        /// <summary>
        /// Caller-supplied folder variant; the folder is not created or normalized before use.
        /// </summary>
        public string CheckOutRev(string _strReason, string _strPath, WaitHelper _waitHelper = null)
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能出库!", "CheckOut");
            }

            // 获取IP地址
            string hostName = Dns.GetHostName();   //获取本机名
            string addressIP = "未获取到IP";
            IPHostEntry localhost = Dns.GetHostEntry(hostName);
            foreach (IPAddress ipa in localhost.AddressList)
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    addressIP = ipa.ToString(); // IPv4
                    break;
                }
            }
            string strHost = string.Format("[{0}]:{1}", addressIP, hostName);

            BritezaObject objReBodyRev = null;
            BritezaObject objReBodyItr = null;
            BritezaObject objReBodyFile = null;
            new WebDocumentMgr(null).DocumentRevCheckout(
                rawObject, _strPath, strHost, _strReason, ref objReBodyRev, ref objReBodyItr, ref objReBodyFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            return DownloadFileForCheckOut(_strPath,_waitHelper);
        }

        /// <summary>
        /// Revision-level cancel; as with the iteration cancel, only the returned revision
        /// properties are merged.
        /// </summary>
        public void CancelCheckOutRev()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能操作!", "CancelCheckOut");
            }

            BritezaObject objReBodyRev = new WebDocumentMgr(null).DocumentRevCancelCheckout(rawObject);
            rawObject.AppendProp(objReBodyRev.properties, true);
        }

        /// <summary>
        /// Same checks as CheckInItr, but a cancelled dialog shows a message and returns quietly
        /// instead of throwing, and no LifeState check follows.
        /// </summary>
        public void CheckInRev()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能入库!", "CheckIn");
            }

            IList<BritezaGraphNode> iGraphNodeList = (new WebQueryMgr()).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocRevLocker(),
                null, null, false);
            if (iGraphNodeList.Count != 1)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("文档没有出库或存在多个[数据个数:{0}个, 文档对象:{1}]", iGraphNodeList.Count, rawObject.GetKeyString()), "CheckIn");
            }

            string strFile = iGraphNodeList[0].relation.GetPropVal("path") + "\\" + rawObject.GetPropVal("name");

            if (!File.Exists(strFile))
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("入库文件不存在{0}!", strFile), "CheckIn");
            }

            // 是否升版
            string strMD5HashCode = CommonFunction.GetMD5HashFromFile(strFile);
            if (CommonFunction.ConvertToBool(SysSystemParameterHelper.GetAppStringParameter(BritezaBaseAppInfo.m_strAppInnerName, "UpgreadNotModifyDoc")) &&
                strMD5HashCode.Equals(MD5, StringComparison.CurrentCultureIgnoreCase))
            {
                CancelCheckOutRev();
                return;
            }

            IList<BritezaObject> iObjectList = new List<BritezaObject>();
            rawObject.SetPropVal("FullPath", strFile);
            iObjectList.Add(rawObject);
            FormUploadFiles formUploadFiles = new FormUploadFiles(ref iObjectList, "FullPath");
            if (DialogResult.OK != formUploadFiles.ShowDialog())
            {
                // Callers cannot tell this early return from a successful check-in, because both
                // return normally.
                BritezaFormMessage.Show(formUploadFiles, "取消版本入库", emMessageType.Error);
                return;
            }

            BritezaObject objReBodyRev = null;
            // Revision check-in fills the iteration and file caches with what the service returns.
            new WebDocumentMgr(null).DocumentRevCheckin(rawObject, ref objReBodyRev, ref m_objDocItr, ref m_objFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            // The description suffix and the new id are set only on the in-memory object; no
            // server call in this method saves them.
            rawObject.SetPropVal("description", rawObject.GetPropVal("description") + "【发布】");
            rawObject.id = objReBodyRev.id;
        }

        /// <summary>
        /// Like CheckInRev, but it replaces the local description with the reason instead of adding
        /// a suffix.
        /// </summary>
        public void CheckInRev(string _strReason)
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能入库!", "CheckIn");
            }

            IList<BritezaGraphNode> iGraphNodeList = (new WebQueryMgr()).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocRevLocker(),
                null, null, false);
            if (iGraphNodeList.Count != 1)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("文档没有出库或存在多个[数据个数:{0}个, 文档对象:{1}]", iGraphNodeList.Count, rawObject.GetKeyString()), "CheckIn");
            }

            string strFile = iGraphNodeList[0].relation.GetPropVal("path") + "\\" + rawObject.GetPropVal("name");

            if (!File.Exists(strFile))
            {
                throw new ITMException((int)emErrorCodeLevel.Error, string.Format("入库文件不存在{0}!", strFile), "CheckIn");
            }

            // 是否升版
            string strMD5HashCode = CommonFunction.GetMD5HashFromFile(strFile);
            if (CommonFunction.ConvertToBool(SysSystemParameterHelper.GetAppStringParameter(BritezaBaseAppInfo.m_strAppInnerName, "UpgreadNotModifyDoc")) &&
                strMD5HashCode.Equals(MD5, StringComparison.CurrentCultureIgnoreCase))
            {
                CancelCheckOutRev();
                return;
            }

            IList<BritezaObject> iObjectList = new List<BritezaObject>();
            rawObject.SetPropVal("FullPath", strFile);
            iObjectList.Add(rawObject);
            FormUploadFiles formUploadFiles = new FormUploadFiles(ref iObjectList, "FullPath");
            if (DialogResult.OK != formUploadFiles.ShowDialog())
            {
                BritezaFormMessage.Show(formUploadFiles, "取消版本入库", emMessageType.Error);
                return;
            }

            BritezaObject objReBodyRev = null;
            new WebDocumentMgr(null).DocumentRevCheckin(rawObject, ref objReBodyRev, ref m_objDocItr, ref m_objFile);
            rawObject.AppendProp(objReBodyRev.properties, true);

            // As in CheckInRev, these changes stay local unless the caller saves rawObject.
            rawObject.SetPropVal("description", _strReason);
            rawObject.id = objReBodyRev.id;
        }

        public string ContinueEditRev()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能编辑!", "ContinueEdit");
            }

            // Works as ContinueEditItr does, with the revision-level service call.
            return (new WebDocumentMgr(null)).DocumentRevContinueEdit(rawObject)
                        + "\\" + rawObject.GetPropVal("name");
        }

        /// <summary>
        /// 文档发布
        /// </summary>
        public void DocumentRelease()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能操作!", "Release");
            }

            // Each state change sends the revision to the service and merges the returned
            // properties, so rawObject's state fields follow the server's answer.
            BritezaObject objReBody = new WebDocumentMgr(null).DocumentRelease(rawObject);
            rawObject.AppendProp(objReBody.properties, true);
        }

        /// <summary>
        /// 文档取消发布
        /// </summary>
        public void DocumentUnRelease()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能操作!", "UnRelease");
            }

            // Also called by both CheckInItr overloads when the returned LifeState is "2".
            BritezaObject objReBody = new WebDocumentMgr(null).DocumentUnRelease(rawObject);
            rawObject.AppendProp(objReBody.properties, true);
        }

        /// <summary>
        /// 作废
        /// </summary>
        public void DocumentObsolete()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能操作!", "DocumentObsolete");
            }

            // Same request-and-merge pattern as release, under its own error context name.
            BritezaObject objReBody = new WebDocumentMgr(null).DocumentObsolete(rawObject);
            rawObject.AppendProp(objReBody.properties, true);
        }

        /// <summary>
        /// 反作废
        /// </summary>
        public void DocumentUnObsolete()
        {
            if (rawObject == null)
            {
                throw new ITMException((int)emErrorCodeLevel.Error, "空对象不能操作!", "DocumentUnObsolete");
            }

            // Reverses DocumentObsolete in the same way.
            BritezaObject objReBody = new WebDocumentMgr(null).DocumentUnObsolete(rawObject);
            rawObject.AppendProp(objReBody.properties, true);
        }

        // ============================ Private ============================
        private string _GetRoleA_DocRevLocker()
        {
            // Maps each supported revision type, ignoring case, to the checkout-lock relation role
            // used by the check-in methods; other types throw.
            if (rawObject.type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmDocumentCheckedout"; }
            if (rawObject.type.Equals("PdmDrawingRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmDrawingCheckedout"; }
            if (rawObject.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "Pdm3DDocumentCheckedout"; }
            if (rawObject.type.Equals("PdmCappDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmCappDocumentCheckedout"; }

            throw new ITMException(emErrorCodeLevel.Error, "不支持的文档类型:[" + rawObject.type + "]");
        }

        private string _GetRoleA_DocItrFile()
        {
            // Maps each revision type to the relation role that links an iteration to its file, as
            // used by currentFile; the revision type decides, not the iteration's own type.
            if (rawObject.type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmDocumentItrComp"; }
            if (rawObject.type.Equals("PdmDrawingRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmDrawingItrComp"; }
            if (rawObject.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "Pdm3DDocumentItrComp"; }
            if (rawObject.type.Equals("PdmCappDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmCappDocumentItrComp"; }

            throw new ITMException(emErrorCodeLevel.Error, "不支持的文档类型:[" + rawObject.type + "]");
        }

        private string _GetRoleA_DocRevItr()
        {
            // Maps each revision type to the relation role that links a revision to its
            // iterations, as used by currentItr.
            if (rawObject.type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmDocumentRevComp"; }
            if (rawObject.type.Equals("PdmDrawingRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmDrawingRevComp"; }
            if (rawObject.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "Pdm3DDocumentRevComp"; }
            if (rawObject.type.Equals("PdmCappDocumentRev", StringComparison.CurrentCultureIgnoreCase)) { return "PdmCappDocumentRevComp"; }

            throw new ITMException(emErrorCodeLevel.Error, "不支持的文档类型:[" + rawObject.type + "]");
        }
    }
}
