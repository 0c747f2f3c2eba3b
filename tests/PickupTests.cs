/*
 * Drives the in-match pickup flow through the test host and checks the results by reading the
 * slot's private count. Entering a pickup's trigger with the local player's collider offers it to
 * the matching inventory slot, and two button presses then take it. The tests cover taking and
 * using health and grenades, pressing with nothing offered, a slot full at three, master-client
 * handling of PickUp RPCs, and SetUp RPCs sent to a late joiner. Each test starts its own match
 * with MatchRun.Play or MatchRun.PlayWithRemote before it touches scene objects.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PickupTests
{
    /// <summary>
    /// Builds both the target object and the "Type.Method" handler from the kind, so ("Health",
    /// "OnPress") presses HealthPickupComparisonButton with HealthPickupComparisonButton.OnPress.
    /// </summary>
    private static void Press(string kind, string method)
    {
        TestHost.Press(kind + "PickupComparisonButton", kind + "PickupComparisonButton." + method);
    }

    /// <summary>
    /// The order matters: the trigger entry offers the pickup, OnPress opens the comparison and the
    /// select takes it. Pressing without a trigger entry takes nothing, as the second test shows.
    /// </summary>
    private static void Take(string kind, WorldPickup pickup)
    {
        pickup.SendMessage("OnTriggerEnter", MatchRun.Me.GetComponent<Collider>());
        Press(kind, "OnPress");
        Press(kind, "SelectCompared" + kind + "Pickup");
    }

    /// <summary>
    /// Reads the private lastCount field through SceneKit.Get and unboxes it, so the field must
    /// hold an int.
    /// </summary>
    private static int Count(Component slot)
    {
        return (int)SceneKit.Get(slot, "lastCount");
    }

    [Fact]
    public void PlayerInRangeIsOfferedTakesAndUsesPickups()
    {
        MatchRun.Play();
        NetworkedPlayer me = MatchRun.Me;
        HealthSlot healthSlot = UIManager.Instance().healthSlot;
        HealthPickup health = Object.FindObjectOfType<HealthPickup>();
        // Entering the trigger only offers the pickup: it becomes the slot's comparison pickup and
        // the radial's Active flag is set, but nothing is taken yet.
        health.SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        Assert.Same(health, healthSlot.currentComparisonPickup);
        Assert.True(SceneKit.Find("HealthRadial").GetComponent<Animator>().GetBool("Active"));
        Press("Health", "OnPress");
        Press("Health", "SelectComparedHealthPickup");
        Assert.True(health.isHidden);
        Assert.Null(healthSlot.currentComparisonPickup);
        Assert.Equal(1, Count(healthSlot));

        // Both health and healthTarget are set so the heal starts from a known value. Three
        // seconds after use the player is at 0.9, which means one health pickup adds 0.5 here.
        me.health = me.healthTarget = 0.4f;
        TestHost.Press("HealthSlot", "HealthSlot.UseHealth");
        Assert.Equal(0, Count(healthSlot));
        TestHost.Wait(3);
        Assert.Equal(0.9f, me.health, 3);

        GrenadeSlot grenadeSlot = UIManager.Instance().grenadeSlot;
        // Hidden pickups are already taken, so the first visible one is used.
        Take("Grenade", Object.FindObjectsOfType<GrenadePickup>().First(g => !g.isHidden));
        Assert.Equal(1, Count(grenadeSlot));
        TestHost.Press("GrenadeSlot", "GrenadeSlot.UseGrenade");
        Assert.Equal(0, Count(grenadeSlot));
        Assert.True(SceneKit.Find("UseGrenadeButton").GetComponent<Animator>().GetBool("Press"));
        // With the grenade slot now empty, a second use sets the Error flag.
        TestHost.Press("GrenadeSlot", "GrenadeSlot.UseGrenade");
        Assert.True(SceneKit.Find("UseGrenadeButton").GetComponent<Animator>().GetBool("Error"));
    }

    [Fact]
    public void NothingInRangeTakesNothingAndAFullInventoryFlashes()
    {
        MatchRun.Play();
        NetworkedPlayer me = MatchRun.Me;
        HealthSlot slot = UIManager.Instance().healthSlot;
        Press("Health", "OnPress");
        Press("Health", "SelectComparedHealthPickup");
        Assert.Equal(0, Count(slot));

        HealthPickup[] pickups = Object.FindObjectsOfType<HealthPickup>();
        // Three takes fill the health slot, so the fourth pickup is only offered.
        for (int i = 0; i < 3; i++)
        {
            Take("Health", pickups[i]);
        }
        Assert.Equal(3, Count(slot));
        pickups[3].SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        Press("Health", "OnPress");
        Image full = SceneKit.Find("HealthFullAmmo").GetComponent<Image>();
        Assert.True(full.enabled);
        // The full-slot image shows on the press and is off again within 0.3 seconds. The select
        // that follows leaves the fourth pickup in the world.
        TestHost.Wait(0.3f);
        Assert.False(full.enabled);
        Press("Health", "SelectComparedHealthPickup");
        Assert.False(pickups[3].isHidden);
    }

    [Fact]
    public void OnlyTheMasterGivesAPickupAndOnlyOnce()
    {
        PhotonPlayer remote;
        MatchRun.PlayWithRemote("Remote", out remote);
        NetworkedPlayer other = Object.FindObjectsOfType<NetworkedPlayer>().Single(np => !np.photonView.isMine);
        HealthPickup[] health = Object.FindObjectsOfType<HealthPickup>();
        // No player has view id 99999, so this request leaves the pickup visible. The next request
        // gives the pickup to the remote player: it hides and exactly one GiveHealthPickup for
        // that view goes to the remote client. The local player's request then finds it gone, so
        // the local slot stays at 0.
        health[0].photonView.RPC("PickUp", PhotonTargets.MasterClient, 99999);
        Assert.False(health[0].isHidden);
        health[0].photonView.RPC("PickUp", PhotonTargets.MasterClient, other.photonView.viewID);
        health[0].photonView.RPC("PickUp", PhotonTargets.MasterClient, MatchRun.Me.photonView.viewID);
        Assert.True(health[0].isHidden);
        Assert.Single(PhotonNetwork.SentRpcs(remote), r => r.methodName == "GiveHealthPickup" && r.viewID == other.photonView.viewID);
        Assert.Equal(0, Count(UIManager.Instance().healthSlot));

        // Once the remote client is master, a local take only sends it a PickUp request carrying
        // the local view id, and the pickup stays visible until the master answers.
        PhotonNetwork.SetMasterClient(remote);
        GrenadePickup grenade = Object.FindObjectOfType<GrenadePickup>();
        Take("Grenade", grenade);
        PhotonNetwork.SentRpc ask = PhotonNetwork.SentRpcs(remote).Last();
        Assert.Equal("PickUp", ask.methodName);
        Assert.Equal(new object[] { MatchRun.Me.photonView.viewID }, ask.args);
        Assert.False(grenade.isHidden);
        Assert.Equal(0, Count(UIManager.Instance().grenadeSlot));
    }

    [Fact]
    public void LateJoinerIsSentSetUpAndLootNotSetUpRecovers()
    {
        MatchRun.Play();
        // A pickup spawned with empty instantiation data is not set up until RecoverSetup runs.
        GrenadePickup recovered = PhotonNetwork.InstantiateSceneObject("Prefabs/GrenadePickup", Vector3.zero, Quaternion.identity, 0, new object[0]).GetComponent<GrenadePickup>();
        HealthPickup onJoin = PhotonNetwork.InstantiateSceneObject("Prefabs/HealthPickup", Vector3.zero, Quaternion.identity, 0, new object[0]).GetComponent<HealthPickup>();
        Assert.False(recovered.IsSetUp());
        recovered.RecoverSetup();
        Assert.True(recovered.IsSetUp());

        // Adding a player makes every world pickup send that player a SetUp, which also sets up
        // onJoin. Both id lists are sorted, so the order in which the RPCs are sent does not
        // matter.
        PhotonPlayer late = PhotonNetwork.AddSimulatedPlayer("Late");
        Assert.True(onJoin.IsSetUp());
        int[] loot = Object.FindObjectsOfType<WorldPickup>().Select(p => p.photonView.viewID).OrderBy(id => id).ToArray();
        Assert.Equal(27, loot.Length);
        Assert.Equal(loot, PhotonNetwork.SentRpcs(late).Where(r => r.methodName == "SetUp").Select(r => r.viewID).OrderBy(id => id));
    }
}
