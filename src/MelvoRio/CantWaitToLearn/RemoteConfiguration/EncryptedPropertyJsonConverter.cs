/*
 * Turns EncryptedProperty fields into plain text while Json.NET reads the remote config, and back
 * into ciphertext when it is written. The one key given to the constructor serves both ways, since
 * an RSA private key also holds its public half.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
    /// <summary>
    /// Reads an EncryptedProperty from a base64 string of RSA-OAEP-SHA256 ciphertext made with the
    /// public half of the stage's key pair, and decrypts it with the private key. Writing encrypts
    /// again, so a serialized config can be read back.
    /// </summary>
    public class EncryptedPropertyJsonConverter : JsonConverter
    {
        private static readonly RSAEncryptionPadding Padding = RSAEncryptionPadding.OaepSHA256;

        private readonly RSA privateKey;

        public EncryptedPropertyJsonConverter(RSA privateKey)
        {
            this.privateKey = privateKey;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EncryptedProperty);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // A number or a still-wrapped {"$encrypt": ...} object fails here, naming its JSON
            // path.
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException($"Expected a base64 string for an encrypted property at '{reader.Path}'.");
            }

            if (privateKey == null)
            {
                throw new JsonSerializationException($"No private key to decrypt '{reader.Path}'.");
            }

            // Text that is not valid base64 throws FormatException, and ciphertext made for
            // another key or padding throws CryptographicException from Decrypt; neither is caught
            // here.
            var cipher = Convert.FromBase64String((string)reader.Value);
            var plain = privateKey.Decrypt(cipher, Padding);
            return new EncryptedProperty { Value = Encoding.UTF8.GetString(plain) };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var property = (EncryptedProperty)value;
            if (property?.Value == null)
            {
                writer.WriteNull();
                return;
            }

            // OAEP padding is randomized, so each write gives different base64 even for the same
            // Value; reading it back still gives that Value.
            var cipher = privateKey.Encrypt(Encoding.UTF8.GetBytes(property.Value), Padding);
            writer.WriteValue(Convert.ToBase64String(cipher));
        }
    }
}
