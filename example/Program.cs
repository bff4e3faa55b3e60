// 示例：PDM客户端程序调用本库的方式——下载、出库、修改、入库、发布一张图纸。
// 先用sample数据启动PDM服务端替代（stubs/PdmServer），命令见README。
using System;
using System.IO;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.ObjectRef;

namespace Example
{
    /// <summary>
    /// Drives one drawing revision through download, check-out, edit, check-in and release,
    /// printing its state after each step; each step builds on the one before, so the order
    /// matters.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on any thread that shows its forms or
        /// message boxes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Only id and type identify the object to load; the null server address makes
            // WebPersistenceMgr read ServerUrl from appSettings.
            BritezaObject objRev = new WebPersistenceMgr(null).Load(new BritezaObject() { id = 1, type = "PdmDrawingRev" });
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objRev);

            string strFile = revRef.DownLoadFileForDownload(Path.Combine(Path.GetTempPath(), "BritezaExample"), null);
            Console.WriteLine("下载: " + strFile + "，MD5 " + revRef.MD5);

            string strCheckoutFile = revRef.CheckOutItr("修改标题栏");
            Console.WriteLine("出库: " + strCheckoutFile);

            // Appending a timestamped line changes the checked-out file, so the check-in carries
            // content that differs from the download.
            File.AppendAllText(strCheckoutFile, "修改于 " + DateTime.Now + Environment.NewLine);
            revRef.CheckInItr("修改标题栏");
            Console.WriteLine("入库: 版次 " + revRef.currentItr.GetPropVal("iteration") + "，MD5 " + revRef.MD5);

            revRef.DocumentRelease();
            Console.WriteLine("发布: LifeState " + revRef.GetPropVal("LifeState"));
        }
    }
}
