namespace CalvaLix.Common.Services
{
    /// <summary>
    /// Told by BuildUp once its properties have been injected.
    /// </summary>
    public interface IBuildUpInitialize
    {
        void OnBuiltUp();
    }
}
