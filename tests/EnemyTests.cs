// Issue 4: the enemies' jobs in TestingGround, read from their state texts.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static Game;

public class EnemyTests
{
    static Transform Enemy(string name) => Find(name).transform;
    static int Bullets => Engine.Live().Count(o => o.name == "Bullet(Clone)");

    /// <summary>Runs frames while the enemy keeps that state; the game time it kept it.</summary>
    static float Keeps(string enemy, string state)
    {
        float start = Time.time;
        // The 5000-frame cap stops a state that never ends from hanging the run. The loop stops on
        // the first frame that shows another state.
        for (int frame = 0; frame < 5000 && State(enemy) == state; frame++) Engine.Frame();
        return Time.time - start;
    }

    [Fact]
    public void AnUnarmedEnemyFetchesTheNearestFreeGunThenSearches()
    {
        Play();
        // T turns slow motion off, so the enemy walks in full game time.
        Tap("t");
        var shotgun = Find("Shotgun(Clone)").GetComponent<Weapon>();
        Assert.Equal("GettingWeapon", State("UnarmedEnemy"));
        Assert.Equal(shotgun.transform.position, Get<NavMeshAgent>("UnarmedEnemy").destination);
        Keeps("UnarmedEnemy", "GettingWeapon");
        Assert.Equal("Searching", State("UnarmedEnemy"));
        Assert.Same(shotgun, Get<ItemHolder>("UnarmedEnemy").GetItem());
        Assert.True(Vector3.Distance(Enemy("UnarmedEnemy").position, shotgun.transform.position) < 2.5f);
    }

    [Fact]
    public void AnEnemyGoingForAGunThatIsTakenSearchesInstead()
    {
        Play();
        Find("Shotgun(Clone)").GetComponent<Item>().SetItemParent(Get<ItemHolder>("Player"));
        // One frame is enough for the enemy to see its target gun is held and switch to searching.
        Frames(1);
        Assert.Equal("Searching", State("UnarmedEnemy"));
        Assert.False(Get<ItemHolder>("UnarmedEnemy").HasItem());
    }

    [Fact]
    public void AnArmedEnemyThatSeesThePlayerTurnsToItAndShootsEverySecondUntilThePlayerIsKilled()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("UnarmedEnemy"));
        PlacePlayer(new Vector3(-25, 0, 0));
        Frames(1);
        Assert.Equal("Attacking", State("ArmedEnemy"));
        var toPlayer = (PlayerTransform.position - Enemy("ArmedEnemy").position).normalized;
        Assert.True(Vector3.Distance(toPlayer, Enemy("ArmedEnemy").forward) < 0.01f);
        // Shots come once a second, at 60 frames a second. None by frame 55, one by frame 65, two
        // by frame 125.
        Frames(55);
        Assert.Equal(0, Bullets);
        Frames(10);
        Assert.Equal(1, Bullets);
        Frames(60);
        Assert.Equal(2, Bullets);
        Assert.DoesNotContain("Player has been killed", Output);
        // The kill comes only after the second bullet, within these 15 frames.
        Frames(15);
        Assert.Contains("Player has been killed", Output);
        // Two frames take the run back to the main menu, scene 0.
        Frames(2);
        Assert.Equal(0, Engine.sceneIndex);
    }

    [Fact]
    public void AnUnarmedEnemyWithNoGunInReachWalksAtThePlayerAndPunchesItDead()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("ArmedEnemy"));
        Find("Shotgun(Clone)").GetComponent<Item>().SetItemParent(Get<ItemHolder>("Player"));
        var start = Enemy("UnarmedEnemy").position;
        PlacePlayer(start - new Vector3(0, 0, 7));
        Frames(2);
        Assert.Equal("Attacking", State("UnarmedEnemy"));
        Frames(120);
        Assert.True(Enemy("UnarmedEnemy").position.z < start.z - 2);
        Frames(120);
        Assert.Contains("Punching!", Output);
        Assert.Contains("Player has been killed", Output);
        Frames(2);
        Assert.Equal(0, Engine.sceneIndex);
    }

    [Fact]
    public void AnAttackingEnemyThatLosesSightSearchesWhereThePlayerWentAndIdlesThere()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("UnarmedEnemy"));
        PlacePlayer(new Vector3(-25, 0, 0));
        Frames(2);
        Assert.Equal("Attacking", State("ArmedEnemy"));
        var hidden = new Vector3(8, 0, 12);
        PlacePlayer(hidden);
        Frames(1);
        Assert.Equal("Searching", State("ArmedEnemy"));
        Assert.Equal(hidden, Get<NavMeshAgent>("ArmedEnemy").destination);
        // This moves the player off the point where it was last seen, so the enemy finds nothing
        // there and drops to Idle.
        PlacePlayer(new Vector3(-3.2f, 0, 1.8f));
        Keeps("ArmedEnemy", "Searching");
        Assert.Equal("Idle", State("ArmedEnemy"));
        Assert.True(Vector3.Distance(hidden, Enemy("ArmedEnemy").position) <= 0.5f);
    }

    [Fact]
    public void AStunnedEnemyStandsStillForTwoSecondsOfGameTimeThenSearches()
    {
        Play();
        Tap("t");
        // The shotgun is removed so the enemy has no gun to fetch and stays where it can be
        // punched.
        Object.Destroy(Find("Shotgun(Clone)"));
        Object.Destroy(Find("ArmedEnemy"));
        // This is the same 40-frame wait the punch tests leave before punching.
        Frames(40);
        PlacePlayer(Enemy("UnarmedEnemy").position - new Vector3(0, 0, 2));
        // Slow motion goes back on, so Keeps measures game time and not frames. At 0.05 and 1/60 s
        // frames, 2 s of game time is 2400 frames, under the 5000 cap.
        Tap("t");
        Engine.Press("leftButton");
        Frames(1);
        Assert.Equal("Stunned", State("UnarmedEnemy"));
        PlacePlayer(new Vector3(8, 0, 12));
        var where = Enemy("UnarmedEnemy").position;
        // The tolerance covers the frame the state ends in.
        Assert.InRange(Keeps("UnarmedEnemy", "Stunned"), 1.99f, 2.01f);
        Assert.Equal("Searching", State("UnarmedEnemy"));
        Assert.Equal(where, Enemy("UnarmedEnemy").position);
    }

    [Fact]
    public void StaticEnemiesOnlyTurnToThePlayerAndMGoesToWhereTheCameraAims()
    {
        Play();
        Tap("t");
        PlacePlayer(new Vector3(5, 0, 5));
        Frames(1);
        Assert.Equal(90, Enemy("StaticEnemy").rotation.eulerAngles.y, 1);
        Find("StaticEnemy").GetComponent<Enemy>().Stun();
        Frames(1);
        Assert.Equal("Static", State("StaticEnemy"));
        // Yaw -90 faces -x. Looking 45 degrees down meets the floor as far ahead as the eye is
        // high, which gives the 1.6 off the player's x.
        Turn(-90, 45);
        Tap("m");
        var aim = new Vector3(5 - 1.6f, 0, 5);
        Assert.True(Vector3.Distance(aim, Get<NavMeshAgent>("StaticEnemy").destination) < 0.01f);
        Frames(60);
        Assert.True(Vector3.Distance(aim, Enemy("StaticEnemy").position) < 0.01f);
        Assert.Equal("Static", State("StaticEnemy"));
    }
}
