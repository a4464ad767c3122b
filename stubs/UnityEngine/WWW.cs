// Stand-in for UnityEngine.WWW (Unity 4 API): there is no network here. A file:// address is read for
// real (done at once); any other address fails with an error. A bundle whose file is already loaded gives
// no assetBundle, with Unity's error.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private readonly byte[] _bytes;
        private readonly string _error;
        private readonly string _url;

        private WWW(string url, bool asBundle)
        {
            _url = url;
            if (url == null || !url.StartsWith("file://", StringComparison.Ordinal))
            {
                _error = "Couldn't resolve host: no network on this player (" + url + ")";
                return;
            }
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            if (!File.Exists(path))
            {
                _error = "Couldn't open file " + path;
                return;
            }
            _bytes = File.ReadAllBytes(path);
            if (asBundle && AssetBundle.IsLoaded(Path.GetFileName(path)))
            {
                Debug.LogError("The asset bundle '" + url + "' can't be loaded because another asset bundle with the same files is already loaded.");
            }
            else if (asBundle)
            {
                assetBundle = new AssetBundle();
                assetBundle.name = Path.GetFileName(path);
            }
        }

        public WWW(string url) : this(url, false)
        {
        }

        /// <summary>
        /// version is ignored and nothing is cached, unlike Unity, which caches bundles by version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, true);
        }

        /// <summary>
        /// crc is ignored here; Unity fails a bundle whose CRC differs.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url, true);
        }

        public string url
        {
            get { return _url; }
        }

        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }

        public string error
        {
            get { return _error; }
        }

        public string text
        {
            get { return _bytes == null ? "" : System.Text.Encoding.UTF8.GetString(_bytes); }
        }

        public AssetBundle assetBundle { get; private set; }

        /// <summary>
        /// Frees nothing; Unity's releases the download.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
