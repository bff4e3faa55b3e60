/*
 * Holds the DLL and class name that select a download-association implementation, and builds that
 * implementation lazily by reflection. The subclasses only swap ClassName to give preset defaults
 * for extract, check-out, view and send, while DllName keeps the base value. The singleton config
 * serializes these instances and stores them as JSON, so the public fields, Description included,
 * make up the saved file.
 */
using Briteza.Base.Object;
using Briteza.Base.Global;
using Briteza.Base.DataHandler;
using System;
using Briteza.Base.FunctionAssistant;

namespace Briteza.Pdm.ObjectRef
{
    /// <summary>
    /// 下载相关的配置
    /// </summary>
    public class DownloadCfg
    {
        public string Description = "如果不设置，则会自动采用默认的下载模式，如果设置了，则采用设置的方案。设置的类必须实现接口[IDownloadType]";
        public string DllName = "Briteza.Pdm.ObjectRef.dll";
        public string ClassName = "Briteza.Pdm.ObjectRef.Download_Normal";

        private IDownloadAssociation m_downloadAssociation;
        /// <summary>
        /// The names are checked on every call, even after an instance is cached. The first
        /// instance created successfully is kept, so later edits to DllName or ClassName do not
        /// rebuild it.
        /// </summary>
        public IDownloadAssociation GetAssociation()
        {
            if (string.IsNullOrEmpty(DllName) || string.IsNullOrEmpty(ClassName))
            {
                throw new ITMException(emErrorCodeLevel.warning,
                    "[DownloadCfg]配置不完整：" + Environment.NewLine
                    + "dll:" + DllName + Environment.NewLine
                    + "class:" + ClassName);
            }
            if (m_downloadAssociation == null)
            {
                // The cast with as yields null when the created object does not implement
                // IDownloadAssociation, and that case is reported just below.
                IDownloadAssociation downloadAssociation = ReflectHelper.CreateCoClass(DllName, ClassName) as IDownloadAssociation;

                if (downloadAssociation == null)
                {
                    throw new ITMException(emErrorCodeLevel.warning,
                        "[DownloadCfg]配置异常，必须实现接口[IDownloadAssociation]：" + Environment.NewLine
                        + "dll:" + DllName + Environment.NewLine
                        + "class:" + ClassName);
                }
                m_downloadAssociation = downloadAssociation; 
            }
            return m_downloadAssociation;
        }
    }

    public class DownloadCfg_Extract : DownloadCfg
    {
        public DownloadCfg_Extract()
        {
            ClassName = "Briteza.Pdm.ObjectRef.Download_Extract";
        }
    }

    public class DownloadCfg_Checkout: DownloadCfg
    {
        public DownloadCfg_Checkout()
        {
            ClassName = "Briteza.Pdm.ObjectRef.Download_Checkout";
        }
    }

    public class DownloadCfg_View : DownloadCfg
    {
        public DownloadCfg_View()
        {
            ClassName = "Briteza.Pdm.ObjectRef.Download_View";
        }
    }

    public class DownloadCfg_Send : DownloadCfg
    {
        public DownloadCfg_Send()
        {
            ClassName = "Briteza.Pdm.ObjectRef.Download_Send";
        }
    }
}
