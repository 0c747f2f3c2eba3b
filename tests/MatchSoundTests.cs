/*
 * SoundManager is checked against the audio sources it keeps in private fields, which are read by
 * name through SceneKit.Get. The first test covers 2D one-shots and loops, a positioned one-shot
 * with no followed player, and the menu music's change to wind and its fade-out, timed with
 * TestHost.Wait. The second test shows that, while a player is followed, a positioned sound plays
 * on the 2D source at a distance-scaled volume. The theory calls the private Attenuate method by
 * reflection.
 */
using UnityEngine;
using Xunit;

public class MatchSoundTests
{
    private static AudioSource Source(string field)
    {
        return (AudioSource)SceneKit.Get(Object.FindObjectOfType<SoundManager>(), field);
    }

    [Fact]
    public void SoundsLoopsMusicWindAndFadeOut()
    {
        TestHost.Start();
        AudioSource source2D = Source("audioSource2D");
        AudioSource music = Source("menuMusic");
        // A volume of zero leaves the 2D source idle, so nothing is playing afterwards.
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 0f);
        Assert.False(source2D.isPlaying);
        SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet);
        Assert.True(source2D.isPlaying && source2D.loop);
        SoundManager.StopSound2D();
        Assert.False(source2D.isPlaying);
        SoundManager.PlaySound2D(GameSound.Menu_Forward);
        Assert.True(source2D.isPlaying && !source2D.loop);

        // With no followed player, the sound gets its own "One shot audio" object placed at the
        // given position.
        SoundManager.PlaySoundAt(GameSound.Gameplay_Impact_Standard, new Vector3(3f, 0f, 4f));
        Assert.Equal(new Vector3(3f, 0f, 4f), SceneKit.Find("One shot audio").transform.position);

        TestHost.Press("MenuStart", "MenuStart.PlayMusic");
        Assert.True(music.isPlaying);
        Assert.Equal("MenuMusic", music.clip.name);
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        // 0.2 s after Play, the menu clip is still playing but has faded below its 0.3 level.
        TestHost.Wait(0.2f);
        Assert.True(music.isPlaying && music.volume < 0.3f);
        Assert.Equal("MenuMusic", music.clip.name);
        // By 0.5 s in, the same source has switched to the Wind clip at the full 0.3.
        TestHost.Wait(0.3f);
        Assert.True(music.isPlaying);
        Assert.Equal("Wind", music.clip.name);
        Assert.Equal(0.3f, music.volume);
        SoundManager.StopMenuMusic();
        TestHost.Wait(0.2f);
        Assert.True(music.isPlaying && music.volume < 0.3f);
        TestHost.Wait(0.2f);
        Assert.False(music.isPlaying);
        // Once the fade-out has stopped the source, its volume is back at 0.3, ready for the next
        // play.
        Assert.Equal(0.3f, music.volume);
    }

    [Fact]
    public void ASoundAtAPositionPlays2DWhileAPlayerIsFollowed()
    {
        MatchRun.Play(GameType.SOLO, 1f);
        SoundManager.StopSound2D();
        Vector3 followed = FollowPlayer.Instance().transform.position;
        // An offset of (5, 9, 0) from the followed player plays at volume 1, and no positioned
        // object is created.
        SoundManager.PlaySoundAt(GameSound.Gameplay_Water_Splash, followed + new Vector3(5f, 9f, 0f));
        Assert.Contains("AudioSource2D: plays one-shots at 1", Program.Show("SoundManager"));
        Assert.Null(SceneKit.Find("One shot audio"));
        SoundManager.PlaySoundAt(GameSound.Gameplay_Water_Splash, followed + new Vector3(25f, 0f, 0f));
        Assert.Contains("AudioSource2D: plays one-shots at 0.5", Program.Show("SoundManager"));
    }

    /// <summary>
    /// The first argument sits 30 units above the origin; the expected volumes are 1 at 6
    /// horizontal units, 0.5 at 25 and 0 at 40.5.
    /// </summary>
    [Theory]
    [InlineData(0f, 6f, 1f)]
    [InlineData(25f, 0f, 0.5f)]
    [InlineData(40.5f, 0f, 0f)]
    public void AttenuationIsFullNearFollowsTheCurveAndSilentFar(float x, float z, float volume)
    {
        TestHost.Start();
        SoundManager sound = Object.FindObjectOfType<SoundManager>();
        object result = typeof(SoundManager).GetMethod("Attenuate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(sound, new object[] { new Vector3(0f, 30f, 0f), new Vector3(x, 0f, z) });
        Assert.Equal(volume, (float)result, 3);
    }
}
