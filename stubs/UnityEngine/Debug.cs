// Stand-in for UnityEngine.Debug (Unity 4 API): each message is one line on standard output.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.Out.WriteLine(message);
        }

        /// <summary>
        /// The context is ignored here; in Unity it names the object that the console entry points
        /// to.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            System.Console.Out.WriteLine("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            System.Console.Out.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }
    }
}
