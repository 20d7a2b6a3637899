/*
 * Holds the one Autofac container for the process; Set and SetContainer both replace it, and
 * GetContainer returns null until one is set.
 */
using Autofac;

namespace CalvaLix.Common.Helpers
{
    public static class ContainerService
    {
        private static IContainer _container;

        public static void Set(IContainer container)
        {
            _container = container;
        }

        public static void SetContainer(IContainer container)
        {
            _container = container;
        }

        public static IContainer GetContainer()
        {
            return _container;
        }
    }
}
