/*
 * Keeps one static settings instance holding the back-end address; InitSettings replaces it, and
 * Current is null until InitSettings has run.
 */
namespace JalsaLor.Common.Common
{
    public class Settings
    {
        static Settings _settings;

        public string BackEndIp { get; set; }

        public static void InitSettings( string ipAddress)
        {
            _settings = new Settings();
            _settings.BackEndIp = ipAddress;
        }
        public static Settings Current
        {
            get
            {
                return _settings;
            }
        }

    }
}
