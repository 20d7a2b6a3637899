using System;
using System.Threading.Tasks;

namespace CalvaLix.Common.Services
{
    /// <summary>
    /// In-process messages: a push reaches every subscriber of exactly that message type.
    /// </summary>
    public interface ITriggerService
    {
        Task Push<T>(T value);

        void Subscribe<T>(object account, Action<T> action);

        void Unsubscribe<T>(object account, Action<T> action = null);

        void UnsubscribeFromAll(object account);
    }
}
