using System;

namespace LanviVex.Utils
{
    /// <summary>
    /// A subscription that starts listening on Subscribe and stops on Dispose
    /// </summary>
    public interface ISubscription : IDisposable
    {
        void Subscribe();

        bool HasSubscribed { get; }

        ScopedExtensionRepository ExtensionRepository { get; }
    }
}
