/*
 * Same settings behaviour as DepoSettings, adding no members of its own.
 */
namespace TalviTec.MediaDEPO.Author.SettingsManager
{
	public class LiveSettings: DepoSettings
	{
		public LiveSettings()
		{
		}
	}
}
