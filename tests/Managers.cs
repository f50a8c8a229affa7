using System.Collections.Generic;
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
            if (manager is AuthorMgr)
            {
                string[] talkers = AuthorMiddleRsc.TTS_TALKER_LIST_KEY.Split(',');
                string[] languages = AuthorMiddleRsc.TTS_TALKER_LIST_LANGUAGE.Split(',');
                string[] genders = AuthorMiddleRsc.TTS_TALKER_LIST_GENDER.Split(',');
                Dictionary<string, string> language = new Dictionary<string, string>();
                Dictionary<string, string> gender = new Dictionary<string, string>();
                for (int i = 0; i < talkers.Length; i++)
                {
                    language.Add(talkers[i], languages[i]);
                    gender.Add(talkers[i], genders[i]);
                }
                typeof(AuthorMgr).GetField("talker_language", Private).SetValue(manager, language);
                typeof(AuthorMgr).GetField("talker_gender", Private).SetValue(manager, gender);
            }
            return manager;
        }
    }
}
