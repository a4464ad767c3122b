// A mission level as its scene holds it: objects built under an inactive root, their serialized fields set as
// the scene sets them, then the level opens (Awake, OnEnable; Start at the next frame). The WaveManager loads the
// game's shipped wave patterns (src/Assets/Resources/Waves).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public abstract class MissionTest : GameTest, IDisposable
    {
        protected GameObject Level;

        // Whatever a test checks, the game must not have thrown on the way (the player logs and goes on).
        void IDisposable.Dispose()
        {
            // The log is taken before the teardown and the assert comes after it, so the teardown
            // runs even when the check fails.
            string log = Log.ToString();
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        protected MissionTest()
        {
            // A fixed seed makes the random draws repeat from one run to the next.
            UnityEngine.Random.seed = 7;
            PlayerLoop.Frame(); // a mission is never the first scene of the run
            Level = new GameObject("Level");
            // The root is built inactive so nothing under it wakes before Open.
            Level.SetActive(false);
        }

        // The level loads as the menus load it: the loading screen shows until the waves' scene is ready; only what
        // DontDestroyOnLoad keeps stays, and the level's objects are built anew.
        protected void Load(string level)
        {
            LoadingSceneManager.StartLoadingLevel(level);
            // After this frame the old scene, and the former Level with it, is gone, so a fresh
            // inactive root takes its place.
            PlayerLoop.Frame();
            Level = new GameObject("Level");
            Level.SetActive(false);
        }

        protected void Open()
        {
            // Everything under Level wakes here: Awake and OnEnable now, and Start at the next
            // frame.
            Level.SetActive(true);
        }

        protected GameObject Node(string name, Vector3 position, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name);
            // With no parent given, the node goes under Level and waits for Open. Its position is
            // in world space.
            go.transform.parent = parent ?? Level.transform;
            go.transform.position = position;
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        protected T Node<T>(string name, Vector3 position) where T : Component
        {
            return Node(name, position, null, typeof(T)).GetComponent<T>();
        }

        protected static GameObject Prefab(string name, params Type[] components)
        {
            // A prefab is not under Level; it stays an asset until it is copied.
            return PlayerLoop.Create(name, true, components);
        }

        protected static Pool NewPool(GameObject prefab, int size, bool autoDispose)
        {
            Pool pool = new Pool();
            pool.Prefab = prefab;
            pool.PoolSize = size;
            pool.AutoDisposablePool = autoDispose;
            return pool;
        }

        protected static HittableProperties Hp(int max)
        {
            HittableProperties hp = new HittableProperties();
            hp.maxHitPoint = max;
            hp.hitPoint = max;
            return hp;
        }

        protected static AudioClip Clip()
        {
            // AudioClip has no public constructor, so the non-public one is called.
            return (AudioClip)Activator.CreateInstance(typeof(AudioClip), true);
        }

        protected static DamageProperties Damage(int amount, AmmoType ammo)
        {
            DamageProperties damage = new DamageProperties();
            damage.DamageMin = amount;
            // Min and max are equal, so every hit deals exactly this amount.
            damage.DamageMax = amount;
            damage.ammoType = ammo;
            return damage;
        }

        // What every in-game object reaches: sounds, FX, the camera, the HUD, the rescue fog, the bunker.
        protected Bunker TheBunker;

        protected void AddServices(int bunkerHp)
        {
            AudioManager audio = Node<AudioManager>("AudioManager", Vector3.zero);
            // The pool starts with four sound sources and grows when more play at once; it is not
            // auto-disposable.
            Pool sounds = NewPool(Prefab("Sound", typeof(AudioSource)), 4, false);
            sounds.AutoGrowablePool = true;
            Set(audio, "audioSourcePool", sounds);
            Set(audio, "_audioConfig", new List<AudioConfiguration>());
            Node<FXManager>("FXManager", Vector3.zero);
            Node("Camera", new Vector3(0f, 50f, -60f), null, typeof(CameraController), typeof(TouchInputController), typeof(Animation));
            PlayerLoop.Create("HUD", false, typeof(HUDInGameBFFControl), typeof(HUDInGameOnScreenIcons))
                .GetComponent<HUDInGameBFFControl>().enabled = false; // there for the mission flow; its widgets are not tested here
            Node("RescueTeam", Vector3.zero, null, typeof(RescueTeam), typeof(SimpleFx));

            // The bunker stands at (0, 0, 100).
            GameObject go = Node("Bunker", new Vector3(0f, 0f, 100f), null);
            string[] states = { "healthyBunker", "damagedBunker", "criticalBunker" };
            foreach (string state in states)
            {
                Node(state, go.transform.position, go.transform);
            }
            TheBunker = go.AddComponent<Bunker>();
            TheBunker.hitPointProperties = Hp(bunkerHp);
            foreach (string state in states)
            {
                Set(TheBunker, state, go.transform.Find(state).gameObject);
            }
            Set(TheBunker, "destructionClip1", Clip());
            Set(TheBunker, "destructionClip2", Clip());
            // The start point is 5 up from the bunker, at (0, 5, 100).
            TheBunker.__temporaryStartPoint = Node("StartPoint", go.transform.position + Vector3.up * 5f, go.transform).transform;
        }

        // The field: a road, then a hill path to a trench (a shoot zone); a spawn point sends soldiers on the road.
        protected ValbezoPath Road;
        protected ValbezoPath Hill;
        protected ShootZone Trench;
        protected static readonly Vector3 RoadEnd = new Vector3(0f, 0f, 20f);
        protected static readonly Vector3 TrenchSpot = new Vector3(12f, 0f, 42f);

        protected void AddBattlefield(int trenchSpots = 1)
        {
            AddServices(1000);
            // The road runs from the origin to RoadEnd (0, 0, 20), and the hill goes on from there
            // to (10, 0, 40).
            Road = AddPath("Road", Vector3.zero, new Vector3(0f, 0f, 10f), RoadEnd);
            Hill = AddPath("Hill", RoadEnd, new Vector3(5f, 0f, 30f), new Vector3(10f, 0f, 40f));
            // Spots are 2 apart on x from TrenchSpot, so three spots give x = 12, 14 and 16 at z =
            // 42.
            Trench = AddZone<ShootZone>("Trench", Enumerable.Range(0, trenchSpots).Select(i => TrenchSpot + new Vector3(2f * i, 0f, 0f)).ToArray());
            // The road leads only to the hill, and the hill only to the trench. These links
            // replace the empty ones AddPath set.
            Link(Road, new[] { Hill }, new DestinationZone[0]);
            Link(Hill, new ValbezoPath[0], new DestinationZone[] { Trench });
            // The spawn point at the origin sends soldiers down the road.
            Set(Node<SpawnPoint>("SpawnPoint", Vector3.zero), "path", Road);
        }

        // A path: a spline through points given in world space; its GameObject stands at the first one.
        protected ValbezoPath AddPath(string name, params Vector3[] points)
        {
            // A path needs at least one point; the first point is both the path's position and its
            // first child.
            GameObject go = Node(name, points[0], null);
            foreach (Vector3 point in points)
            {
                Node("Point", point, go.transform);
            }
            ValbezoPath path = go.AddComponent<ValbezoPath>();
            // The links start empty so neither list is left unset.
            Link(path, new ValbezoPath[0], new DestinationZone[0]);
            return path;
        }

        protected static void Link(ValbezoPath path, ValbezoPath[] next, DestinationZone[] zones)
        {
            Set(path, "m_NextPaths", next);
            Set(path, "m_ShootZones", zones);
        }

        protected T AddZone<T>(string name, params Vector3[] spots) where T : DestinationZone
        {
            // A zone needs at least one spot, and it stands at the first one.
            GameObject go = Node(name, spots[0], null, typeof(T));
            foreach (Vector3 spot in spots)
            {
                Node("Spot", spot, go.transform);
            }
            return go.GetComponent<T>();
        }

        // The soldiers' prefab is dressed by the test (loot, shot FX...) before the WaveManager's pool copies it.
        protected Action<Character> Dress = soldier => { };

        // The WaveManager and its pool of soldiers walking at 10 m/s; missions[EASY] plays the start wave pattern
        // categories once, then the loop ones.
        protected WaveManager AddWaveManager(WaveManager.EVictoryCondition victory, string[] start, string[] loop)
        {
            GameObject prefab = Prefab("Soldier", typeof(Character), typeof(SphereCollider), typeof(CharacterControllerWalking),
                typeof(CharacterControllerShooting), typeof(CharacterControllerSimpleDeath), typeof(CharacterControllerEndGame),
                typeof(Assets.Scripts.Tutorial.CharacterControllerWalkingBetweenTwoPaths), typeof(CharacterControllerEnterTeleport),
                typeof(CharacterControllerLeaveTeleport), typeof(CharacterControllerEndClimbing));
            PlayerLoop.Create("CHA_Soldier01", true, typeof(Animation)).transform.parent = prefab.transform;
            Character soldier = prefab.GetComponent<Character>();
            soldier.hitPointProperties = Hp(100);
            soldier.speedProperties = new SpeedProperties();
            // A speed of 10 gives soldiers walking at 10 m/s.
            Set(soldier.speedProperties, "_speed", 10f);
            Set(soldier, "lootProperties", new LootProperties(null, 0f));
            Dress(soldier);

            WaveManager waves = Node<WaveManager>("WaveManager", Vector3.zero);
            // There is a single pool of eight soldiers, and it is not auto-disposable.
            Set(waves.GetComponent<CharacterPoolManager>(), "_characterPools", new List<Pool> { NewPool(prefab, 8, false) });
            // Only the easy mission is filled; the others keep what the WaveManager has.
            WaveManager.MissionDescription mission = waves.missions[(int)WaveManager.EMission.E_MISSION_EASY];
            mission.victoryCondition = victory;
            SpawnAndDestinationTemplate template = Resources.Load<SpawnAndDestinationTemplate>("Waves/SpawnAndDestinationTemplates/AnyOrder");
            Func<string, WaveManager.WavePatternCategory> category = name =>
                new WaveManager.WavePatternCategory(Patterns + name, false) { spawnAndDestinationTemplate = template };
            mission.startWavePatternCategories.AddRange(start.Select(category));
            mission.loopWavePatternCategories.AddRange(loop.Select(category));
            return waves;
        }

        // The level opens and the first wave comes, once the scene is ready (2 s of steady frames).
        protected void SendSoldiers(WaveManager.EVictoryCondition victory, params string[] start)
        {
            SendSoldiers(victory, start, new string[0]);
        }

        protected void SendSoldiers(WaveManager.EVictoryCondition victory, string[] start, string[] loop)
        {
            AddWaveManager(victory, start, loop);
            Open();
            PlayerLoop.Run(65);
        }

        protected static Character[] Soldiers()
        {
            return WaveManager.Instance.ActiveEnnemies.Select(go => go.GetComponent<Character>()).ToArray();
        }

        // Runs frames until the condition holds, at most max; gives the number of frames run.
        protected static int RunUntil(Func<bool> condition, int max)
        {
            int frames = 0;
            // The condition is checked before each frame, so a condition that already holds runs
            // no frames and gives 0. Not reaching it within max frames fails the test.
            for (; !condition() && frames < max; frames++)
            {
                PlayerLoop.Frame();
            }
            Assert.True(condition(), "not reached in " + max + " frames");
            return frames;
        }

        // Runs the frames and gives the controllers the character went through, in order.
        protected static List<Type> Controllers(Character character, int frames)
        {
            // The list starts with the current controller, and a controller is listed again only
            // after another one came between, for example A, B, A.
            List<Type> seen = new List<Type> { character.controller.GetCurrentControllerType() };
            for (int i = 0; i < frames; i++)
            {
                PlayerLoop.Frame();
                if (character.controller.GetCurrentControllerType() != seen[seen.Count - 1])
                {
                    seen.Add(character.controller.GetCurrentControllerType());
                }
            }
            return seen;
        }

        // The categories given to the WaveManager: Resources.Load takes what follows their third '/'.
        private const string Patterns = "Assets/Game/Resources/Waves/WavePatterns/";
    }
}
