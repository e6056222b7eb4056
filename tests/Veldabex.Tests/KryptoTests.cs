/*
 * Round-trips a plaintext shaped like a connection string through Krypto with each symmetric
 * provider, and checks that a wrong key neither restores the text nor leaves Success true. Success
 * and ErrorMsg are per-instance results of the last call.
 */
using Veldabex.DataAccess;
using Xunit;

namespace Veldabex.Tests
{
    public class KryptoTests
    {
        private const string Plain = "Data Source=db;User ID=veldabex;Password=geheim";

        [Theory]
        [InlineData(Krypto.KryptoSymmetricProviderEnum.DES)]
        [InlineData(Krypto.KryptoSymmetricProviderEnum.TripleDES)]
        [InlineData(Krypto.KryptoSymmetricProviderEnum.RC2)]
        [InlineData(Krypto.KryptoSymmetricProviderEnum.Rijndael)]
        public void EncryptsAndDecryptsBackWithEachProvider(Krypto.KryptoSymmetricProviderEnum provider)
        {
            var krypto = new Krypto();
            string encrypted = krypto.EncryptStringToString(Plain, "schluessel", true, true, provider);

            // ErrorMsg is the assertion message, so a failing provider reports why.
            Assert.True(krypto.Success, krypto.ErrorMsg);
            Assert.NotEqual(Plain, encrypted);
            // A fresh instance decrypts, so the round trip cannot depend on state kept by the
            // encrypting instance.
            Assert.Equal(Plain, new Krypto().DecryptStringToString(encrypted, "schluessel", true, false, provider));
        }

        [Fact]
        public void RefusesAWrongKey()
        {
            string encrypted = new Krypto().EncryptStringToString(Plain, "schluessel", true, false, Krypto.KryptoSymmetricProviderEnum.Rijndael);

            var krypto = new Krypto();
            string decrypted = krypto.DecryptStringToString(encrypted, "falsch", true, true, Krypto.KryptoSymmetricProviderEnum.Rijndael);

            Assert.NotEqual(Plain, decrypted);
            // On the wrong key, the failure shows in Success rather than as an exception.
            Assert.False(krypto.Success);
        }
    }
}
