/*
 * Checks Pool, which keeps reusable instances of one prefab under an owner object. StartPool fills
 * a pool at Start, GetInstance hands instances out, and instances come back through
 * DisposeInstance, DisposeAll or their own AutoDispose. The assertions read the pool's counts
 * (AvailableObjectCount, ActiveInstances, PoolSize), each instance's active flag and the refusals
 * written to Log. xUnit builds a new class instance for each fact, so the constructor gives every
 * test its own owner and prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PoolTests : GameTest
    {
        /// <summary>
        /// Every pool started in a test parents its instances here, so the child count covers the
        /// instances of all those pools together.
        /// </summary>
        private readonly GameObject _owner;
        private readonly GameObject _prefab;

        public PoolTests()
        {
            _owner = new GameObject("Owner");
            // The prefab is named Shell, and the empty-pool message in the log is expected to
            // contain that name.
            _prefab = PlayerLoop.Create("Shell", true, typeof(BoxCollider));
        }

        /// <summary>
        /// The options are set before Start because Start is where the instances get made: right
        /// after a size-2 start, the owner already holds two inactive children.
        /// </summary>
        private Pool StartPool(int size, bool autoGrow, bool autoDispose)
        {
            Pool pool = new Pool();
            pool.Prefab = _prefab;
            pool.PoolSize = size;
            pool.AutoGrowablePool = autoGrow;
            pool.AutoDisposablePool = autoDispose;
            pool.Start(_owner, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
            return pool;
        }

        [Fact]
        public void APooledObjectGoesBackToItsPoolWhenItDisposesOfItself()
        {
            // autoDispose is true here so that the instance carries the AutoDisposablePooledObject
            // component the test fetches from it.
            Pool pool = StartPool(2, false, true);
            Assert.Equal(2, _owner.transform.childCount);
            Assert.False(_owner.transform.GetChild(0).gameObject.activeSelf);

            GameObject shell = pool.GetInstance();
            Assert.True(shell.activeSelf);
            Assert.Equal(1, pool.AvailableObjectCount);

            shell.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            Assert.False(shell.activeSelf);
            Assert.Equal(2, pool.AvailableObjectCount);
            Assert.Empty(pool.ActiveInstances);
            // Both instances are taken after the return, and the child count stays 2, so the
            // returned one was reused and nothing new was instantiated.
            pool.GetInstance();
            pool.GetInstance();
            Assert.Equal(2, _owner.transform.childCount);
        }

        [Fact]
        public void AnEmptyPoolGivesNothingUnlessItMayGrow()
        {
            Pool fixedPool = StartPool(1, false, false);
            Pool growing = StartPool(1, true, false);
            fixedPool.GetInstance();
            growing.GetInstance();

            // Each pool held one instance, and it is already taken. The fixed pool answers null.
            // The growing pool makes another, so PoolSize goes from 1 to 2, and it logs that Shell
            // is empty.
            Assert.Null(fixedPool.GetInstance());
            Assert.True(growing.GetInstance().activeSelf);
            Assert.Equal(2, growing.PoolSize);
            Assert.Contains("Shell is empty", Log.ToString());
        }

        [Fact]
        public void AnObjectGoesBackOnceAndOnlyToItsOwnPool()
        {
            Pool pool = StartPool(2, false, true);
            Pool other = StartPool(1, false, false);
            GameObject shell = pool.GetInstance();
            // Trace: size 2, take shell (1 left), return it (2), return it again (refused as
            // already available, still 2), take one (1) and hand it to other. other refuses it as
            // not its own and stays at 1.
            pool.DisposeInstance(shell);
            pool.DisposeInstance(shell);
            other.DisposeInstance(pool.GetInstance());

            Assert.Equal(1, pool.AvailableObjectCount);
            Assert.Equal(1, other.AvailableObjectCount);
            Assert.Contains("already available", Log.ToString());
            Assert.Contains("does not exist in the pool", Log.ToString());

            // A copy made with Instantiate belongs to no pool, so its AutoDispose has it destroyed
            // by the next frame. == null uses Unity's check for destroyed objects.
            GameObject copy = (GameObject)Object.Instantiate(shell);
            copy.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            PlayerLoop.Frame();
            Assert.True(copy == null);
        }

        [Fact]
        public void DisposeAllTakesBackTheObjectsInUseThatMeetTheCondition()
        {
            Pool pool = StartPool(3, false, false);
            GameObject kept = pool.GetInstance();
            GameObject done = pool.GetInstance();
            done.name = "Done";

            // Only in-use instances that match the predicate are returned. Of the two taken, only
            // the one renamed Done is deactivated, and ActiveInstances is left holding just kept.
            pool.DisposeAll(go => go.name == "Done");
            Assert.Equal(new List<GameObject> { kept }, new List<GameObject>(pool.ActiveInstances));
            Assert.False(done.activeSelf);
        }
    }
}
