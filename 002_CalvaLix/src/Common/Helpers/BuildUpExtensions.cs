/*
 * Injects properties from the global container into an existing object, then lets it react through
 * OnBuiltUp once they are set.
 */
using Autofac;
using CalvaLix.Common.Services;

namespace CalvaLix.Common.Helpers
{
    public static class BuildUpExtensions
    {
        public static T BuildUp<T>(this T obj) where T : class
        {
            IContainer container = ContainerService.GetContainer();
            // Without a container yet, or for a null object, the object comes back as is.
            if (container is null || obj is null)
            {
                return obj;
            }

            container.InjectProperties(obj);

            if (obj is IBuildUpInitialize notifier)
            {
                notifier.OnBuiltUp();
            }

            return obj;
        }
    }
}
