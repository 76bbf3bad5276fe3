// Issue 3: the player's jobs in TestingGround.
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class PlayerTests
{
    static ItemHolder Hand => Get<ItemHolder>("Player");
    static GameObject[] Bullets => Engine.Live().Where(o => o.name == "Bullet(Clone)").ToArray();

    static Item Hold(string floorItem)
    {
        // This spawns a new item from the floor item's data straight into the hand. One frame lets
        // it settle.
        var item = Item.SpawnItem(Find(floorItem).GetComponent<Item>().GetItemSO(), Hand);
        Frames(1);
        return item;
    }

    [Fact]
    public void WasdMovesAlongTheFacingAndSpaceJumpsAndLandsOnTheFloor()
    {
        Play();
        Object.Destroy(Find("UnarmedEnemy"));
        // After yaw 90 the player faces +x. W then moves along +x and D moves along -z.
        Turn(90, 0);
        Engine.Press("w");
        Frames(30);
        Engine.Release("w");
        Assert.True(PlayerTransform.position.x > 2 && System.Math.Abs(PlayerTransform.position.z) < 0.01f);
        var before = PlayerTransform.position;
        Engine.Press("d");
        Frames(30);
        Engine.Release("d");
        Assert.True(PlayerTransform.position.z < before.z - 2 && System.Math.Abs(PlayerTransform.position.x - before.x) < 0.01f);
        // Slow motion goes off so the 120-frame fall happens in full game time.
        Tap("t");
        Tap("space");
        Frames(10);
        Assert.True(PlayerTransform.position.y > 1);
        Frames(120);
        Assert.InRange(PlayerTransform.position.y, 0, 0.1f);
    }

    [Fact]
    public void TheMouseTurnsTheCameraUpAndDownWithin90DegreesAndThePlayerLeftAndRight()
    {
        Play();
        Turn(0, 45);
        Assert.Equal(45, CameraTransform.rotation.eulerAngles.x, 1);
        // Pitch is clamped: 45 plus 200 stops at 90. 90 minus 135 is -45, which reads as 315.
        Turn(0, 200);
        Assert.Equal(90, CameraTransform.rotation.eulerAngles.x, 1);
        Turn(0, -135);
        Assert.Equal(315, CameraTransform.rotation.eulerAngles.x, 1);
        Turn(30, 0);
        Assert.Equal(30, PlayerTransform.rotation.eulerAngles.y, 1);
        Assert.Equal(0, PlayerTransform.rotation.eulerAngles.x, 1);
        Assert.Equal(30, CameraTransform.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void TimeSlowsWhileStillAndRunsWhileMovingOrJumping()
    {
        Play();
        // A run starts in slow motion at 0.05.
        Assert.Equal(0.05f, Time.timeScale);
        Engine.Press("w");
        Frames(10);
        Assert.Equal(1, Time.timeScale);
        Engine.Release("w");
        // Two still frames are enough to fall back to slow motion.
        Frames(2);
        Assert.Equal(0.05f, Time.timeScale);
        Tap("space");
        Frames(5);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void AnAttackGivesAMomentOfNormalTimeAndTTurnsSlowMotionOffAndOn()
    {
        Play();
        Tap("t");
        // Within 60 frames of T the scale has reached 1.
        Frames(60);
        Assert.Equal(1, Time.timeScale);
        Tap("t");
        Assert.Equal(0.05f, Time.timeScale);
        Engine.Press("leftButton");
        Frames(1);
        Assert.Contains("Punching!", Output);
        // The scale is only checked as near 1 because it is already easing back.
        Assert.True(Time.timeScale > 0.9f);
        Frames(2);
        Assert.Equal(0.05f, Time.timeScale);
    }

    [Fact]
    public void PausingKeepsTheSlowMotionStateForTheResume()
    {
        Play();
        // An immediate pause and resume must leave the slow-motion scale as it was.
        Tap("escape");
        Tap("escape");
        Frames(5);
        Assert.Equal(0.05f, Time.timeScale);
        Engine.Press("w");
        Frames(10);
        Tap("escape");
        Tap("escape");
        Frames(2);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void AimingAtAnItemShowsThePickupMarksAndLeftButtonTakesIt()
    {
        Play();
        Tap("t");
        Turn(0, 45);
        Frames(20);
        Assert.True(Shown("PickupIcon") && Shown("PickupText"));
        // At 85 degrees down the pistol is out of aim, so the marks go and a click takes nothing.
        Turn(0, 40);
        Frames(20);
        Assert.False(Shown("PickupIcon"));
        Tap("leftButton");
        Assert.False(Hand.HasItem());
        Turn(0, -40);
        Frames(20);
        Tap("leftButton");
        Assert.IsType<Weapon>(Hand.GetItem());
        Assert.Equal("Pistol(Clone)", Hand.GetItem().name);
        Assert.True(Shown("CrosshairItem"));
        Assert.False(Shown("CrosshairHand") || Shown("PickupIcon") || Shown("PickupText"));
    }

    [Fact]
    public void ThePistolFiresAlongTheAimAtItsFireRateAndIsThrownAfterItsAmmoRunsOut()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("UnarmedEnemy"));
        // Turning 180 degrees keeps shots off the StaticEnemy ahead along +z.
        Turn(180, 0);
        var pistol = Hold("Pistol(Clone)");
        // 30 frames is the pistol's fire interval. The tap straight after the first shot adds no
        // bullet.
        Frames(30);
        Tap("leftButton");
        var bullet = Assert.Single(Bullets);
        // The bullet leaves at speed 30 along the camera's aim.
        Assert.Equal(CameraTransform.forward * 30, bullet.GetComponent<Rigidbody>().linearVelocity);
        Tap("leftButton");
        Assert.Single(Bullets);
        for (int shot = 2; shot <= 5; shot++)
        {
            Frames(30);
            Tap("leftButton");
            Assert.Equal(shot, Bullets.Length);
        }
        // After five shots the pistol is empty, so the sixth click fires nothing.
        Frames(30);
        Tap("leftButton");
        Assert.Equal(5, Bullets.Length);
        Assert.True(Shown("OutOfAmmoText") && Shown("ThrowText"));
        Frames(60);
        Assert.False(Shown("OutOfAmmoText"));
        // A click with an empty gun throws it.
        Tap("leftButton");
        Assert.False(Hand.HasItem());
        Assert.True(pistol.transform.parent == null && Vector3.Dot(pistol.GetComponent<Rigidbody>().linearVelocity, CameraTransform.forward) > 5);
        // A thrown pistol is gone within 150 frames.
        Frames(150);
        Assert.True(pistol == null);
    }

    [Fact]
    public void TheShotgunFiresSeveralPelletsWithSpreadAndCountsEachPelletAsAmmo()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("UnarmedEnemy"));
        Turn(180, 0);
        Hold("Shotgun(Clone)");
        Frames(60);
        Tap("leftButton");
        // Each shot is five pellets and each pellet costs one round, so two shots empty the gun.
        Assert.Equal(5, Bullets.Length);
        Assert.True(Bullets.Select(b => b.transform.forward).Distinct().Count() > 1);
        Frames(60);
        Tap("leftButton");
        Assert.Equal(10, Bullets.Length);
        Frames(60);
        Tap("leftButton");
        Assert.Equal(10, Bullets.Length);
        Assert.True(Shown("OutOfAmmoText"));
    }

    [Fact]
    public void EThrowsTheHeldItemForwardWithASpin()
    {
        Play();
        var bottle = Hold("Bottle(Clone)");
        Tap("e");
        Assert.False(bottle.HasItemParent());
        var velocity = bottle.GetComponent<Rigidbody>().linearVelocity;
        Assert.True(velocity.z > 5 && velocity.y > 0);
        var rotation = bottle.transform.rotation;
        Frames(20);
        Assert.NotEqual(rotation.eulerAngles, bottle.transform.rotation.eulerAngles);
        Assert.True(Shown("CrosshairHand"));
    }

    [Fact]
    public void AThrownItemThatHitsAnEnemyStunsItAndBreaksAndTheBottlesAttackThrowsIt()
    {
        Play();
        Tap("t");
        var enemy = Find("UnarmedEnemy").transform;
        // This places the player just behind the enemy and slightly to the side, close enough for
        // the thrown bottle to hit.
        PlacePlayer(enemy.position - new Vector3(0.3f, 0, 2.5f));
        var bottle = Hold("Bottle(Clone)");
        Tap("leftButton");
        Assert.False(bottle.HasItemParent());
        Frames(10);
        Assert.Equal("Stunned", State("UnarmedEnemy"));
        Frames(70);
        Assert.True(bottle == null);
    }

    [Fact]
    public void APunchHitsAnUnarmedEnemyWhichDiesAtNoHealthAndHealsAfterThreeSeconds()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("UnarmedEnemy"));
        PlacePlayer(new Vector3(0, 0, 3));
        Frames(40);
        Tap("leftButton");
        Assert.Contains("Enemy hit!", Output);
        // 200 frames at full time is 3.3 s, past the three-second heal. The first punch's damage
        // is gone, so three more punches are needed.
        Frames(200);
        for (int punch = 0; punch < 2; punch++)
        {
            Frames(40);
            Tap("leftButton");
        }
        Assert.True(Shown("StaticEnemy"));
        Frames(40);
        Tap("leftButton");
        Assert.False(Shown("StaticEnemy"));
    }

    [Fact]
    public void APunchMakesAnArmedEnemyDropItsGun()
    {
        Play();
        Tap("t");
        // This spot is within punch reach of the ArmedEnemy.
        PlacePlayer(new Vector3(8, 0, 15.2f));
        Frames(40);
        var gun = Get<ItemHolder>("ArmedEnemy").GetItem();
        Tap("leftButton");
        Assert.False(gun.HasItemParent() || Get<ItemHolder>("ArmedEnemy").HasItem());
        Assert.Equal("Stunned", State("ArmedEnemy"));
    }

    [Fact]
    public void BulletsFlyStraightAndKillWhatTheyHit()
    {
        Play();
        Tap("t");
        Hold("Pistol(Clone)");
        Frames(30);
        Tap("leftButton");
        var bullet = Assert.Single(Bullets).transform;
        var start = bullet.position;
        Frames(3);
        Assert.Equal(start.x, bullet.position.x, 3);
        Assert.Equal(start.y, bullet.position.y, 3);
        Assert.True(bullet.position.z > start.z + 1);
        // Eight frames in, the bullet has reached the StaticEnemy straight ahead.
        Frames(5);
        Assert.False(Shown("StaticEnemy"));
    }

    [Fact]
    public void BulletsStayInTerrainAndAreGoneAfterTheirLifetime()
    {
        Play();
        Tap("t");
        Object.Destroy(Find("UnarmedEnemy"));
        Hold("Pistol(Clone)");
        // Facing away and 45 degrees down, the shot lands in the floor.
        Turn(180, 45);
        Frames(30);
        Tap("leftButton");
        var inFloor = Assert.Single(Bullets);
        Frames(30);
        Assert.Contains("Hit Terrain", Output);
        var where = inFloor.transform.position;
        Assert.InRange(where.y, -0.2f, 0);
        // Aiming 45 degrees up keeps the second bullet off the first.
        Turn(0, -90);
        Tap("leftButton");
        Assert.Equal(2, Bullets.Length);
        Frames(60);
        Assert.Equal(where, inFloor.transform.position);
        // By now both bullets are past their lifetime.
        Frames(600);
        Assert.Empty(Bullets);
    }
}
