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

        // As in a new process: every static of the game back to its first value (its singletons not made
        // yet, its static events without listeners).
        private static void ForgetGameStatics()
        {
            foreach (Type type in typeof(LocManager).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                bool mutable = false;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsLiteral)
                    {
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                        mutable = true;
                    }
                }
                if (mutable && type.TypeInitializer != null)
                {
                    type.TypeInitializer.Invoke(null, null);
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
