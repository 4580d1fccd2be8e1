using System;

namespace IntegrationClients.Http
{
    /// <summary>
    /// Stan uwierzytelnienia klienta REST: token dostępu, token odświeżania
    /// z datami wygaśnięcia oraz kod autoryzacji.
    /// </summary>
    public sealed class TokenSet
    {
        public string AccessToken { get; set; }
        public DateTime? AccessExpiresUtc { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? RefreshExpiresUtc { get; set; }
        public string AuthCode { get; set; }

        /// <summary>
        /// Shallow copy is enough because all members are strings and nullable dates.
        /// </summary>
        public TokenSet Clone() => (TokenSet)MemberwiseClone();
    }

    /// <summary>
    /// Magazyn tokenów klienta REST (np. pamięć, plik, baza).
    /// </summary>
    public interface ITokenStore
    {
        TokenSet Load();
        void Save(TokenSet tokens);
    }

    public sealed class InMemoryTokenStore : ITokenStore
    {
        private TokenSet _tokens;
        private readonly object _lock = new object();

        /// <summary>
        /// Copies on the way in and out so callers can't change stored state through shared
        /// references.
        /// </summary>
        public InMemoryTokenStore(TokenSet initial = null) { _tokens = initial?.Clone(); }
        /// <summary>
        /// Counts Save calls, including saves of null.
        /// </summary>
        public int SaveCount { get; private set; }

        public TokenSet Load()
        {
            lock (_lock) return _tokens?.Clone();
        }

        public void Save(TokenSet tokens)
        {
            lock (_lock)
            {
                _tokens = tokens?.Clone();
                SaveCount++;
            }
        }
    }
}
