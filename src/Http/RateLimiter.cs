/*
 * Token bucket that limits calls to WaitAsync. Tokens refill continuously at perMinute / 60 per
 * second up to the burst capacity. Each successful wait takes one token. When none is available,
 * the caller sleeps for the time the missing fraction needs and then rechecks under the lock. The
 * clock and the delay can be replaced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IntegrationClients.Http
{
    /// <summary>
    /// Prosty token bucket. Zegar i opóźnienie są wstrzykiwalne (testy).
    /// </summary>
    public sealed class RateLimiter
    {
        private readonly double _capacity;
        private readonly double _perSecond;
        private readonly Func<DateTime> _utcNow;
        private readonly Func<TimeSpan, CancellationToken, Task> _delay;
        private double _tokens;
        private DateTime _last;
        private readonly object _lock = new object();

        public RateLimiter(int perMinute, int burst, Func<DateTime> utcNow = null,
            Func<TimeSpan, CancellationToken, Task> delay = null)
        {
            if (perMinute <= 0) throw new ArgumentOutOfRangeException("perMinute");
            // The bucket starts full, so up to burst calls pass at once.
            _capacity = Math.Max(1, burst);
            _perSecond = perMinute / 60.0;
            _utcNow = utcNow ?? (() => DateTime.UtcNow);
            _delay = delay ?? ((t, ct) => Task.Delay(t, ct));
            _tokens = _capacity;
            _last = _utcNow();
        }

        public async Task WaitAsync(CancellationToken ct = default(CancellationToken))
        {
            while (true)
            {
                TimeSpan wait;
                lock (_lock)
                {
                    DateTime now = _utcNow();
                    // Clamped at zero so a clock stepping backwards cannot remove tokens.
                    double elapsed = Math.Max(0, (now - _last).TotalSeconds);
                    _last = now;
                    _tokens = Math.Min(_capacity, _tokens + elapsed * _perSecond);
                    if (_tokens >= 1)
                    {
                        _tokens -= 1;
                        return;
                    }
                    // Example at 60 per minute (1 per second) with 0.25 tokens left: the wait is
                    // 0.75 s.
                    wait = TimeSpan.FromSeconds((1 - _tokens) / _perSecond);
                }
                // The sleep happens outside the lock, and the loop rechecks because other callers
                // may take the token in the meantime.
                await _delay(wait, ct).ConfigureAwait(false);
            }
        }
    }
}
