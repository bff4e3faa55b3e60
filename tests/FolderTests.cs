/*
 * Builds a Pump folder tree with subfolders a and a/b, 3D documents, drawings and their relations
 * through PdmTestServer, then checks the folder-path lookups of Pdm3DDocumentHelper and where
 * checked-out files land. The constructor only records objects and relations in memory. Each test
 * calls Start itself, after any Config call, so the written data and config include them. Dispose
 * stops the server and removes its temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteza.Base.Configuration;
using Briteza.Base.Object;
using Xunit;

namespace Briteza.Pdm.ObjectRef.Tests
{
    /// <summary>
    /// 文件夹Pump（pump.sldasm、pump.dwg、gear.dwg）/a（p1.sldprt，被pump.sldasm参考）/b（p2.sldprt）
    /// </summary>
    public class FolderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own server,
        /// temp folder and object ids.
        /// </summary>
        private readonly PdmTestServer m_server = new PdmTestServer();
        private readonly BritezaObject m_objRoot;
        private readonly BritezaObject m_objAsm;
        private readonly BritezaObject m_objDrawing;
        private readonly BritezaObject m_objGear;

        public FolderTests()
        {
            // Ids follow Add order from 1, so the root folder Pump gets id 1, a gets 2 and b gets
            // 3.
            m_objRoot = m_server.Add("PdmFolder", "Pump");
            BritezaObject objA = m_server.Add("PdmFolder", "a");
            BritezaObject objB = m_server.Add("PdmFolder", "b");
            // The chain Pump→a→b is why the expected path keys are "a" and "a/b".
            m_server.Relate(m_objRoot, "PdmFolderHierarchy", objA);
            m_server.Relate(objA, "PdmFolderHierarchy", objB);
            // AddDoc with one content adds a revision, one iteration and one file, so that
            // iteration is the current one.
            m_objAsm = m_server.AddDoc("Pdm3DDocument", "pump.sldasm", "asm");
            BritezaObject objP1 = m_server.AddDoc("Pdm3DDocument", "p1.sldprt", "p1");
            m_server.Relate(m_objAsm, "Pdm3DDocumentReference", objP1);
            m_server.Relate(m_objRoot, "PdmFolder3DDocument", m_objAsm, "Pdm3DDocumentInFolder");
            m_server.Relate(m_objRoot, "PdmFolderWith3DDocuments", m_objAsm);
            m_server.Relate(objA, "PdmFolder3DDocument", objP1, "Pdm3DDocumentInFolder");
            // p2.sldprt is created inline because no test refers to it directly.
            m_server.Relate(objB, "PdmFolder3DDocument", m_server.AddDoc("Pdm3DDocument", "p2.sldprt", "p2"), "Pdm3DDocumentInFolder");
            m_objDrawing = m_server.AddDoc("PdmDrawing", "pump.dwg", "dwg");
            // gear.dwg has no 3D document of the same name, while pump.dwg matches pump.sldasm;
            // the empty-result assertion relies on this.
            m_objGear = m_server.AddDoc("PdmDrawing", "gear.dwg", "gear");
            m_server.Relate(m_objRoot, "PdmFolderDrawing", m_objDrawing, "PdmDrawingInFolder");
            m_server.Relate(m_objRoot, "PdmFolderDrawing", m_objGear, "PdmDrawingInFolder");
        }

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// Renders each key as "key:name1,name2" with pairs joined by spaces, in the dictionary's
        /// enumeration order; the root folder's key is empty, giving ":pump.sldasm".
        /// </summary>
        private static string _Names(Dictionary<string, IList<BritezaObject>> _dct)
        {
            return string.Join(" ", _dct.Select(kv => kv.Key + ":" + string.Join(",", kv.Value.Select(o => o.GetPropVal("name")))));
        }

        [Fact]
        public void FolderPathsOf3DDocuments()
        {
            // Start writes data.json and starts the server, so it must run before any helper call.
            m_server.Start();
            string strFolderName;

            Assert.Equal(":pump.sldasm a:p1.sldprt a/b:p2.sldprt", _Names(Pdm3DDocumentHelper.GetPath3DDoc_Folder(m_objRoot)));
            // The expected result leaves out pump.sldasm itself, and the out value is the name of
            // its containing folder.
            Assert.Equal("a:p1.sldprt a/b:p2.sldprt", _Names(Pdm3DDocumentHelper.GetPath3DDocWithOutSelf_3DDocInFoder(m_objAsm, out strFolderName)));
            Assert.Equal("Pump", strFolderName);
            Assert.Equal(":pump.sldasm a:p1.sldprt a/b:p2.sldprt", _Names(Pdm3DDocumentHelper.GetPath3DDoc_SameNameDrawingInFoder(m_objDrawing, out strFolderName)));
            Assert.Empty(Pdm3DDocumentHelper.GetPath3DDoc_SameNameDrawingInFoder(m_objGear, out strFolderName));
        }

        [Fact]
        public void ZalrevikCheckoutIntoTheFolderWithTheFolderTree()
        {
            // Config must come before Start; the JSON selects the checkout class by name.
            m_server.Config("pdm/download/checkout.json", "{\"ClassName\":\"Briteza.Pdm.ObjectRef.Download_Zalrevik_Checkout\"}");
            m_server.Start();
            // The expected checkout folder is the folder name, "_" and its id, here "Pump_1".
            string strFolder = Path.Combine(SinglePathMgr.GetInstance().GetCacheCheckoutPath_App(), "Pump_" + m_objRoot.id);

            // Backslashes are normalised so the comparison holds on Windows paths.
            Assert.Equal(strFolder + "/pump.sldasm", new PdmDocumentRevRef(m_objAsm).CheckOutItr("改图").Replace('\\', '/'));
            Assert.Equal(new[] { "a/b/p2.sldprt", "a/p1.sldprt", "p1.sldprt", "pump.sldasm" }, PdmTestServer.Files(strFolder));
            // Both drawings are checked out by revision and expected in the same folder as the
            // assembly.
            new PdmDocumentRevRef(m_objDrawing).CheckOutRev("改图");
            new PdmDocumentRevRef(m_objGear).CheckOutRev("改图");
            Assert.Equal(new[] { "a/b/p2.sldprt", "a/p1.sldprt", "gear.dwg", "p1.sldprt", "pump.dwg", "pump.sldasm" }, PdmTestServer.Files(strFolder));
        }
    }
}
