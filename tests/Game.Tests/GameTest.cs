// Each test starts a new player: an empty scene, time at zero, a save folder of its own; the engine is
// one static world, so tests run one at a time.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class GameTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Log = new StringWriter();
        protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            PlayerLoop.Reset();
            ForgetGameStatics();
            Application.persistentDataPath = SaveFolder;
            Console.SetOut(Log);
        }

        // A GameObject as a scene would hold it: its serialized references wired by the prefab stand-in.
        protected static T Add<T>(string name) where T : Component
        {
            return PlayerLoop.Create(name, false, typeof(T)).GetComponent<T>();
        }

        // As in a new process: the game's singletons are not made yet and its static events have no listener.
        private static void ForgetGameStatics()
        {
            foreach (Type type in typeof(LocManager).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    bool singleton = field.FieldType == type && field.Name.TrimStart('_').ToLowerInvariant() == "instance";
                    if (!field.IsInitOnly && !field.IsLiteral && (singleton || typeof(Delegate).IsAssignableFrom(field.FieldType)))
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            PlayerLoop.Reset();
            if (Directory.Exists(SaveFolder))
            {
                Directory.Delete(SaveFolder, true);
            }
        }
    }
}
