/*
 * Check-out download logic: picks a default local folder for a revision and builds the map from
 * relative paths to the iterations to download. The folder is named after the revision's parent
 * folder and sits under the application's check-out cache path. For a 3D document, the root entry
 * holds its whole download structure and the sibling folder tree adds further entries. For a
 * drawing, the folder tree of its parent folder is used when same-named 3D documents exist there.
 * Other revision types get an empty map.
 */
using Briteza.Base.Object;
using System.Collections.Generic;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.Global;
using Briteza.Base.Configuration;
using System.IO;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.FunctionAssistant;

namespace Briteza.Pdm.ObjectRef
{
    public class Download_Zalrevik_Checkout : IDownloadAssociation, IDownloadDefaultPath
    {
        public string GetDefaultFolderName(BritezaObject _objRev)
        {
            string strRes = SinglePathMgr.GetInstance().GetCacheCheckoutPath_App();

            WebQueryMgr mgr = new WebQueryMgr();
            string strName = "";
            IList<BritezaGraphNode> nodes = null;

            // Each supported revision type has its own folder relation. Any other type leaves
            // nodes null, so the cache path itself is returned.
            if (_objRev.type.Equals("PdmDocumentRev", System.StringComparison.CurrentCultureIgnoreCase))
            {
                nodes = mgr.QueryRelatedGraphNode(null, _objRev, "PdmDocumentInFolder", null);
            }
            else if (_objRev.type.Equals("PdmDrawingRev", System.StringComparison.CurrentCultureIgnoreCase))
            {
                nodes = mgr.QueryRelatedGraphNode(null, _objRev, "PdmDrawingInFolder", null);
            }
            else if (_objRev.type.Equals("PdmCappDocumentRev", System.StringComparison.CurrentCultureIgnoreCase))
            {
                nodes = mgr.QueryRelatedGraphNode(null, _objRev, "PdmCappDocumentInFolder", null);
            }
            else if (_objRev.type.Equals("Pdm3DDocumentRev", System.StringComparison.CurrentCultureIgnoreCase))
            {
                nodes = mgr.QueryRelatedGraphNode(null, _objRev, "Pdm3DDocumentInFolder", null);
            }
            if (nodes != null && nodes.Count > 0)
            {
                // Joining the folder name and its id, e.g. "Parts_42", keeps folders with the same
                // name apart.
                strName = nodes[0].entity.GetPropVal("name") + "_" + nodes[0].entity.id;
            }
            string strPath = System.IO.Path.Combine(strRes, strName);
            // An empty name makes strPath equal to the base, which passes because both sides get a
            // trailing separator. A name like ".." resolves above the base and throws.
            if (!IsInFolder(strRes, strPath))
            {
                throw new ITMException(emErrorCodeLevel.common, "文件夹名称无效：" + strName);
            }
            return strPath;
        }

        private static bool IsInFolder(string _strFolder, string _strPath)
        {
            string strBase = Path.GetFullPath(string.IsNullOrEmpty(_strFolder) ? "." : _strFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            // Unlike the other helper, this candidate path also gets a trailing separator, so a
            // path equal to the folder counts as inside it.
            string strFull = Path.GetFullPath(string.IsNullOrEmpty(_strPath) ? "." : _strPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            return strFull.StartsWith(strBase, System.StringComparison.OrdinalIgnoreCase);
        }

        #region 返回下载列表的方法
        /// <summary>
        /// 返回下载列表
        /// </summary>
        /// <param name="_curRevRef">当前选择的要获取下载路径名称的图纸</param>
        /// <returns>
        /// 键为相对路径，根目录为空字符串，值为该路径下要下载的迭代
        /// </returns>
        public Dictionary<string, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef)
        {
            Dictionary<string, IList<PdmDocumentItrRef>> dct = new Dictionary<string, IList<PdmDocumentItrRef>>();
            //根目录为3D文档目录
            if (_curRevRef.currentRev.type.Equals("Pdm3DDocumentRev", System.StringComparison.CurrentCultureIgnoreCase))
            {
                // The server returns the download structure rooted at this revision. A null node
                // or a null children list throws instead of returning a partial map.
                BritezaGraphNode nodeStructure = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(_curRevRef.currentRev.id);
                if (nodeStructure == null || nodeStructure.children == null)
                {
                    throw new ITMException(emErrorCodeLevel.common, "数据异常，请联系开发人员！");
                }                
                //第一个文档不用关联，第一个参数是根目录，单个直接下载
                IList<BritezaGraphNode> listAll = nodeStructure.GetAllChildNodes();
                IList < PdmDocumentItrRef> listItr = new List<PdmDocumentItrRef>();
                foreach(BritezaGraphNode node in listAll)
                {
                    // Each entity is wrapped as a revision reference so that its current revision
                    // and iteration can be paired into an iteration reference.
                    PdmDocumentRevRef refRev = new PdmDocumentRevRef(node.entity);
                    PdmDocumentItrRef itrRef = new PdmDocumentItrRef(refRev.currentRev, refRev.currentItr);
                    listItr.Add(itrRef);                   
                }
                dct[""] = listItr;

                string strFolderName;
                // The other 3D documents in the parent folder tree, excluding this one, are added
                // under their relative folder paths.
                var dctRes = Pdm3DDocumentHelper.GetPath3DDocWithOutSelf_3DDocInFoder(_curRevRef.currentRev, out strFolderName);
                foreach (var kv in dctRes)
                {
                    List<PdmDocumentItrRef> listPath3DDoc = new List<PdmDocumentItrRef>();
                    foreach (BritezaObject obj in kv.Value)
                    {
                        PdmDocumentRevRef refRev = new PdmDocumentRevRef(obj);
                        PdmDocumentItrRef itrRef = new PdmDocumentItrRef(refRev.currentRev, refRev.currentItr);
                        listPath3DDoc.Add(itrRef);
                    }
                    dct[kv.Key] = listPath3DDoc;
                }
                return dct;
            }
            //根目录为2D图纸目录
            else if (_curRevRef.currentRev.type.Equals("PdmDrawingRev", System.StringComparison.CurrentCultureIgnoreCase))
            {
                //获取相同名称的，当前文件夹下的所有的相似的3D文档
                string strFolderName;
                // An empty result here, when there is no parent folder or no same-named 3D
                // document, returns an empty map.
                var dctRes = Pdm3DDocumentHelper.GetPath3DDoc_SameNameDrawingInFoder(_curRevRef.currentRev, out strFolderName);
                foreach(var kv in dctRes)
                {
                    List <PdmDocumentItrRef> listPath3DDoc = new List<PdmDocumentItrRef>();
                    foreach(BritezaObject obj in kv.Value)
                    {
                        PdmDocumentRevRef refRev = new PdmDocumentRevRef(obj);
                        PdmDocumentItrRef itrRef = new PdmDocumentItrRef(refRev.currentRev, refRev.currentItr);
                        listPath3DDoc.Add(itrRef);
                    }
                    dct[kv.Key] = listPath3DDoc;
                }
                return dct;
            }
            // Revisions that are neither 3D documents nor drawings get an empty map.
            return dct;
        }

        #endregion
    }
}
