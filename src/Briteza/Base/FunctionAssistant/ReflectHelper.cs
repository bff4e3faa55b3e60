/*
 * Creates an object by class name from a DLL in the program folder.
 */
using System;
using System.IO;
using System.Reflection;
using Briteza.Base.Global;

namespace Briteza.Base.FunctionAssistant
{
    public static class ReflectHelper
    {
        /// <summary>
        /// 创建程序目录下dll中的类；dll已加载时用已加载的程序集
        /// </summary>
        public static object CreateCoClass(string _strDllName, string _strClassName)
        {
            Assembly assembly = null;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Compares the simple assembly name with the DLL name minus its extension,
                // ignoring case, so Foo.Bar.dll matches an assembly named Foo.Bar already in the
                // domain.
                if (loaded.GetName().Name.Equals(Path.GetFileNameWithoutExtension(_strDllName), StringComparison.OrdinalIgnoreCase))
                {
                    assembly = loaded;
                    break;
                }
            }
            assembly = assembly ?? Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _strDllName));
            // Needs the namespace-qualified class name; an unknown name raises ITMException
            // instead of returning null, and CreateInstance needs a public parameterless
            // constructor.
            Type type = assembly.GetType(_strClassName);
            if (type == null)
            {
                throw new ITMException(emErrorCodeLevel.Error, "找不到类:" + _strClassName + "[" + _strDllName + "]");
            }
            return Activator.CreateInstance(type);
        }
    }
}
