// The scenes, built in code as the scene files would build them in Unity, by build index.
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// Register hands each builder to Engine under a build index. Each builder creates GameObjects,
/// adds components and fills their fields by name through Engine.Set, whose result is kept and
/// passed to the next Set for the same component.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Declared before the builders are registered, since Mask and Make look these names up
        // with LayerMask.NameToLayer, which gives -1 for a name not in its table.
        Engine.DeclareLayers("Terrain", "Item", "Hand", "Player", "Enemy");
        // The game's SceneManager.Scene values, cast to int, are the build indices the builders
        // are filed under.
        Engine.RegisterScene((int)SceneManager.Scene.MainMenu, MainMenu);
        Engine.RegisterScene((int)SceneManager.Scene.LoadingScreen, LoadingScreen);
        Engine.RegisterScene((int)SceneManager.Scene.TestingGround, TestingGround);
    }

    static void MainMenu()
    {
        // Each button is a child of the canvas, and the menu's field of the given name receives
        // the Button component that MakeButton returns.
        var canvas = Make("MainMenu");
        var menu = canvas.AddComponent<MainMenu>();
        Engine.Set(menu, "playButton", MakeButton("Play", canvas.transform));
        Engine.Set(menu, "settingsButton", MakeButton("Settings", canvas.transform));
        Engine.Set(menu, "quitButton", MakeButton("Quit", canvas.transform));
    }

    static void LoadingScreen()
    {
        var canvas = Make("LoadingScreen");
        canvas.AddComponent<LoadingMenu>();
        MakeText("LoadingText", "Loading...", canvas.transform);
    }

    static void TestingGround()
    {
        // The floor is centred 0.5 below the origin with height 1, so it spans y -1 to 0 and its
        // top is y 0. The wall, centred at 1.5 with height 3, spans 0 to 3 and so stands on it.
        MakeBlock("Floor", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        MakeBlock("Wall", new Vector3(8, 1.5f, 14), new Vector3(6, 3, 1));

        var bullet = MakeBullet();
        // The pistol keeps the values a new WeaponSO starts with; the shotgun changes four of
        // them.
        var pistol = MakeItem<Weapon>("Pistol", new Vector3(0.2f, 0.2f, 0.6f), ScriptableObject.CreateInstance<WeaponSO>(), bullet);
        var shotgunSO = ScriptableObject.CreateInstance<WeaponSO>();
        shotgunSO.bulletsPerShot = 5;
        shotgunSO.maxAmmo = 10;
        shotgunSO.spread = 10;
        shotgunSO.fireRate = 1;
        var shotgun = MakeItem<Weapon>("Shotgun", new Vector3(0.2f, 0.2f, 1f), shotgunSO, bullet);
        // A null WeaponSO makes the bottle a non-weapon (isWeapon false), and a null bullet leaves
        // its bulletPrefab unset.
        var bottle = MakeItem<Miscellaneous>("Bottle", new Vector3(0.2f, 0.3f, 0.2f), null, null);

        var player = Make("Player", null, Vector3.zero, "Player");
        player.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
        // The camera is a child of the player, 1.6 above its origin. ItemContainer and ItemCenter
        // are children of the camera with the same right and down offset, 0.6 and 1.2 ahead, so
        // they follow its view.
        var camera = Make("Main Camera", player.transform, new Vector3(0, 1.6f, 0));
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();
        var itemContainer = Make("ItemContainer", camera.transform, new Vector3(0.3f, -0.3f, 0.6f));
        var itemCenter = Make("ItemCenter", camera.transform, new Vector3(0.3f, -0.3f, 1.2f));
        // GroundCheck sits at the player's origin. PlayerMovement tests it against the Terrain
        // mask, which is the layer of the floor and wall blocks.
        var groundCheck = Make("GroundCheck", player.transform, Vector3.zero);
        player.AddComponent<Player>();
        var movement = Engine.Set(player.AddComponent<PlayerMovement>(), "groundCheck", groundCheck.transform);
        Engine.Set(movement, "groundMask", Mask("Terrain"));
        // PlayerInteract gets the camera transform and separate Item and Enemy masks, each a
        // single bit built by Mask.
        var interact = Engine.Set(player.AddComponent<PlayerInteract>(), "cameraTransform", camera.transform);
        Engine.Set(interact, "itemLayer", Mask("Item"));
        Engine.Set(interact, "enemyLayer", Mask("Enemy"));
        MakeItemHolder(player, itemContainer.transform, itemCenter.transform);
        player.AddComponent<Killable>();

        var hud = Make("HUD");
        var hudManager = hud.AddComponent<PlayerHUDManager>();
        // Each HUD field is given the Transform of a text object, not the TextMeshProUGUI
        // component.
        Engine.Set(hudManager, "CrosshaitItem", MakeText("CrosshairItem", "[ ]", hud.transform).transform);
        Engine.Set(hudManager, "CrosshairHand", MakeText("CrosshairHand", "+", hud.transform).transform);
        Engine.Set(hudManager, "pickupIcon", MakeText("PickupIcon", "(hand)", hud.transform).transform);
        Engine.Set(hudManager, "pickupText", MakeText("PickupText", "Pick up [LMB]", hud.transform).transform);
        Engine.Set(hudManager, "throwText", MakeText("ThrowText", "Throw [LMB]", hud.transform).transform);
        Engine.Set(hudManager, "outOfAmmoText", MakeText("OutOfAmmoText", "Out of ammo", hud.transform).transform);

        // The PauseMenu component sits on the root, while its buttons live on the child panel,
        // which is passed in as the pauseMenu field.
        var pauseMenu = Make("PauseMenu").AddComponent<PauseMenu>();
        var panel = Make("PauseMenuPanel", pauseMenu.transform);
        Engine.Set(pauseMenu, "pauseMenu", panel.transform);
        Engine.Set(pauseMenu, "continueButton", MakeButton("Continue", panel.transform));
        Engine.Set(pauseMenu, "restartButton", MakeButton("Restart", panel.transform));
        Engine.Set(pauseMenu, "settingsButton", MakeButton("Settings", panel.transform));
        Engine.Set(pauseMenu, "backToMainMenuButton", MakeButton("MainMenu", panel.transform));
        Engine.Set(pauseMenu, "quitButton", MakeButton("Quit", panel.transform));

        Make("TimeManager").AddComponent<TimeManager>();

        // Each y is half the item's box height (0.2 gives 0.1, 0.3 gives 0.15), so every box rests
        // on the floor top at y 0.
        Object.Instantiate(pistol.prefab, new Vector3(0, 0.1f, 1.5f), Quaternion.identity);
        Object.Instantiate(bottle.prefab, new Vector3(1, 0.15f, 1.5f), Quaternion.identity);
        Object.Instantiate(shotgun.prefab, new Vector3(-10, 0.1f, 20), Quaternion.identity);

        // Only ArmedEnemy gets an ItemSO, the pistol's, and only StaticEnemy is flagged static.
        MakeEnemy("StaticEnemy", new Vector3(0, 0, 5), true, null);
        MakeEnemy("UnarmedEnemy", new Vector3(-14, 0, 22), false, null);
        MakeEnemy("ArmedEnemy", new Vector3(8, 0, 17), false, pistol);
    }

    /// <summary>
    /// Turns a layer index into its single bit: layer 6 gives 1 &lt;&lt; 6 = 64. A missing name
    /// gives -1, and because C# takes the shift count modulo 32, that yields 1 &lt;&lt; 31.
    /// </summary>
    static LayerMask Mask(string layer) => 1 << LayerMask.NameToLayer(layer);

    /// <summary>
    /// The object is parented first and its localPosition set after, so the position is relative to
    /// the parent. With no parent, the object sits at the scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default, string layer = "Default")
    {
        var gameObject = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        gameObject.transform.SetParent(parent);
        gameObject.transform.localPosition = localPosition;
        return gameObject;
    }

    static TextMeshProUGUI MakeText(string name, string text, Transform parent)
    {
        var label = Make(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// MakeButton("Play", …) makes an object Play with a child PlayLabel that reads Play, and
    /// returns Play's Button component.
    /// </summary>
    static Button MakeButton(string name, Transform parent)
    {
        var button = Make(name, parent);
        MakeText(name + "Label", name, button.transform);
        return button.AddComponent<Button>();
    }

    /// <summary>
    /// An unparented box collider on the Terrain layer, so it counts for groundMask.
    /// </summary>
    static void MakeBlock(string name, Vector3 position, Vector3 size) =>
        Make(name, null, position, "Terrain").AddComponent<BoxCollider>().size = size;

    /// <summary>
    /// Used for both the player and the enemies; the caller places both anchors.
    /// </summary>
    static void MakeItemHolder(GameObject holder, Transform itemContainer, Transform itemCenter)
    {
        var itemHolder = Engine.Set(holder.AddComponent<ItemHolder>(), "itemContainer", itemContainer);
        Engine.Set(itemHolder, "itemCenter", itemCenter);
    }

    /// <summary>
    /// The one bullet template, passed through Engine.Prefab and shared by both weapons. It has a
    /// 0.05-radius sphere collider, a visual child and a particle system that the Bullet script
    /// holds.
    /// </summary>
    static GameObject MakeBullet()
    {
        var bullet = Engine.Prefab(new GameObject("Bullet"));
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<SphereCollider>().radius = 0.05f;
        var script = Engine.Set(bullet.AddComponent<Bullet>(), "bulletVisual", Make("BulletVisual", bullet.transform).transform);
        Engine.Set(script, "destroyParticle", Make("DestroyParticles", bullet.transform).AddComponent<ParticleSystem>());
        return bullet;
    }

    /// <summary>An item prefab and its ItemSO asset.</summary>
    static ItemSO MakeItem<T>(string name, Vector3 size, WeaponSO weaponSO, GameObject bullet) where T : Item
    {
        var itemSO = ScriptableObject.CreateInstance<ItemSO>();
        itemSO.itemName = name;
        itemSO.isWeapon = weaponSO != null;
        itemSO.weaponSO = weaponSO;
        // The root and its visual child are both on the Item layer. The collider is on the visual
        // child, sized by the size argument.
        var root = Engine.Prefab(new GameObject(name) { layer = LayerMask.NameToLayer("Item") });
        itemSO.prefab = root.transform;
        root.AddComponent<Rigidbody>();
        var visual = Make(name + "Visual", root.transform, Vector3.zero, "Item");
        visual.AddComponent<BoxCollider>().size = size;
        visual.AddComponent<MeshRenderer>();
        var item = Engine.Set(root.AddComponent<T>(), "itemSO", itemSO);
        Engine.Set(item, "itemVisuals", new[] { visual.transform });
        Engine.Set(item, "destructionParticles", Make("DestructionParticles", root.transform).AddComponent<ParticleSystem>());
        if (bullet != null) Engine.Set(item, "bulletPrefab", bullet);
        return itemSO;
    }

    static void MakeEnemy(string name, Vector3 position, bool isStatic, ItemSO weapon)
    {
        // The body box, 1 by 2 by 1 and centred 1 up, spans y 0 to 2 from the enemy's origin. The
        // state text floats at 2.5, just above it.
        var enemy = Make(name, null, position, "Enemy");
        var body = enemy.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 1, 0);
        body.size = new Vector3(1, 2, 1);
        enemy.AddComponent<NavMeshAgent>();
        MakeItemHolder(enemy, Make("ItemContainer", enemy.transform, new Vector3(0.4f, 1.2f, 0.5f)).transform,
            Make("ItemCenter", enemy.transform, new Vector3(0.4f, 1.5f, 1.2f)).transform);
        enemy.AddComponent<Killable>();
        var stateTextContainer = Make("StateTextContainer", enemy.transform, new Vector3(0, 2.5f, 0));
        var script = Engine.Set(enemy.AddComponent<Enemy>(), "isStatic", isStatic);
        Engine.Set(script, "showStateText", true);
        Engine.Set(script, "stateTextContainer", stateTextContainer.transform);
        Engine.Set(script, "stateText", MakeText("StateText", "", stateTextContainer.transform));
        // A null weapon leaves the enemy's itemSO null, as it is for StaticEnemy and UnarmedEnemy.
        Engine.Set(script, "itemSO", weapon);
        Engine.Set(script, "itemLayer", Mask("Item"));
        Engine.Set(script, "playerLayer", Mask("Player"));
    }
}
