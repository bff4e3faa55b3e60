/*
 * Base file type that reports neither write-back nor signature support; subclasses such as
 * PdmFileType override both properties.
 */
namespace Briteza.Base.DataHandler
{
    /// <summary>
    /// 文件类型：是否支持反写、电子签名；基类都不支持
    /// </summary>
    public class BritezaFileType
    {
        public virtual bool IsSupportWrite
        {
            get { return false; }
        }

        public virtual bool IsSupportSignature
        {
            get { return false; }
        }
    }
}
