// 替身：CAD集成（AutoCAD、CAXA、SolidWorks、Office）在此不可用。
// 本文件不改动文件，只在标准输出上说明会把哪些值或签名写入哪个文件。
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.Object;

namespace Briteza.Pdm.EngineIntegration
{
    public static class DrawingIntegration
    {
        /// <summary>
        /// 反写标题栏：键为文件，值为版次、版本、文件节点
        /// </summary>
        public static void Write_SameExt(Dictionary<string, IList<BritezaGraphNode>> _dctFileNodes)
        {
            foreach (KeyValuePair<string, IList<BritezaGraphNode>> kv in _dctFileNodes)
            {
                Console.WriteLine("[CAD替身] 反写 " + kv.Key + ": " + string.Join("; ", kv.Value.Select(o => _Describe(o.entity))));
            }
        }

        /// <summary>
        /// 电子签名：键为文件，值为签名
        /// </summary>
        public static void Signature_SameExt(Dictionary<string, IList<BritezaObject>> _dctFileSignatures)
        {
            foreach (KeyValuePair<string, IList<BritezaObject>> kv in _dctFileSignatures)
            {
                Console.WriteLine("[CAD替身] 签名 " + kv.Key + ": " + string.Join("; ", kv.Value.Select(_Describe)));
            }
        }

        private static string _Describe(BritezaObject _obj)
        {
            return _obj.GetKeyString() + " {" + string.Join(", ", _obj.properties.Select(o => o.Key + "=" + o.Value)) + "}";
        }
    }
}
