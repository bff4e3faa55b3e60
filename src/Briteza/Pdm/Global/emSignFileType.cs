/*
 * Values follow declared order, from eSFT_DWG as 0 to ESFT_SW as 4.
 */
namespace Briteza.Pdm.Global
{
    /// <summary>
    /// 支持电子签名的文件类型
    /// </summary>
    public enum emSignFileType
    {
        eSFT_DWG,
        eSFT_EXB,
        eSFT_XLS,
        eSFT_DOC,
        ESFT_SW
    }
}
