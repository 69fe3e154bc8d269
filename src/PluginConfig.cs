/*
 * Settings holder with log folder, version text and internal error message.
 */
namespace GarlaRen
{
    public class PluginConfig
    {
        public string LogFolder { get; set; }
        public string Version { get; set; }
        public string InternalErrorMessage { get; set; }
    }
}
