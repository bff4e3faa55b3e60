/*
 * Represents a typed business object with a string property bag and value equality on type and id.
 * Reads never fail: a missing bag, key or value reads as empty text, and writes create the bag on
 * demand with case-insensitive keys.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Base.Object
{
    /// <summary>
    /// 业务对象：类型+ID确定一个对象，属性名不区分大小写
    /// </summary>
    public class BritezaObject
    {
        public long id { get; set; }

        public string type { get; set; }

        public Dictionary<string, string> properties { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 获取属性值，没有该属性时返回空字符串
        /// </summary>
        public string GetPropVal(string _strName)
        {
            string strValue;
            if (properties == null || !properties.TryGetValue(_strName, out strValue) || strValue == null)
            {
                return "";
            }
            return strValue;
        }

        public void SetPropVal(string _strName, string _strValue)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            properties[_strName] = _strValue;
        }

        /// <summary>
        /// 追加属性
        /// </summary>
        /// <param name="_dctProp">属性</param>
        /// <param name="_bOverwrite">已有的属性是否覆盖</param>
        public void AppendProp(IDictionary<string, string> _dctProp, bool _bOverwrite)
        {
            if (_dctProp == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> kv in _dctProp)
            {
                // Without overwrite, only missing or empty values are filled: with name=A present,
                // appending name=B and color=red keeps A and adds color.
                if (_bOverwrite || GetPropVal(kv.Key).Length == 0)
                {
                    SetPropVal(kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// 对象的键：类型.ID
        /// </summary>
        public string GetKeyString()
        {
            // For type PdmDrawingRev and id 1 this gives PdmDrawingRev.1.
            return type + "." + id;
        }

        public override bool Equals(object _obj)
        {
            BritezaObject obj = _obj as BritezaObject;
            return obj != null && obj.id == id && string.Equals(obj.type, type, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Hashing on id alone agrees with Equals; objects of different types with the same id
            // share a hash but are not equal.
            return id.GetHashCode();
        }
    }
}
