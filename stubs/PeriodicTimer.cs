// Stand-in for System.Threading.PeriodicTimer, which is .NET 6 and not in net48: only what PetForm
// calls. One wait at a time may be pending, as with the real type; a tick that finds no wait is kept
// for the next one.
namespace System.Threading
{
    using System.Threading.Tasks;

    public sealed class PeriodicTimer
    {
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private TaskCompletionSource<bool> _espera;
        private CancellationTokenRegistration _registro;
        private bool _tickPendiente;

        public PeriodicTimer(TimeSpan period)
        {
            _timer = new Timer(_ => Tick(), null, period, period);
        }

        /// <summary>
        /// Returns Task&lt;bool&gt;, not the real type's ValueTask&lt;bool&gt;. This stub has no
        /// Dispose, so a wait never ends with false, as the real timer's waits do once it is
        /// disposed.
        /// </summary>
        public Task<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                if (_espera != null)
                    throw new InvalidOperationException("Only one wait on a PeriodicTimer may be pending at a time.");
                if (cancellationToken.IsCancellationRequested)
                    return Task.FromCanceled<bool>(cancellationToken);
                if (_tickPendiente)
                {
                    _tickPendiente = false;
                    return Task.FromResult(true);
                }
                var espera = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _espera = espera;
                _registro = cancellationToken.Register(() =>
                {
                    lock (_lock)
                    {
                        if (_espera == espera) _espera = null;
                    }
                    espera.TrySetCanceled(cancellationToken);
                });
                return espera.Task;
            }
        }

        private void Tick()
        {
            TaskCompletionSource<bool> espera;
            CancellationTokenRegistration registro;
            lock (_lock)
            {
                espera = _espera;
                registro = _registro;
                _espera = null;
                _registro = default;
                if (espera == null) _tickPendiente = true;
            }
            registro.Dispose();
            espera?.TrySetResult(true);
        }
    }
}
