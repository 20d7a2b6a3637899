/*
 * Contract for reading settings objects by type, each a SettingsBase, and for resetting them.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Common.Services.Settings
{
    public interface ISettingService
    {
        T GetSettings<T>() where T : SettingsBase;

        void ResetSettings();
    }
}
