/*
 * Reads and writes JSON objects as blobs in an Azure Blob Storage container over UnityWebRequest.
 * Initialize must run first, since URLs and request signing use the account name and key it copies
 * from the injected settings, and Reset clears them. Downloads are unsigned GETs that return null
 * on a 404 or any other failure, while uploads are PUTs signed with Shared Key authorization;
 * neither throws for request failures, they only log.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MelvoRio.CantWaitToLearn.Content;
using Zenject;
using System.Security.Cryptography;

namespace MelvoRio.CantWaitToLearn.Storage
{
	public class AzureContainerStorageService
	{
		[Inject]
		protected IAzureContainerStorageSettings azureContainerStorageSettings;

		public void Initialize()
		{
			azureContainerStorageAccountName = azureContainerStorageSettings.AccountName;
			azureContainerStorageAccountKey  = azureContainerStorageSettings.AccountKey;
		}

		public void Reset()
		{
			azureContainerStorageAccountName = null;
			azureContainerStorageAccountKey  = null;
		}

		protected string azureContainerStorageAccountName;
		protected string azureContainerStorageAccountKey;

		protected const string HEADER_X_MS_BLOB_TYPE   = "BlockBlob";
		protected const string HEADER_X_MS_VERSION = "2023-01-03";
		protected const string HEADER_CONTENT_TYPE = "application/json";

		protected string GetAzureContainerStorageUrl(string containerName, string fileName)
		{
			var serviceUrl = string.IsNullOrEmpty(azureContainerStorageSettings.BlobServiceUrl)
				? "https://" + azureContainerStorageAccountName + ".blob.core.windows.net"
				: azureContainerStorageSettings.BlobServiceUrl.TrimEnd('/');
			return serviceUrl + "/" + containerName + "/" + fileName;
		}

		public async UniTask<T> RetrieveObjectFromAzureBlobStorage<T>(string containerName, string fileName) where T : class
		{
			string url = GetAzureContainerStorageUrl(containerName, fileName);
			var request = UnityWebRequest.Get(url);

			try
			{
				await request.SendWebRequest();
			}
			catch (UnityWebRequestException unityWebRequestException)
			{
				// Awaiting the request throws UnityWebRequestException on failure; a 404 means the
				// blob does not exist and yields null without logging.
				if (unityWebRequestException.ResponseCode == 404) //file does not exist
				{
					return default;
				}

				// Other errors are logged and then fall through to the result check below, which
				// logs again and returns null.
				Debug.LogError($"Error when performing the request to download file {fileName} from Azure Blob Storage. Url: '{unityWebRequestException.UnityWebRequest.url}'. Error message: '{unityWebRequestException.Message}'. Response Code: '{unityWebRequestException.ResponseCode}'. Response Text: '{unityWebRequestException.Text}'");
			}

			if (request.result != UnityWebRequest.Result.Success)
			{
				Debug.LogError($"File {fileName} download from Azure Blob Storage failed: " + request.error);
			}
			else
			{
				Debug.Log($"File {fileName} downloaded successfully from Azure Blob Storage");

				// The body is decoded as UTF-8 and deserialized as JSON into T.
				return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(request.downloadHandler.data));
			}

			return null;
		}

		public async UniTask UploadObjectToAzureBlobStorage<T>(T objectToUpload, string containerName, string fileName) where T : class
		{
			string url = GetAzureContainerStorageUrl(containerName, fileName);

			byte[] data = SerializeObject(objectToUpload);

			UnityWebRequest request = UnityWebRequest.Put(url, data);
			// The content length signed in the headers is the UTF-8 byte count, which must match
			// the body that is sent.
			request = SetHeaders(request, containerName, fileName, data.Length);

			try
			{
				await request.SendWebRequest();
			}
			catch (UnityWebRequestException unityWebRequestException)
			{
				Debug.LogError($"Error when performing the request to upload file {fileName} to Azure Blob Storage. Url: '{unityWebRequestException.UnityWebRequest.url}'. Error message: '{unityWebRequestException.Message}'. Response Code: '{unityWebRequestException.ResponseCode}'. Response Text: '{unityWebRequestException.Text}'");
				return;
			}

			if (request.result != UnityWebRequest.Result.Success)
			{
				Debug.LogError($"File {fileName} upload to Azure Blob Storage failed: " + request.error);
			}
			else
			{
				Debug.Log($"File {fileName} uploaded successfully to Azure Blob Storage");
			}
		}

		protected byte[] SerializeObject<T>(T objectToSerialize)
		{
			string serializedObject = JsonConvert.SerializeObject(objectToSerialize);
			return Encoding.UTF8.GetBytes(serializedObject);
		}

		//https://learn.microsoft.com/en-us/rest/api/storageservices/create-or-replace-blob-headers?tabs=microsoft-entra-id
		protected UnityWebRequest SetHeaders(UnityWebRequest request, string containerName, string fileName, int contentLength)
		{
			var canonicalizedResources    = "/" + azureContainerStorageAccountName + "/" + containerName + "/" + fileName;
			// The same RFC 1123 timestamp is both signed and sent as x-ms-date, so it is computed
			// once.
			var headerXMsDate             = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			// The newline-separated fields follow the Shared Key layout: the verb, empty standard
			// headers apart from Content-Length and Content-Type, then the x-ms headers in sorted
			// order and the resource; each header sent below must carry exactly the value signed
			// here.
			var stringToSign              = $"{request.method}\n\n\n{contentLength}\n\n{HEADER_CONTENT_TYPE}\n\n\n\n\n\n\n" +
			                                $"x-ms-blob-type:{HEADER_X_MS_BLOB_TYPE}\nx-ms-date:{headerXMsDate}\nx-ms-version:{HEADER_X_MS_VERSION}\n{canonicalizedResources}";
			var authorizationHeader       = "SharedKey " + azureContainerStorageAccountName + ":" + GetHashFromString(stringToSign);

			request.SetRequestHeader("x-ms-date", headerXMsDate);
			request.SetRequestHeader("x-ms-version", HEADER_X_MS_VERSION);
			request.SetRequestHeader("Content-Type", HEADER_CONTENT_TYPE);
			request.SetRequestHeader("x-ms-blob-type", HEADER_X_MS_BLOB_TYPE);
			request.SetRequestHeader("Authorization", authorizationHeader);

			return request;
		}

		public string GetHashFromString(string stringToSign)
		{
			// The account key is held base64-encoded and decoded into the HMAC-SHA256 key; the
			// base64 signature of the UTF-8 string-to-sign goes into the Authorization header.
			byte[] signatureBytes = Convert.FromBase64String(azureContainerStorageAccountKey);
			byte[] stringToSignBytes = Encoding.UTF8.GetBytes(stringToSign);

			using (var hmacsha256 = new HMACSHA256(signatureBytes))
			{
				string signature = Convert.ToBase64String(hmacsha256.ComputeHash(stringToSignBytes));
				return signature;
			}
		}
	}
}
