/*
 * Downloads one document iteration into a local folder and returns the full local file path. A
 * local file whose MD5 matches the server's is reused, and a mismatched one is deleted and
 * replaced. When the recorded size is zero or unreadable, an empty file is created; otherwise the
 * transfer is handed to the iteration reference.
 */
using System;
using Briteza.Base.Object;
using Briteza.Base.FormsEx;
using Briteza.Base.DataHandler;
using Briteza.Base.Global;

namespace Briteza.Pdm.ObjectRef
{
    public class PdmDownloadFile
    {
        private PdmDocumentItrRef m_itrRef;

        /// <summary>
        /// 下载指定文件
        /// </summary>
        /// <param name="_itrRef">迭代对象</param>
        /// <param name="_strDownloadPath">下载路径</param>
        /// <param name="_waiterHelper">等待框对象</param>
        public string Download(PdmDocumentItrRef _itrRef, string _strDownloadPath, WaitHelper _waiterHelper = null)
        {
            if (_itrRef.rawObject == null)
            {
                throw new ITMException(-1, "当前对象为空", "BritezaDocumentItrRef:GetFile");
            }
            m_itrRef = _itrRef;
            //从服务器上的信息
            string strServerMd5 = m_itrRef.MD5;
            if (!System.IO.Directory.Exists(_strDownloadPath))
            {
                System.IO.Directory.CreateDirectory(_strDownloadPath);
            }
            //获取文件名称
            string strFileName = m_itrRef.m_objRev == null ? m_itrRef.rawObject.GetPropVal("Name") : m_itrRef.m_objRev.GetPropVal("Name");
            string strDownLoadFilePath = _strDownloadPath + "\\" + strFileName;   
            // Rejects names that resolve outside the target folder. For example, folder "C:\d"
            // with name "..\a.txt" resolves to "C:\a.txt", which fails the prefix check.
            if (!IsInFolder(_strDownloadPath, strDownLoadFilePath))
            {
                throw new ITMException(-1, "文件名称无效：" + strFileName, "BritezaDocumentItrRef:GetFile");
            }
            if (System.IO.File.Exists(strDownLoadFilePath))//如果本地已经存在
            {
                string strLocalMD5 = CommonFunction.GetMD5HashFromFile(strDownLoadFilePath);
                // MD5 strings are compared ignoring case, and a match returns without touching the
                // network.
                if (strServerMd5.Equals(strLocalMD5, StringComparison.CurrentCultureIgnoreCase))
                {
                    return strDownLoadFilePath;
                }
                else
                {
                    System.IO.File.Delete(strDownLoadFilePath);
                }
            }
            string strSize = m_itrRef.currentFile.GetPropVal("FILESIZE");
            long lSize = 0;   
            // A missing or non-numeric FILESIZE leaves lSize at 0, which takes the empty-file
            // branch.
            long.TryParse(strSize, out lSize);

            if (lSize <= 0)
            {
                using (System.IO.File.Create(strDownLoadFilePath))
                {
                }
                return strDownLoadFilePath;
            }
            //下载-迭代的
            m_itrRef._DownloadFileByItr(strDownLoadFilePath, m_itrRef.rawObject, _waiterHelper);
            return strDownLoadFilePath;
        }

        private static bool IsInFolder(string _strFolder, string _strPath)
        {
            // The base gets exactly one trailing separator, so a sibling path such as "C:\dd\x"
            // does not pass as inside "C:\d". An empty folder means the current directory.
            string strBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(_strFolder) ? "." : _strFolder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string strFull = System.IO.Path.GetFullPath(_strPath);
            return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
