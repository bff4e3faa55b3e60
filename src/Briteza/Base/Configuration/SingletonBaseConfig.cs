/*
 * Gives each configuration subclass its own static instance, since a generic type's static field
 * is separate for each T.
 */
namespace Briteza.Base.Configuration
{
    /// <summary>
    /// 配置单例的基类
    /// </summary>
    public abstract class SingletonBaseConfig<T>
        where T : SingletonBaseConfig<T>, new()
    {
        private static T m_instance;

        public static T Instance
        {
            get
            {
                // With the default IsNeedInit of true, every read of Instance builds a new T; only
                // subclasses that return false reuse one.
                if (m_instance == null || m_instance.IsNeedInit())
                {
                    m_instance = new T();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// 每次取实例时是否重新初始化；不需要时一直使用已有的实例
        /// </summary>
        public virtual bool IsNeedInit()
        {
            return true;
        }
    }
}
