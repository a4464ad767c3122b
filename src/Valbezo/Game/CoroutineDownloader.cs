using UnityEngine;

namespace Valbezo.Game
{
    /// <summary>
    /// Runs the downloads of DistantDownloader as coroutines. VersionedFileManager adds one to a GameObject of
    /// its own; the first one alive serves every download and is kept across level loads, so that loading a
    /// level does not cut a download short.
    /// </summary>
    public class CoroutineDownloader : MonoBehaviour
    {
        private static CoroutineDownloader _instance = null;

        public static CoroutineDownloader Instance
        {
            get
            {
                if (_instance == null)
                {
                    new GameObject("CoroutineDownloader").AddComponent<CoroutineDownloader>();
                }
                return _instance;
            }
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
