// Stand-in for Davinci (image loader): reads or downloads an image (HttpClient), optionally caches it under persistentDataPath, and sets it as the target Image's sprite on the main loop.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIns.OtherLibs;
using UnityEngine;
using UnityEngine.UI;

public class Davinci
{
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

    private string url;
    private Image targetImage;
    private bool cached = true;
    private bool enableLog;
    private Action onLoaded;
    private Action onEnd;
    private Action<string> onError;

    private static string CacheFolder => Path.Combine(Application.persistentDataPath, "davinci");

    public static Davinci get()
    {
        return new Davinci();
    }

    public Davinci load(string url)
    {
        this.url = url;
        return this;
    }

    public Davinci into(Image image)
    {
        targetImage = image;
        return this;
    }

    /// <summary>Nothing is drawn headless, so there is no fade to time.</summary>
    public Davinci setFadeTime(float fadeTime)
    {
        // The argument is ignored here; the real Davinci uses it as the length of the fade-in it
        // plays on the target Image once the sprite is set.
        return this;
    }

    public Davinci setCached(bool cached)
    {
        this.cached = cached;
        return this;
    }

    public Davinci setEnableLog(bool enableLog)
    {
        this.enableLog = enableLog;
        return this;
    }

    public Davinci withLoadedAction(Action action)
    {
        onLoaded = action;
        return this;
    }

    public Davinci withErrorAction(Action<string> action)
    {
        onError = action;
        return this;
    }

    public Davinci withEndAction(Action action)
    {
        onEnd = action;
        return this;
    }

    /// <summary>Local paths (or file://) are read directly; http(s) goes through the cache when enabled. Callbacks run on the main loop.</summary>
    public void start()
    {
        SynchronizationContext context = MainThreadPost.Capture();
        if (string.IsNullOrEmpty(url))
        {
            Fail("Url has not been set. Use 'load' function to set image url.");
            return;
        }
        if (targetImage == null)
        {
            Fail("Target has not been set. Use 'into' function to set target component.");
            return;
        }
        Log("Loading " + url);
        Task.Run(async () =>
        {
            try
            {
                byte[] data = await ReadAsync();
                MainThreadPost.Post(context, () => Apply(data));
            }
            catch (Exception e)
            {
                MainThreadPost.Post(context, () => Fail(e.Message));
            }
        });
    }

    public static void ClearAllCachedFiles()
    {
        if (Directory.Exists(CacheFolder))
        {
            Directory.Delete(CacheFolder, true);
        }
    }

    private async Task<byte[]> ReadAsync()
    {
        bool remote = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        if (!remote)
        {
            string path = uri != null && uri.IsFile ? uri.LocalPath : url;
            return await File.ReadAllBytesAsync(path);
        }

        string cacheFile = Path.Combine(CacheFolder, CacheName(url));
        if (cached && File.Exists(cacheFile))
        {
            Log("Loading from cache " + cacheFile);
            return await File.ReadAllBytesAsync(cacheFile);
        }

        using HttpResponseMessage response = await client.GetAsync(uri);
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}");
        }
        byte[] data = await response.Content.ReadAsByteArrayAsync();
        if (cached)
        {
            Directory.CreateDirectory(CacheFolder);
            await File.WriteAllBytesAsync(cacheFile, data);
        }
        return data;
    }

    private void Apply(byte[] data)
    {
        if (targetImage == null)
        {
            Fail("Target was destroyed before the image loaded.");
            return;
        }
        var texture = new Texture2D(2, 2);
        if (!texture.LoadImage(data))
        {
            Fail("The data at '" + url + "' is not an image.");
            return;
        }
        targetImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        Log("Loaded " + url);
        onLoaded?.Invoke();
        onEnd?.Invoke();
    }

    private void Fail(string message)
    {
        Log("Error: " + message);
        onError?.Invoke(message);
        onEnd?.Invoke();
    }

    private void Log(string message)
    {
        if (enableLog)
        {
            Debug.Log("[Davinci] " + message);
        }
    }

    private static string CacheName(string url)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(url));
        return Convert.ToHexString(hash);
    }
}
