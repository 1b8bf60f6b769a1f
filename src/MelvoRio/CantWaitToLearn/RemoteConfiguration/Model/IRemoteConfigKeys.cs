/*
 * Exposes a private key both as a string and as an RSA instance.
 */
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Security.Cryptography;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration.Model
{
    public interface IRemoteConfigKeys
    {
        string PrivateKeyString { get; }
        RSA PrivateKey { get; }
    }
}
