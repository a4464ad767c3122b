using System;
using System.Collections.Generic;
using UnityEngine;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The mission's sounds (AudioManager: a pool of sources at the saved sound volume) and the menus' music
    // playlist (MusicManager).
    public class AudioTests : GameTest, IDisposable
    {
        // Whatever a test checks, the game must not have thrown on the way.
        void IDisposable.Dispose()
        {
            string log = Log.ToString();
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        public AudioTests()
        {
            Host.Boot.Start();
        }

        internal static AudioClip Clip(string name)
        {
            AudioClip clip = (AudioClip)Activator.CreateInstance(typeof(AudioClip), true);
            clip.name = name;
            return clip;
        }

        // The mission's AudioManager with a pool of one source, and a quieter setting for one clip.
        internal static AudioManager Sounds(AudioClip quieter)
        {
            AudioManager audio = Make<AudioManager>("AudioManager", false);
            Pool sources = Get<Pool>(audio, "audioSourcePool");
            sources.Prefab = PlayerLoop.Create("Sound", true, typeof(AudioSource));
            sources.PoolSize = 1;
            Set(audio, "_audioConfig", new List<AudioConfiguration>
            {
                new AudioConfiguration { audioClip = quieter, audioParam = new AudioParam { volumeModifier = 0.5f } },
            });
            audio.gameObject.SetActive(true);
            PlayerLoop.Frame();
            return audio;
        }

        [Fact]
        public void ASoundPlaysWhereAskedAtTheSavedVolumeAndItsSourceReturnsToThePoolOnceOver()
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "SoundVolume", 0.8f); // as the options screen saves it
            AudioClip blast = Clip("Blast"), shot = Clip("Shot");
            AudioManager audio = Sounds(blast);
            Vector3 spot = new Vector3(10f, 0f, 40f);

            AudioSource source = AudioManager.Instance.PlaySoundAtPos(blast, spot);
            Assert.True(source.isPlaying);
            Assert.Same(blast, source.clip);
            Assert.Equal(spot, source.transform.position);
            Assert.Equal(0.4f, source.volume, 3);
            Assert.Null(AudioManager.Instance.PlaySoundAtPos(shot, spot)); // the only source is busy

            PlayerLoop.Run(31);
            Assert.False(source.gameObject.activeSelf);
            Assert.Same(audio.transform, source.transform.parent);
            Assert.Same(source, AudioManager.Instance.PlaySoundAtPos(new List<AudioClip> { shot }, spot));
            Assert.Equal(0.8f, source.volume, 3);
        }

        [Fact]
        public void WhileTheMissionIsPausedAFinishedSoundKeepsItsSource()
        {
            Sounds(Clip("Blast"));
            AudioSource source = AudioManager.Instance.PlaySoundAtPos(Clip("Shot"), Vector3.zero);
            Assert.Equal(1f, source.volume); // nothing saved: full volume
            InGameScene.Pause();
            PlayerLoop.Run(40);
            Assert.True(source.gameObject.activeSelf);

            InGameScene.Resume();
            PlayerLoop.Frame();
            Assert.False(source.gameObject.activeSelf);
        }

        [Fact]
        public void TheMusicPlaysItsClipsInTurnAndStartsAgainAfterTheLast()
        {
            AudioClip[] clips = { Clip("First"), Clip("Second") };
            MusicManager music = Make("Music", false, typeof(MusicManager), typeof(AudioSource)).GetComponent<MusicManager>();
            music.audioFiles = clips;
            music.gameObject.SetActive(true);
            PlayerLoop.Frame();
            Assert.Same(clips[0], music.audio.clip);

            PlayerLoop.Run(31);
            Assert.Same(clips[1], music.audio.clip);
            Assert.True(music.audio.isPlaying);
            PlayerLoop.Run(31);
            Assert.Same(clips[0], music.audio.clip);
            Assert.True(music.audio.isPlaying);
            PlayerLoop.Run(31);
            Assert.Same(clips[1], music.audio.clip);
        }
    }
}
