/*
 * Holds a two-factor token together with its lifetime and the UTC time it was sent, and computes
 * how much of that lifetime is left.
 */
using System;

namespace Veldabex.Core.DTO
{
    [Serializable]
    public class TwoFactorTokenData
    {
        public string Token { get; set; }

        public TimeSpan LifeTime { get; set; }

        public DateTimeOffset SentDateUtc { get; set; }

        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Stamps SentDateUtc with the current UTC time, so the lifetime starts counting at
        /// construction.
        /// </summary>
        public TwoFactorTokenData(string token, TimeSpan lifeTime)
        {
            Token = token;
            LifeTime = lifeTime;
            SentDateUtc = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Returns the lifetime minus the time elapsed since sending. For example, a 10-minute
        /// lifetime checked 4 minutes after sending gives 6 minutes. After expiry the result is
        /// negative, not zero.
        /// </summary>
        public TimeSpan RemainingTime()
        {
            return LifeTime - (DateTimeOffset.UtcNow - SentDateUtc);
        }
    }
}
