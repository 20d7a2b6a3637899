using Autofac;

namespace CalvaLix.Common.Services
{
    /// <summary>
    /// App.InitIoc creates every exported implementation and lets it register its services.
    /// </summary>
    public interface IServicesRegistration
    {
        void Register(ContainerBuilder builder);
    }
}
