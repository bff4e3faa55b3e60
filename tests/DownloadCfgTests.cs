/*
 * Tests how download purposes are tied to configuration files under pdm/download/ on the server,
 * each naming the class that decides which files come with a document. A configuration must name a
 * class implementing IDownloadAssociation. A purpose with no file, or whose file is not valid
 * JSON, still downloads, and afterwards the server holds a configuration naming the default class
 * for that purpose.
 */
using System;
using System.IO;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Xunit;

namespace Briteza.Pdm.ObjectRef.Tests
{
    public class DownloadCfgTests : IDisposable
    {
        private readonly PdmTestServer m_server = new PdmTestServer();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void ConfigurationWithoutClassOrWithWrongClassIsRefused()
        {
            // An empty ClassName is refused, and so is a class that exists but does not implement
            // IDownloadAssociation.
            ITMException ex = Assert.Throws<ITMException>(() => new DownloadCfg() { ClassName = "" }.GetAssociation());
            Assert.Contains("配置不完整", ex.Message);

            ex = Assert.Throws<ITMException>(() => new DownloadCfg() { ClassName = "Briteza.Pdm.ObjectRef.DownloadCfg" }.GetAssociation());
            Assert.Contains("必须实现接口[IDownloadAssociation]", ex.Message);
        }

        [Fact]
        public void DefaultCheckoutConfigurationBringsTheReferencedPart()
        {
            BritezaObject objAsm = m_server.AddDoc("Pdm3DDocument", "pump.sldasm", "asm");
            m_server.Relate(objAsm, "Pdm3DDocumentReference", m_server.AddDoc("Pdm3DDocument", "shaft.sldprt", "part"));
            m_server.Start();
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            // No CheckOut.json is added, yet the referenced shaft part is fetched and a file
            // naming Download_Checkout is found on the server afterwards.
            new PdmDocumentRevRef(objAsm).DownloadFileForCheckOut(strFolder, null);

            Assert.True(File.Exists(Path.Combine(strFolder, "shaft.sldprt")));
            Assert.Contains("\"ClassName\":\"Briteza.Pdm.ObjectRef.Download_Checkout\"", new WebCommonMgr().ConfigGet("pdm/download/CheckOut.json"));
        }

        [Fact]
        public void DownloadByConfigurationName()
        {
            BritezaObject objAsm = m_server.AddDoc("Pdm3DDocument", "pump.sldasm", "asm");
            m_server.Relate(objAsm, "Pdm3DDocumentReference", m_server.AddDoc("Pdm3DDocument", "shaft.sldprt", "part"));
            m_server.Config("pdm/download/Package.json", "{\"ClassName\":\"Briteza.Pdm.ObjectRef.Download_Extract\"}");
            // This file is not JSON: only the assembly itself comes down, and the file is replaced
            // by one naming Download_Normal.
            m_server.Config("pdm/download/Broken.json", "{ not json");
            m_server.Start();
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objAsm);
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            revRef.Download(strFolder + "1", "Package", null);
            Assert.Equal(new[] { "pump.sldasm", "shaft.sldprt" }, PdmTestServer.Files(strFolder + "1"));
            revRef.Download(strFolder + "2", "Broken", null);
            Assert.Equal(new[] { "pump.sldasm" }, PdmTestServer.Files(strFolder + "2"));
            Assert.Contains("Download_Normal", new WebCommonMgr().ConfigGet("pdm/download/Broken.json"));
            // "send" has no file at all; the Download_Send default written for it brings the
            // referenced part as well.
            revRef.Download(strFolder + "3", "send", null);
            Assert.Equal(new[] { "pump.sldasm", "shaft.sldprt" }, PdmTestServer.Files(strFolder + "3"));
            Assert.Contains("Download_Send", new WebCommonMgr().ConfigGet("pdm/download/send.json"));
        }
    }
}
