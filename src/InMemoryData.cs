/*
 * Bundles a GlobalCache and a UserSettings, both created per instance.
 */
namespace RalveLix
{
    public class InMemoryData
    {
        public GlobalCache globalCache = new GlobalCache();
        public UserSettings userSettings = new UserSettings();
    }
}
