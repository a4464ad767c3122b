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
        /// <summary>
        /// Each test gets its own folder, so saves never carry over between tests.
        /// </summary>
        protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            // The statics are reset before the save path is set and the console captured, so the
            // game starts fresh and every line it writes lands in Log.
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

        // A field of a script, private or inherited, as the scene sets it.
        public static void Set(object target, string field, object value)
        {
            FieldOf(target.GetType(), field).SetValue(target, value);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)FieldOf(target.GetType(), field).GetValue(target);
        }

        public static void SetStatic(Type type, string field, object value)
        {
            FieldOf(type, field).SetValue(null, value);
        }

        private static FieldInfo FieldOf(Type type, string name)
        {
            // DeclaredOnly plus the walk up the base types reaches private fields of base classes,
            // which GetField on the derived type would not return. The nearest declaration wins
            // when a name is hidden.
            const BindingFlags fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, fields);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(type.Name, name);
        }

        // The first values of the game's statics, taken before any test ran (a collection as a copy).
        private static List<KeyValuePair<FieldInfo, object>> _firstStatics;

        // As in a new process: every static of the game back to its first value (its singletons not made
        // yet, its static events without listeners, its registries empty).
        private static void ForgetGameStatics()
        {
            // The values are taken once, on the first test, so every later test gets the values
            // from before any test ran.
            if (_firstStatics == null)
            {
                _firstStatics = new List<KeyValuePair<FieldInfo, object>>();
                foreach (Type type in typeof(LocManager).Assembly.GetTypes())
                {
                    // Statics of an open generic type cannot be read without type arguments.
                    if (type.IsGenericTypeDefinition)
                    {
                        continue;
                    }
                    // Running the static constructors first makes the kept values those of the
                    // initializers, not the type defaults.
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Consts cannot be set, and readonly statics are never set back; a
                        // readonly collection keeps whatever a test put in it.
                        if (!field.IsInitOnly && !field.IsLiteral)
                        {
                            _firstStatics.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
                        }
                    }
                }
            }
            foreach (KeyValuePair<FieldInfo, object> first in _firstStatics)
            {
                // The value is copied again on each restore, so a test filling a collection never
                // changes the kept value.
                first.Key.SetValue(null, Copy(first.Value));
            }
        }

        private static object Copy(object value)
        {
            // A generic collection is rebuilt through its constructor taking a collection, as with
            // List<T> or Dictionary<K,V>. An array is cloned shallowly; any other object stays the
            // same instance, with its contents not reset.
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
