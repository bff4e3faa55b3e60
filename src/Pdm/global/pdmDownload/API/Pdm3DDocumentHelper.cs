/*
 * Finds 3D document revisions under a folder tree and groups them by folder path relative to the
 * queried folder. The folder scan is the core. The two other methods first resolve the parent
 * folder of a 3D document or drawing, then reuse the scan and return that folder's name through an
 * out parameter. An empty dictionary with an empty folder name means no parent folder was found.
 */
using System.Linq;
using System.Collections.Generic;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.DataHandler;
using Briteza.Base.Global;

namespace Briteza.Pdm.ObjectRef
{
    public class Pdm3DDocumentHelper
    {
        /// <summary>
        /// 返回文件夹中的3D文档的路径
        /// </summary>
        /// <param name="_objFolder"></param>
        /// <returns></returns>
        public  static Dictionary<string, IList<BritezaObject>> GetPath3DDoc_Folder(BritezaObject _objFolder)
        {
            Dictionary<string, IList<BritezaObject>> dctPath_3DDoc = new Dictionary<string, IList<BritezaObject>>();
            WebQueryMgr mgr = new WebQueryMgr();
            //文件夹结构类型
            IList<string> listExpct = new List<string>();
            listExpct.Add("PdmFolderHierarchy");
            listExpct.Add("PdmFolder3DDocument");

            // The graph follows folder-hierarchy and folder-to-3D-document links starting from the
            // given folder. Parent links must be set here, before paths are walked upward below.
            BritezaGraph graph = mgr.QueryObjectGraph(null, _objFolder, listExpct, null);
            graph.RecurseSetParent();

            foreach (BritezaGraphNode node in graph.GetNodesByClass("PdmFolder"))
            {
                // Folders with no 3D revisions get no entry, so the result never holds an empty
                // list.
                IList<BritezaGraphNode> nodeRes = node.GetChildByType("Pdm3DDocumentRev");
                if (nodeRes.Count == 0)
                {
                    continue;
                }
                //获取当前的节点路径的名称
                string strCurPath = "";
                BritezaGraphNode nodeCur = node;
                bool bFirst = true;
                // Walks from the folder up toward the root, prepending each name. The node without
                // a parent is the queried folder and is not added. For root/A/B the key is "A/B",
                // and the queried folder itself gets the empty key "".
                for (; nodeCur != null; nodeCur = nodeCur.GetParentObjLink())
                {
                    if (nodeCur.GetParentObjLink() == null)
                    {
                        break;
                    }
                    if (bFirst)
                    {
                        strCurPath +=nodeCur.entity.GetPropVal("name");
                        bFirst = false;
                    }
                    else
                    {
                        strCurPath = nodeCur.entity.GetPropVal("name") + "/" + strCurPath;
                    }
                }
                dctPath_3DDoc.Add(strCurPath, nodeRes.Select(o => o.entity).ToList());
            }
            return dctPath_3DDoc;
        }

        /// <summary>
        /// 返回目录下的所有的3D文档 -- 剔除掉自身
        /// </summary>
        /// <param name="_obj3DDoc"></param>
        /// <returns></returns>
        public static Dictionary<string, IList<BritezaObject>> GetPath3DDocWithOutSelf_3DDocInFoder(BritezaObject _obj3DDoc,out string _strFolderName)
        {
            Dictionary<string, IList<BritezaObject>> dctPath_3DDoc = new Dictionary<string, IList<BritezaObject>>();
            _strFolderName = "";
            //先获取文件的父文件夹
            IList<BritezaGraphNode> listNodeRes = new WebQueryMgr().QueryRelatedGraphNode(null, _obj3DDoc, "Pdm3DDocumentInFolder", null);
            if (listNodeRes.Count == 0)
            {
                return dctPath_3DDoc;
            }
            BritezaObject objFolder = listNodeRes[0].entity;
            _strFolderName = objFolder.GetPropVal("name");
            dctPath_3DDoc = GetPath3DDoc_Folder(objFolder);
            // Documents directly in the parent folder sit under the key "". The passed document is
            // taken out of that list, and the key is dropped when nothing else remains.
            dctPath_3DDoc[""].Remove(_obj3DDoc);
            if (dctPath_3DDoc[""].Count == 0)
            {
                dctPath_3DDoc.Remove("");
            }
            return dctPath_3DDoc;
        }


        /// <summary>
        /// 返回相同名称的图纸，所在的文件夹及其下的所有的3D文档
        /// </summary>
        /// <param name="_objDrawingDoc"></param>
        /// <returns></returns>
        public static Dictionary<string, IList<BritezaObject>> GetPath3DDoc_SameNameDrawingInFoder(BritezaObject _objDrawingDoc,out string _strFolderName)
        {
            Dictionary<string, IList<BritezaObject>> dctPath_3DDoc = new Dictionary<string, IList<BritezaObject>>();
            _strFolderName = "";
            WebQueryMgr mgr = new WebQueryMgr();
            //先获取图纸的父文件夹
            IList<BritezaGraphNode> listNodeRes = mgr.QueryRelatedGraphNode(null, _objDrawingDoc, "PdmDrawingInFolder", null);
            if (listNodeRes.Count == 0)
            {
                return dctPath_3DDoc;
            }
            BritezaObject objFolder = listNodeRes[0].entity;
            _strFolderName = objFolder.GetPropVal("name");

            //查询子文件夹和相关的图纸的名称                              
            string strName = System.IO.Path.GetFileNameWithoutExtension(_objDrawingDoc.GetPropVal("name"));
            IList<BritezaFilterItem> listFilter = new List<BritezaFilterItem>();
            BritezaFilterItem filterName = new BritezaFilterItem();
            listFilter.Add(filterName);
            filterName.propName = "name";
            filterName.propValue = strName;
            filterName.op = emCONDITIONOP.LIKE;


            // The filtered query only decides whether to continue. When it matches, the full scan
            // of the folder tree is returned, not just the matching documents.
            if (mgr.QueryRelatedGraphNode(null, objFolder, "PdmFolderWith3DDocuments", listFilter)
                .Count == 0)
            {
                return dctPath_3DDoc;
            }

            dctPath_3DDoc = GetPath3DDoc_Folder(objFolder);            
            
            return dctPath_3DDoc;
        }
    }
}
