using System.Security.Cryptography;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration.Model
{
    /// <summary>
    /// Per-stage key asset (Resources "RemoteConfigKeys/RemoteConfigKeys-{Stage}") holding the PEM
    /// private key that decrypts the encrypted fields of the remote config.
    /// </summary>
    public class RemoteConfigKeys : ScriptableObject, IRemoteConfigKeys
    {
        [SerializeField] private string privateKey = "";

        private RSA rsa;

        public string PrivateKeyString => privateKey;

        /// <summary>
        /// Parsed once from the PEM text; null when no key is set.
        /// </summary>
        public RSA PrivateKey
        {
            get
            {
                if (rsa == null && !string.IsNullOrWhiteSpace(privateKey))
                {
                    rsa = RSA.Create();
                    rsa.ImportFromPem(privateKey);
                }

                return rsa;
            }
        }
    }
}
