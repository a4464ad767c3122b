/*
 * Checks TextCounter rolling a label to its target with a time formatter, and PrefabInstantiator
 * cloning its prefab list under itself when its object becomes active.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WidgetTests : GameTest
    {
        [Fact]
        public void TextCounterRollsToItsTargetAndSaysSo()
        {
            TextCounter counter = Add<TextCounter>("Counter");
            bool ended = false;
            counter.EndTextCounting += () => ended = true;
            // Counts 0 to 90 over one second, shown as minutes and seconds so 90 reads 1:30; the
            // counter must not have ended after 15 frames but must have after 35.
            counter.StartCounting(0, 90, 1f, new TextCounter.TimeFormatter());
            Assert.Equal("0:00", counter.CounterLabel.text);
            PlayerLoop.Run(15);
            Assert.False(ended);
            PlayerLoop.Run(20);
            Assert.True(ended);
            Assert.Equal("1:30", counter.CounterLabel.text);
        }

        [Fact]
        public void PrefabInstantiatorPutsACloneOfEachPrefabUnderItself()
        {
            GameObject prefab = PlayerLoop.Create("Dot", true);
            GameObject holder = new GameObject("Holder");
            // The holder stays inactive until the private prefab list is filled; the null entry
            // yields no child, so exactly one clone appears.
            holder.SetActive(false);
            PrefabInstantiator instantiator = holder.AddComponent<PrefabInstantiator>();
            typeof(PrefabInstantiator).GetField("prefabs", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(instantiator, new List<GameObject> { prefab, null });
            holder.SetActive(true);
            Assert.Equal(1, holder.transform.childCount);
            Assert.Equal("Dot(Clone)", holder.transform.GetChild(0).name);
        }
    }
}
