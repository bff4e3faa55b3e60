/*
 * Wraps one document iteration and lazily resolves its revision and its single attached file
 * through graph queries, caching both in fields. Most download entry points build a revision ref
 * from the stored revision and hand the work to it. DownLoadItrForDownload instead runs an
 * associater on this iteration, adding rewrite and signature actions according to system
 * parameters. The file download paths reuse a local copy whose MD5 matches, create an empty file
 * when the stored size is zero or unparsable, and otherwise download and verify the MD5, throwing
 * unless a size rule or a parameter lets the mismatch through. Static helpers run the same flow
 * for a bare SysFile, for example postil files cached under a per-key folder, and relation role
 * names are chosen from the iteration's type name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.Configuration;
using Briteza.Base.ObjectRef;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.DataHandler;
using Briteza.Base.FunctionAssistant;
using Newtonsoft.Json;
using System.IO;

namespace Briteza.Pdm.ObjectRef
{
    /// <summary>
    /// 设计文档对象引用
    /// </summary>
    public class PdmDocumentItrRef : BritezaObjectRef
    {
        /// <summary>
        /// Cached revision, either passed to the constructor or filled in on first read of
        /// currentRev.
        /// </summary>
        internal BritezaObject m_objRev;
        internal BritezaObject m_objItr;
        /// <summary>
        /// Cached file of the iteration; InitData clears it so the next currentFile read queries
        /// again.
        /// </summary>
        private BritezaObject m_objFile;
        /// <summary>
        /// fileSize returns this directly when it is above 0.000001; InitData resets it to 0.
        /// </summary>
        private double m_dbFileSize;
        /// <summary>
        /// Owner form handed to DownloadAssociater in GetFile and DownLoadItrForDownload; set
        /// through SetFormAssign.
        /// </summary>
        private Form m_formAssign;
        /// <summary>
        /// 当前版本
        /// </summary>
        public BritezaObject currentRev
        {
            get
            {
                // This check comes before the cache, so a revision passed to the constructor is
                // still hidden when there is no iteration.
                if (rawObject == null)
                {
                    return null;
                }
                if (m_objRev != null)
                {
                    return m_objRev;
                }
                // The role comes from _GetRoleB_DocRevItr, which throws for unsupported types.
                // Only the first node is kept; if the query returns none, m_objRev stays null,
                // null is returned, and the next read queries again.
                foreach (BritezaGraphNode node in new WebQueryMgr(null).QueryRelatedGraphNode(null, rawObject, _GetRoleB_DocRevItr(), null, null, false))//应该只有一个.
                {
                    m_objRev = node.entity;
                    break;
                }
                return m_objRev;
            }
        }
        /// <summary>
        /// 当前迭代
        /// </summary>
        public BritezaObject currentItr
        {
            // The iteration is the wrapped raw object itself, not a separate field.
            get { return rawObject; }
        }
        /// <summary>
        /// 当前迭代的文件
        /// </summary>
        public BritezaObject currentFile
        {
            get
            {
                // The cache is checked before rawObject, so a file given to the constructor is
                // returned even without an iteration.
                if (m_objFile != null)
                {
                    return m_objFile;
                }
                if (rawObject == null)
                {
                    return null;
                }
                IList<BritezaGraphNode> aFile = new WebQueryMgr(null).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocItrFile(), null, null, false);
                // Exactly one file must be related. Zero or several throws with the iteration key
                // and the count, and nothing is cached, so every later read repeats the query.
                if (aFile.Count != 1)
                {
                    throw new Exception(string.Format("版次({0})获取文件数量不唯一(当前:{1})！数据库数据混乱！", rawObject.GetKeyString(), aFile.Count));
                }
                m_objFile = aFile[0].entity;
                return m_objFile;
            }
        }

        public double fileSize
        {
            get
            {
                if (m_dbFileSize > 0.000001)
                {
                    return m_dbFileSize;
                }
                // Reading currentFile can throw when the file count is not one; it reassigns the
                // same cached object.
                m_objFile = currentFile;
                double dbSize = 0;
                // An unparsable or missing value leaves dbSize at 0. The result is divided by 1024
                // and rounded to one decimal, e.g. "2560" gives 2.5; it is not written back to
                // m_dbFileSize, so each read parses again.
                double.TryParse(m_objFile.GetPropVal("fileSize"), out dbSize);
                return Math.Round(dbSize / 1024, 1);
            }
        }
        /// <summary>
        /// MD5值
        /// </summary>
        public string MD5
        {
            // Goes through currentFile, so its query and its file-count exception apply here as
            // well.
            get { return currentFile.GetPropVal("MD5"); }
        }
        /// <summary>
        /// The iteration goes to the base as the raw object; passing the file up front lets
        /// currentFile skip its query.
        /// </summary>
        public PdmDocumentItrRef(BritezaObject _objRev, BritezaObject _objItr, BritezaObject _objFile = null)
            : base(_objItr)
        {
            m_objRev = _objRev;
            m_objFile = _objFile;
            m_objItr = _objItr;
        }

        public PdmDocumentItrRef()
        {

        }

        /// <summary>
        /// Clears only the file cache and the size; the cached revision is kept.
        /// </summary>
        public void InitData()
        {
            m_objFile = null;
            m_dbFileSize = 0;
        }
        public void SetFormAssign(Form _form)
        {
            m_formAssign = _form;
        }

        /// <summary>
        /// Downloads currentFile by id to the given path, then compares the local MD5 with the MD5
        /// property using a case-sensitive Equals. A mismatch on a file of 1024 bytes or less is
        /// taken as an error reply and thrown with the file's text. A larger file throws unless Drs
        /// DrsPdfDisplayWaterMark is "1" or "2", or Sys VaildFileMd5 is set to something other than
        /// "0". E.g. a 5000-byte mismatch with DrsPdfDisplayWaterMark "0" and VaildFileMd5 empty
        /// throws, but with VaildFileMd5 "1" it returns normally.
        /// </summary>
        internal void _DownloadFileByItr(string _strPathFile, BritezaObject _objItr, WaitHelper _waitHelper)
        {
            WebFileUpDownMgr webFileUpDownMgr = new WebFileUpDownMgr();
            webFileUpDownMgr.DownLoadFileBySysFileID(_strPathFile, currentFile.id, _waitHelper);

            //验证MD5
            string strMd5 = CommonFunction.GetMD5HashFromFile(_strPathFile);
            if (!MD5.Equals(strMd5))
            {
                // 判断文件大小
                FileInfo fi = new FileInfo(_strPathFile);
                if (fi.Length > 1024)
                {
                    //添加是否验证MD5 后门
                    string strVaildMd5_DrsPdfDisplayWaterMark = (SysSystemParameterHelper.GetAppStringParameter("Drs", "DrsPdfDisplayWaterMark"));
                    if (!strVaildMd5_DrsPdfDisplayWaterMark.Equals("1") && (!strVaildMd5_DrsPdfDisplayWaterMark.Equals("2")))
                    { //跳过了强制加密的PDF文档.其他文件依然验证
                        string strVaildMd5 = (SysSystemParameterHelper.GetAppStringParameter("Sys", "VaildFileMd5"));
                        if (string.IsNullOrEmpty(strVaildMd5) || strVaildMd5.Equals("0"))
                        {
                            throw new Exception("文件MD5被修改[key:" + currentFile.id + ",md5:" + MD5 + ", 本地md5:" + strMd5 + "]，请确认是否存在加密系统:" + _strPathFile);
                        }
                    }
                }
                else
                {
                    throw new Exception("文件下载失败:" + System.IO.File.ReadAllText(_strPathFile));
                }
            }
        }
        /// <summary>
        /// 静态方法-
        /// 通过系统文件SysFile对象下载文件
        /// 有md5校验，提取自GetFile
        /// </summary>
        /// <param name="_strPathFile">文件保存路径</param>
        /// <param name="_objSysFile">SysFile对象</param>
        /// <param name="_waitHelper">进度条</param>
        private static void _DownloadFileBySysFile(string _strPathFile, BritezaObject _objSysFile, WaitHelper _waitHelper)
        {
            WebFileUpDownMgr webFileUpDownMgr = new WebFileUpDownMgr();
            webFileUpDownMgr.DownLoadFileBySysFileID(_strPathFile, _objSysFile.id, _waitHelper);

            //验证MD5
            string strMd5 = CommonFunction.GetMD5HashFromFile(_strPathFile);
            // Same check as _DownloadFileByItr, but it compares against the SysFile's own "md5"
            // property and has no DrsPdfDisplayWaterMark exemption.
            if (!_objSysFile.GetPropVal("md5").Equals(strMd5))
            {
                // 判断文件大小
                FileInfo fi = new FileInfo(_strPathFile);
                if (fi.Length > 1024)
                {
                    string strVaildMd5 = (SysSystemParameterHelper.GetAppStringParameter("Sys", "VaildFileMd5"));
                    if (string.IsNullOrEmpty(strVaildMd5) || strVaildMd5.Equals("0"))
                    {
                        throw new Exception("文件MD5被修改[key:" + _objSysFile.id + ",md5:" + _objSysFile.GetPropVal("md5") + ",本地md5:" + strMd5 + "]，请确认是否存在加密系统:" + _strPathFile);
                    }
                }
                else
                {
                    throw new Exception("文件下载失败:" + System.IO.File.ReadAllText(_strPathFile));
                }
            }
        }

        /// <summary>
        /// Builds the target path from the revision's Name and returns it. An existing file whose
        /// MD5 matches, ignoring case, is reused; otherwise it is deleted and fetched again. The
        /// expected MD5 comes from this ref's currentFile, while the size comes from the revision
        /// ref's currentFile.
        /// </summary>
        internal string _DownloadFileByRevRef(PdmDocumentRevRef _objRevRef, string _strDownloadPath, WaitHelper _waitHelper)
        {
            if (_objRevRef.currentItr == null)
            {
                // Only the revision ref's iteration is checked; this ref's own file lookup can
                // still throw below.
                throw new ITMException((int)emErrorCodeLevel.Error, "当前对象为空", "BritezaDocumentItrRef:GetFile_ByItr");
            }

            string strMD5 = MD5;
            string strName = (_objRevRef.currentRev.GetPropVal("Name"));
            // Throws when the name would resolve outside the download folder or to the folder
            // itself.
            string strPathFile = _GetPathFileInFolder(_strDownloadPath, strName);
            if (System.IO.File.Exists(strPathFile))
            {//如果存在，如果MD5不一致，则重新下载.否则返回.
                string strPathFileMD5 = CommonFunction.GetMD5HashFromFile(strPathFile);
                if (strMD5.Equals(strPathFileMD5, StringComparison.CurrentCultureIgnoreCase))
                {
                    return strPathFile;
                }
                else
                {
                    System.IO.File.Delete(strPathFile);
                }
            }

            string strFileSize = _objRevRef.currentFile.GetPropVal("FILESIZE");
            long nLength = 0;
            long.TryParse(strFileSize, out nLength);
            // A zero, negative or unparsable FILESIZE means nothing is downloaded; an empty file
            // is created in its place.
            if (nLength <= 0)
            {
                // The using disposes the handle at once, so the new empty file is not left open.
                using (System.IO.File.Create(strPathFile)) { };
            }
            else
            {
                _DownloadFileByItr(strPathFile, _objRevRef.currentItr, _waitHelper);
            }

            return strPathFile;
        }
        //获得图纸，直接在图纸整个迭代文件夹下放置文档
        public string GetFile(string _strDownloadPath, WaitHelper _waitHelper)
        {
            // The revision ref is built with a null second argument and downloaded through the
            // associater, with the form set by SetFormAssign.
            DownloadAssociater associater = new DownloadAssociater(new PdmDocumentRevRef(m_objRev, null), "Download", m_formAssign);
            return associater.DoDownload(_strDownloadPath, _waitHelper, true);
        }
        /// <summary>
        /// 获得图纸的最新版
        /// </summary>
        /// <param name="_strReplaceTempFolderName"></param>
        /// <param name="_waitHelper"></param>
        /// <returns></returns>
        public string GetFileInTempFolder(string _strReplaceTempFolderName, WaitHelper _waitHelper = null)
        {
            // Creates the temp folder tree for this iteration first, then lets a revision ref
            // download into it.
            string strTempFolderPath = GetTempFolderPath(_strReplaceTempFolderName);
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(this.m_objRev, null);
            return revRef.DownLoadFileForDownload(strTempFolderPath, _waitHelper);
        }
        /// <summary>
        /// 启动最新版本：硬盘空间满，或者附件小于1k,不重写文档，不添加水印，仅仅下载
        /// </summary>
        /// <param name="_strDownloadFolderPath"></param>
        /// <param name="_waitHelper"></param>
        /// <returns></returns>
        public string DownLoadFileForDownload(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {
            // The download itself is done by a revision ref built from the stored revision.
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(this.m_objRev, null);
            return revRef.DownLoadFileForDownload(_strDownloadFolderPath, _waitHelper);
        }
        /// <summary>
        /// 迭代下载
        /// </summary>
        /// <param name="_strDownloadFolderPath"></param>
        /// <param name="_waitHelper"></param>
        /// <returns></returns>
        public string DownLoadItrForDownload(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {//先联系信息，再覆盖附件
            // The associater works on this iteration ref. Rewrite is added before signature, and
            // each is added unless its parameter equals 1. E.g. DocumentDownloadWithoutRewrite=1
            // and DocumentDownloadWithoutSignature=0 adds only SignatureDoc.
            DownloadAssociater associater = new DownloadAssociater(this, "Download", m_formAssign);
            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentDownloadWithoutRewrite") != 1)
            {
                associater.AddDownloadAction(new RewriteDoc());
            }
            if (SysSystemParameterHelper.GetAppIntParameter("PDM", "DocumentDownloadWithoutSignature") != 1)
            {
                associater.AddDownloadAction(new SignatureDoc());
            }
            return associater.DoItrDownload(_strDownloadFolderPath, _waitHelper);
        }
        /// <summary>
        /// 下载文件查看
        /// </summary>
        /// <param name="_strDownloadFolderPath"></param>
        /// <param name="_waitHelper"></param>
        /// <returns></returns>
        public string DownloadFileForView(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(this.m_objRev, null);
            return revRef.DownloadFileForView(_strDownloadFolderPath, _waitHelper);
        }
        /// <summary>
        /// 检出 打印,查看用的文件下载
        /// </summary>
        /// <param name="_strDownloadFolderPath"></param>
        /// <param name="_waitHelper"></param>
        /// <returns></returns>
        public string DownloadFileForCheckOut(string _strDownloadFolderPath, WaitHelper _waitHelper)
        {
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(this.m_objRev, null);
            return revRef.DownloadFileForCheckOut(_strDownloadFolderPath, _waitHelper);
        }
        public string DownloadFileForPrint(WaitHelper _waitHelper)
        {
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(this.m_objRev, null);
            return revRef.DownloadFileForPrint(_waitHelper);
        }
        public string DownloadFileForSend(WaitHelper _waitHelper)
        {
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(this.m_objRev, null);
            return revRef.DownloadFileForSend(_waitHelper);
        }
        /// <summary>
        /// 文件批注-查询批注文件
        /// </summary>
        /// <returns></returns>
        public IList<BritezaObject> QueryPostilFile()
        {
            if (rawObject == null)
            {
                // Without an iteration there is nothing to query.
                throw new ITMException((int)emErrorCodeLevel.Error, "当前对象为空", "BritezaDocumentItrRef:GetPostilFile");
            }
            // The role comes from _GetRoleA_DocItrPostilFile. Every related node's entity is
            // collected, so an iteration with no postil files gives an empty list.
            IList<BritezaGraphNode> nodeArr = new WebQueryMgr(null).QueryRelatedGraphNode(null, rawObject, _GetRoleA_DocItrPostilFile(), null, null, false);

            List<BritezaObject> fileList = new List<BritezaObject>();
            foreach (BritezaGraphNode node in nodeArr)
            {
                fileList.Add(node.entity);
            }
            return fileList;
        }

        public static string GetPostilFile(BritezaObject _objSysFile, WaitHelper _waitHelper = null)
        {
            // The target folder is the app cache view path plus "\\Postil\\" plus the SysFile key,
            // and each level is created if it is missing.
            string strDownloadPath = (SinglePathMgr.GetInstance().GetCacheViewPath_App());
            strDownloadPath += "\\" + "Postil";
            if (!System.IO.Directory.Exists(strDownloadPath))
            {
                System.IO.Directory.CreateDirectory(strDownloadPath);
            }
            strDownloadPath = strDownloadPath + "\\" + _objSysFile.GetKeyString();
            if (!System.IO.Directory.Exists(strDownloadPath))
            {
                System.IO.Directory.CreateDirectory(strDownloadPath);
            }


            return _GetFileBySysFile(_objSysFile, strDownloadPath, _waitHelper);
        }
        public static string GetFileBySysFileID(long _lSysFileID, string _strDownloadPath, WaitHelper _waitHelper)
        {
            // Builds a stub holding only the id and the "SysFile" type, then loads the full object
            // so MD5, Name and FILESIZE are available.
            BritezaObject objSysFile = new BritezaObject() { id = _lSysFileID, type = "SysFile" };
            objSysFile = new WebPersistenceMgr(null).Load<BritezaObject>(objSysFile);
            return _GetFileBySysFile(objSysFile, _strDownloadPath, _waitHelper);
        }
        /// <summary>
        /// Same flow as _DownloadFileByRevRef, but MD5, Name and FILESIZE are all read from the
        /// SysFile. A blank Name throws before any path is built.
        /// </summary>
        private static string _GetFileBySysFile(BritezaObject _objSysFile, string _strDownloadPath, WaitHelper _waitHelper)
        {
            string strMD5 = _objSysFile.GetPropVal("MD5");
            string strName = _objSysFile.GetPropVal("Name");
            if (string.IsNullOrWhiteSpace(strName))
            {
                throw new Exception("数据库数据异常!sysfile没有文件名称[name],sysfile_id:" + _objSysFile.id.ToString());
            }
            string strPathFile = _GetPathFileInFolder(_strDownloadPath, strName);
            if (System.IO.File.Exists(strPathFile))
            {//如果存在，如果MD5不一致，则重新下载.否则返回.
                string strPathFileMD5 = CommonFunction.GetMD5HashFromFile(strPathFile);
                if (strMD5.Equals(strPathFileMD5, StringComparison.CurrentCultureIgnoreCase))
                {
                    return strPathFile;
                }
                else
                {
                    System.IO.File.Delete(strPathFile);
                }
            }

            string strFileSize = _objSysFile.GetPropVal("FILESIZE"); ;
            long nLength = 0;
            long.TryParse(strFileSize, out nLength);
            if (nLength <= 0)
            {
                using (System.IO.File.Create(strPathFile)) { };
            }
            else
            {
                _DownloadFileBySysFile(strPathFile, _objSysFile, _waitHelper);
            }

            return strPathFile;
        }
        /// <summary>
        /// Joins folder and name with a backslash, normalizes both with Path.GetFullPath, and
        /// rejects names that leave the folder. E.g. folder C:\a with "..\b.txt" resolves to
        /// C:\b.txt, which does not start with C:\a\, so it throws. An empty name resolves to C:\a\
        /// itself, which is not longer than the folder, so it also throws. The joined path is
        /// returned unnormalized.
        /// </summary>
        private static string _GetPathFileInFolder(string _strFolder, string _strName)
        {
            string strPathFile = _strFolder + "\\" + _strName;
            string strFolderFull = Path.GetFullPath(_strFolder + "\\");
            string strPathFull = Path.GetFullPath(strPathFile);
            if (!strPathFull.StartsWith(strFolderFull, StringComparison.OrdinalIgnoreCase) || strPathFull.Length <= strFolderFull.Length)
            {
                throw new Exception("文件名称不合法:" + _strName);
            }
            return strPathFile;
        }
        /// <summary>
        /// 返回生成的缓存中的目录
        /// </summary>
        /// <param name="_strReplaceTempFolderName">在缓存目录下创建的临时目录的名字.请确认大小写,但删除了前面的空格</param>
        /// <returns></returns>
        public string GetTempFolderPath(string _strReplaceTempFolderName)
        {
            // Trim strips whitespace at both ends, so a blank or whitespace-only name falls back
            // to "Temp".
            _strReplaceTempFolderName = _strReplaceTempFolderName.Trim();
            string strDownloadPath = (SinglePathMgr.GetInstance().GetCacheViewPath_App());
            string strTempFolderName = "Temp";
            if (_strReplaceTempFolderName.Length != 0)
            {
                strTempFolderName = _strReplaceTempFolderName;
            }

            strDownloadPath = strDownloadPath + "\\" + strTempFolderName;
            if (!System.IO.Directory.Exists(strDownloadPath))
            {
                System.IO.Directory.CreateDirectory(strDownloadPath);
            }
            // 3D iterations use the temp folder directly. Other types get a subfolder named by
            // GetKeyString2 or GetKeyString, chosen by PdmFileHelper.IsFolderNameWithoutPoint on
            // the iteration's name property.
            if (!rawObject.type.Equals("Pdm3DDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                strDownloadPath = strDownloadPath + "\\" + (PdmFileHelper.IsFolderNameWithoutPoint(rawObject.GetPropVal("name")) ? GetKeyString2() : GetKeyString());

                if (!System.IO.Directory.Exists(strDownloadPath))
                {
                    System.IO.Directory.CreateDirectory(strDownloadPath);
                }
            }
            return strDownloadPath;
        }

        /// <summary>
        /// Maps the four iteration type names, compared ignoring case under the current culture, to
        /// the revision membership role. Any other type throws, so currentRev fails for it.
        /// </summary>
        private string _GetRoleB_DocRevItr()
        {
            if (rawObject.type.Equals("PdmDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmDocumentRevMem";
            }
            else if (rawObject.type.Equals("PdmDrawingItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmDrawingRevMem";
            }
            else if (rawObject.type.Equals("Pdm3DDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Pdm3DDocumentRevMem";
            }
            else if (rawObject.type.Equals("PdmCappDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmCappDocumentRevMem";
            }
            throw new ITMException(emErrorCodeLevel.Error, "不支持的文档类型:[" + rawObject.type + "]");
        }

        /// <summary>
        /// Maps the same four type names to the file composition role used by currentFile; other
        /// types throw.
        /// </summary>
        private string _GetRoleA_DocItrFile()
        {
            if (rawObject.type.Equals("PdmDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmDocumentItrComp";
            }
            else if (rawObject.type.Equals("PdmDrawingItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmDrawingItrComp";
            }
            else if (rawObject.type.Equals("Pdm3DDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Pdm3DDocumentItrComp";
            }
            else if (rawObject.type.Equals("PdmCappDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmCappDocumentItrComp";
            }
            throw new ITMException(emErrorCodeLevel.Error, "不支持的文档类型:[" + rawObject.type + "]");
        }

        /// <summary>
        /// Maps the same four type names to the postil file role used by QueryPostilFile; other
        /// types throw.
        /// </summary>
        private string _GetRoleA_DocItrPostilFile()
        {
            if (rawObject.type.Equals("PdmDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmDocItrWithPostilFile";
            }
            else if (rawObject.type.Equals("PdmDrawingItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmDrawingItrWithPostilFile";
            }
            else if (rawObject.type.Equals("Pdm3DDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Pdm3DDocumentItrWithPostilFile";
            }
            else if (rawObject.type.Equals("PdmCappDocumentItr", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PdmCappDocumentItrWithPostilFile";
            }
            throw new ITMException(emErrorCodeLevel.Error, "不支持的文档类型:[" + rawObject.type + "]");
        }
    }
}
