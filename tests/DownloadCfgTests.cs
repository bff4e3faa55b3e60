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
            ITMException ex = Assert.Throws<ITMException>(() => new DownloadCfg() { ClassName = "" }.GetAssociation());
            Assert.Contains("配置不完整", ex.Message);

            ex = Assert.Throws<ITMException>(() => new DownloadCfg() { ClassName = "Briteza.Pdm.ObjectRef.DownloadCfg" }.GetAssociation());
            Assert.Contains("必须实现接口[IDownloadAssociation]", ex.Message);
        }
    }
}
