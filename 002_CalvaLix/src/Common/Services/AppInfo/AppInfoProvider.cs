/*
 * Holds one app-info service for global access. Instance stays null until Set is called, and each
 * call to Set replaces it.
 */
namespace CalvaLix.Common.Services.AppInfo
{
    public static class AppInfoProvider
    {
        private static IAppInfoService _instance;

        public static IAppInfoService Instance => _instance;

        private static void SetService(IAppInfoService service)
        {
            _instance = service;
        }

        public static void Set(IAppInfoService service)
        {
            SetService(service);
        }
    }
}
