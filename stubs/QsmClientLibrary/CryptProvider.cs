// Stand-in for the licence client's own QsmClientLibrary, which is not to be had here.
// It always refuses: no licence decrypts with it, so the licence check stays in force.
using System.Security.Cryptography;

namespace QsmClientLibrary
{
    public static class CryptProvider
    {
        /// <summary>
        /// Refuses every licence block.
        /// </summary>
        public static void UnProtectData(byte[] cipher, out byte[] plainData, uint dwFlags)
        {
            plainData = null;
            throw new CryptographicException("QsmClientLibrary stand-in: licence data cannot be decrypted here.");
        }
    }
}
