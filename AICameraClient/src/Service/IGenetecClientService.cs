/*
 * Declares a disposable workspace service that raises custom-event notifications and sends a typed
 * request, returning a task for a typed response within a timeout.
 */
using Genetec.Sdk.Workspace.Services;
using System;
using System.Threading.Tasks;

namespace AICameraClient.Service
{
    public interface IGenetecClientService : IService, IDisposable
    {
        event EventHandler<GenetecClientServiceCeEventArgs> NotificationCustomEvent;

        Task<TResponse> SendMessage<TRequest, TResponse>(TRequest request, TimeSpan timeout);
    }
}
