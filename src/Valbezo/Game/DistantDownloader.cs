using System;
using System.Collections;
using UnityEngine;

namespace Valbezo.Game
{
    /// <summary>
    /// Downloads one address and hands the finished WWW (its text, or its error) to the callback given at
    /// construction. The download runs as a coroutine on the CoroutineDownloader.
    /// </summary>
    public class DistantDownloader
    {
        private Action<WWW> _callback;

        public DistantDownloader(Action<WWW> callback)
        {
            _callback = callback;
        }

        public void Download(string url)
        {
            CoroutineDownloader.Instance.StartCoroutine(DownloadCoroutine(url));
        }

        private IEnumerator DownloadCoroutine(string url)
        {
            Debug.Log("[DistantDownloader] Downloading " + url);
            WWW download = new WWW(url);
            yield return download;
            _callback(download);
        }
    }
}
