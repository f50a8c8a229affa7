using System.Reflection;
using System.Runtime.Serialization;
using TalviTec.MediaDEPO.Author.ProjectManager;

namespace TalviTec.MediaDEPO.Author.Tests
{
    /// <summary>
    /// Makes a manager behind the licence check: the object is made without its constructor, and then
    /// exactly what the constructors do after ValidateLicence is done through reflection.
    /// </summary>
    internal static class Managers
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        internal static T Create<T>() where T : DepoMgr
        {
            T manager = (T)FormatterServices.GetUninitializedObject(typeof(T));
            typeof(DepoMgr).GetMethod("Initialize", Private).Invoke(manager, new object[] { null });
            if (manager is ToolMgr)
            {
                typeof(ToolMgr).GetField("isOtherProcessConvert", Private).SetValue(manager, true);
                typeof(ToolMgr).GetMethod("Initialize", Private).Invoke(manager, new object[] { null });
            }
            return manager;
        }
    }
}
