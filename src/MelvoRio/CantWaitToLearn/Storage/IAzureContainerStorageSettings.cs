/*
 * Exposes the account name, account key and blob service URL for Azure Blob Storage.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace MelvoRio.CantWaitToLearn.Storage
{
    public interface IAzureContainerStorageSettings
    {
        string AccountName { get; }
        string AccountKey { get; }
        string BlobServiceUrl { get; }
    }
}
