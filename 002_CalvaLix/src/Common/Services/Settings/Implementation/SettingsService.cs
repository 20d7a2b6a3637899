/*
 * Keeps one settings instance per type in memory, backed by the "settings" LiteDB collection. An
 * object is looked up by its type's full name, and a default one is created and inserted when none
 * is stored. Each instance handed out is watched, and every property change writes the whole
 * object back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Models;
using CalvaLix.Common.Services.Storage;

namespace CalvaLix.Common.Services.Settings.Implementation
{
    public class SettingsService : ISettingService
    {
        private readonly IStorageService _storageService;
        private IDatabaseCollection<SettingsBase> _settingsCollection;
        private readonly List<SettingsBase> _settings = new List<SettingsBase>();

        public SettingsService(IStorageService storageService)
        {
            _storageService = storageService;
            _settingsCollection = _storageService.GetDatabase(DatabaseType.LiteDb).GetCollection<SettingsBase>("settings");
        }

        public T GetSettings<T>() where T : SettingsBase
        {
            // Cached instances are matched by exact runtime type.
            var existing = _settings.FirstOrDefault(s => s.GetType() == typeof(T));
            if (existing != null)
                return (T)existing;

            var persisted = _settingsCollection.FindById(typeof(T).FullName) as T;
            if (persisted == null)
            {
                // Creating a default needs a public parameterless constructor on T.
                persisted = (T)Activator.CreateInstance(typeof(T));
                _settingsCollection.Insert(persisted);
            }

            _settings.Add(persisted);
            persisted.PropertyChanged += OnSettingsPropertyChanged;

            return persisted;
        }

        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Writes the entire object, not only the changed property.
                _settingsCollection.Update((SettingsBase)sender);
            }
            catch (Exception)
            {
                // Settings persistence is best-effort — the in-memory state is
                // the authoritative value for this session.
            }
        }

        /// <summary>
        /// Drops the stored collection, takes a fresh handle to it and empties the cache, so the
        /// next GetSettings of each type builds and inserts a new default.
        /// </summary>
        public void ResetSettings()
        {
            _storageService.GetDatabase(DatabaseType.LiteDb).DropCollection("settings");
            _settingsCollection = _storageService.GetDatabase(DatabaseType.LiteDb).GetCollection<SettingsBase>("settings");
            _settings.Clear();
        }
    }
}
