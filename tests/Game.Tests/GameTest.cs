// Each test starts a new player: an empty scene, time at zero, a save folder of its own; the engine is
// one static world, so tests run one at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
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

        // The first values of the game's statics, taken before any test ran (a collection as a copy).
        private static List<KeyValuePair<FieldInfo, object>> _firstStatics;

        // As in a new process: every static of the game back to its first value (its singletons not made
        // yet, its static events without listeners, its registries empty).
        private static void ForgetGameStatics()
        {
            if (_firstStatics == null)
            {
                _firstStatics = new List<KeyValuePair<FieldInfo, object>>();
                foreach (Type type in typeof(LocManager).Assembly.GetTypes())
                {
                    if (type.IsGenericTypeDefinition)
                    {
                        continue;
                    }
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsInitOnly && !field.IsLiteral)
                        {
                            _firstStatics.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
                        }
                    }
                }
            }
            foreach (KeyValuePair<FieldInfo, object> first in _firstStatics)
            {
                first.Key.SetValue(null, Copy(first.Value));
            }
        }

        private static object Copy(object value)
        {
            if (value is ICollection && !(value is Array) && value.GetType().IsGenericType)
            {
                return Activator.CreateInstance(value.GetType(), value);
            }
            return value is Array ? ((Array)value).Clone() : value;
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
