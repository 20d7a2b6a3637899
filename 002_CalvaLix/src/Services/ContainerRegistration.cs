/*
 * Registers the application's services with an Autofac container builder, each as a single shared
 * instance per container. Most are exposed only through an interface. The recorder and handler
 * types are exposed only as their own class. The five notification channels are exposed both as
 * themselves and as INotificationChannel, so a request for all channels returns each of them.
 */
using Autofac;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Common.Services.Settings.Implementation;
using CalvaLix.Common.Services.Storage;
using CalvaLix.Common.Services.Storage.Implementation;
using CalvaLix.Services.Favicons;
using CalvaLix.Services.Favicons.Implementation;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Monitoring.Implementation;
using CalvaLix.Services.Notifications;
using CalvaLix.Services.Notifications.Implementation;
using CalvaLix.Services.StatusServer;
using CalvaLix.Services.StatusServer.Implementation;
using CalvaLix.Services.Stats;
using CalvaLix.Services.Stats.Implementation;
using CalvaLix.Services.Updates;
using CalvaLix.Services.Updates.Implementation;
using CalvaLix.Common.Services.Implementation;

namespace CalvaLix.Services
{
    public class ContainerRegistration : IServicesRegistration
    {
        public ContainerRegistration() { }

        /// <summary>
        /// Constructor dependencies are resolved when a service is first requested, so a type may
        /// be registered before the services it depends on.
        /// </summary>
        public void Register(ContainerBuilder builder)
        {
            // An existing object is handed in as is, so the container does not construct it and
            // every resolve returns that same reference.
            builder
                .RegisterInstance<IAppInfoService>(AppInfoProvider.Instance)
                .As<IAppInfoService>()
                .SingleInstance();

            builder.RegisterType<LiteDbStorageService>()
                .As<IStorageService>()
                .SingleInstance();

            builder.RegisterType<SettingsService>()
                .As<ISettingService>()
                .SingleInstance();

            builder.RegisterType<TriggerService>()
                .As<ITriggerService>()
                .SingleInstance();

            builder.RegisterType<UpdateService>()
                .As<IUpdateService>()
                .SingleInstance();

            builder.RegisterType<StatsService>()
                .As<IStatsService>()
                .SingleInstance();

            // Registered AsSelf only, so it must be requested by its concrete type, and no
            // interface lookup will find it.
            builder.RegisterType<StatsRecorder>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<HeartbeatService>()
                .As<IHeartbeatService>()
                .SingleInstance();

            builder.RegisterType<HeartbeatRecorder>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<HeatmapService>()
                .As<IHeatmapService>()
                .SingleInstance();

            builder.RegisterType<MonitoringService>()
                .As<ISitesService>()
                .SingleInstance();

            builder.RegisterType<FaviconService>()
                .As<IFaviconService>()
                .SingleInstance();

            builder.RegisterType<NotificationService>()
                .As<INotificationService>()
                .SingleInstance();

            builder.RegisterType<StatusServerService>()
                .As<IStatusServerService>()
                .SingleInstance();

            builder.RegisterType<UpdateNotificationHandler>()
                .AsSelf()
                .SingleInstance();

            // Both services share one registration, so with SingleInstance, resolving the concrete
            // class and resolving it through the channel list return the same object.
            builder.RegisterType<PopupNotificationService>()
                .AsSelf()
                .As<INotificationChannel>()
                .SingleInstance();

            builder.RegisterType<EmailNotificationService>()
                .AsSelf()
                .As<INotificationChannel>()
                .SingleInstance();

            builder.RegisterType<WebhookNotificationService>()
                .AsSelf()
                .As<INotificationChannel>()
                .SingleInstance();

            builder.RegisterType<TelegramNotificationService>()
                .AsSelf()
                .As<INotificationChannel>()
                .SingleInstance();

            // As the last INotificationChannel registration, this is what Autofac returns when one
            // INotificationChannel is resolved instead of a collection.
            builder.RegisterType<LocalAppNotificationService>()
                .AsSelf()
                .As<INotificationChannel>()
                .SingleInstance();
        }
    }
}
