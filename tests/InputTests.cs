/*
 * Simulated touches go through Program.Run, and two input readers are checked against them.
 * InputManager reports thumb drags in screen pixels, while InputManager2 reports scaled-down
 * values; the fire check expects the 60-pixel drag divided by 1080. One test covers the order that
 * matters: drags start after a solo match begins, Freeze blanks movement until Unfreeze, lifting
 * the right finger gives one fire reading, and the score list switching input off frees a held
 * finger.
 */
using UnityEngine;
using Xunit;

public class InputTests
{
    private static void Touch(string phase, int finger, float x, float y)
    {
        // Coordinates are formatted with the invariant culture, so a host locale with a decimal
        // comma cannot change the command text.
        Program.Run(new string[] { "touch", phase, finger.ToString(), x.ToString(System.Globalization.CultureInfo.InvariantCulture), y.ToString(System.Globalization.CultureInfo.InvariantCulture) });
    }

    [Fact]
    public void ThumbDragsGiveGroundMovesClampedVectorsAndOneFire()
    {
        MatchRun.Play(GameType.SOLO, 1f);
        Touch("start", 0, 480, 540);
        // Finger 0 drags 192 pixels to the right, so the raw move has a large x and no y.
        Touch("move", 0, 672, 540);
        Touch("start", 1, 1440, 540);
        Touch("move", 1, 1440, 600);
        Assert.True(SceneKit.Find("LeftThumb").activeSelf && SceneKit.Find("RightOrigin").activeSelf);

        Vector2 move = InputManager.MoveInput();
        Vector2 attack = InputManager.AttackInput();
        Assert.True(move.x > 1f && Mathf.Abs(move.y) < 0.001f);
        Assert.True(attack.y > 1f && Mathf.Abs(attack.x) < attack.y);
        Assert.Equal(0.088f, InputManager2.MoveInput().magnitude, 4);
        Assert.Equal(new Vector2(0f, 1f), InputManager2.AttackInput());

        InputManager.Freeze();
        Assert.Equal(Vector2.zero, InputManager.MoveInput());
        InputManager.Unfreeze();

        Touch("end", 1, 1440, 600);
        Assert.Equal(Vector2.zero, InputManager.AttackInput());
        Assert.False(SceneKit.Find("RightOrigin").activeSelf);
        // Lifting the right finger reports its 60-pixel upward drag over 1080 on the first Fire
        // call only; the next call returns zero.
        Assert.Equal(60f / 1080f, InputManager2.Fire().y, 4);
        Assert.Equal(Vector2.zero, InputManager2.Fire());

        // The score list switches input off while finger 0 still drags; the finger is freed.
        TestHost.Press("ScoresButton", "ScoresButton.OnPressed");
        Touch("end", 0, 672, 540);
        TestHost.Press("ScoresButton", "ScoresButton.OnPressed");
        Assert.False(SceneKit.Find("LeftThumb").activeSelf);
        // A finger touching down after input is back on takes the left-thumb role, as finger 0 did
        // before.
        Touch("start", 2, 480, 540);
        Touch("move", 2, 480, 600);
        Assert.True(InputManager.MoveInput().y > 1f);
        Assert.Equal(60f / 1080f, InputManager2.MoveInput().y, 4);
    }
}
