/*
 * Wraps a raw object and forwards property and key reads to it, returning empty text when none is
 * held.
 */
using Briteza.Base.Object;

namespace Briteza.Base.ObjectRef
{
    /// <summary>
    /// 对象引用的基类
    /// </summary>
    public class BritezaObjectRef
    {
        public BritezaObject rawObject;

        public BritezaObjectRef()
        {
        }

        public BritezaObjectRef(BritezaObject _objRaw)
        {
            rawObject = _objRaw;
        }

        public string GetPropVal(string _strName)
        {
            return rawObject == null ? "" : rawObject.GetPropVal(_strName);
        }

        public string GetKeyString()
        {
            return rawObject == null ? "" : rawObject.GetKeyString();
        }

        /// <summary>
        /// 不含'.'的键，用作文件夹名称
        /// </summary>
        public string GetKeyString2()
        {
            // Every dot is replaced, so PdmDrawingRev.1 becomes PdmDrawingRev_1, including any
            // dots in the type name.
            return GetKeyString().Replace(".", "_");
        }

        /// <summary>
        /// 显示用的标签：名称[键]
        /// </summary>
        public string GetLabel()
        {
            // With no raw object the label is just [].
            return GetPropVal("name") + "[" + GetKeyString() + "]";
        }
    }
}
