using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Storage {

    /// <summary>
    /// Simple structure that holds onto the settings required for Azure authentication and usage.
    /// https://learn.microsoft.com/en-us/javascript/api/%40azure/storage-blob/containerclient
    /// https://learn.microsoft.com/en-us/javascript/api/%40azure/storage-blob/storagesharedkeycredential
    ///
    /// Eventually, it would be better to implement a more sophisticated solution, 
    /// as these settings are not very secure to store in assets.
    /// </summary>
    [CreateAssetMenu(fileName = "AzureContainerStorageSettings", menuName = "CWTL/Azure Container Storage Settings")]
    public class AzureContainerStorageSettings : ScriptableObject, IAzureContainerStorageSettings
    {
        /// <summary>
        /// The name of the account
        /// Is configurable through the inspector window.
        /// </summary>
        [Header("Access/Shared Key - Account Name")]
        [SerializeField] protected string accountName = "ACCOUNT_NAME_PLACEHOLDER";

        /// <summary>
        /// The secret key for the account
        /// Is configurable through the inspector window.
        /// </summary>
        [Header("Access/Shared Key - Account Key")]
        [SerializeField] protected string accountKey = "ACCOUNT_KEY_PLACEHOLDER";

        /// <summary>
        /// The blob service address; empty means the account's own host on blob.core.windows.net.
        /// </summary>
        [SerializeField] protected string blobServiceUrl = "";

        /// <summary>
        /// Trimmed on read so stray whitespace typed in the inspector does not end up in the
        /// account name.
        /// </summary>
        public string AccountName { get => this.accountName.Trim(); }
        /// <summary>
        /// Trimmed on read for the same reason as the account name.
        /// </summary>
        public string AccountKey { get => this.accountKey.Trim(); }
        public string BlobServiceUrl { get => this.blobServiceUrl.Trim(); }
    }
}
