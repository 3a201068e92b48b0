/*
 * Keeps the last chosen folder as a per-user setting, read and written by key through one
 * synchronized instance that every caller shares; until it is first set, the value is an empty
 * string.
 */
using System.Configuration;

namespace StalkerExtractor2
{
    /// <summary>
    /// The user's settings, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastFolder
        {
            get { return (string)this["LastFolder"]; }
            set { this["LastFolder"] = value; }
        }
    }
}
