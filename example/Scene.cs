// Plays the engine's part: builds in code the scene the scripts expect, setting each serialized field
// as Unity's inspector would, runs the player loop on typed commands and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Layer numbers for the map and enemy objects; the sniper's raycastMask sets the bit of each,
    /// 1 &lt;&lt; 8 | 1 &lt;&lt; 9 = 768, so shots test only those two layers.
    /// </summary>
    public const int MapLayer = 8, EnemyLayer = 9;
    /// <summary>
    /// Printed once at start and again for any line Run does not recognize; the five names after
    /// buy are the keys of upgrades.
    /// </summary>
    public const string Commands = "commands: move X Y | click | key A | wait SECONDS | buy Damage|Money|Reload|Bullets|Enemies | show";

    public Camera camera;
    public EnemiesManager enemiesManager;
    public SniperController sniper;
    public Image cross, reloadBar;
    public Image[] bullets;
    public TextMeshProUGUI moneyText;
    /// <summary>
    /// Each upgrade's script and the three UI parts that Screen and the buy command read, keyed by
    /// the upgrade's name and filled in Build.
    /// </summary>
    public readonly Dictionary<string, (Upgrade upgrade, TextMeshProUGUI title, TextMeshProUGUI cost, Button button)> upgrades =
        new Dictionary<string, (Upgrade, TextMeshProUGUI, TextMeshProUGUI, Button)>();

    /// <summary>A fresh start of play: objects are built inactive, their fields set, then activated.</summary>
    public static Scene Build()
    {
        // Static state outlives a Scene, so a second Build starts from nothing: the host's lists,
        // clock and mouse are reset, and so are both instance fields.
        Host.Clear();
        EventsManager.instance = null;
        GameManager.instance = null;
        var scene = new Scene();
        // Every non-prefab object, kept so that all of them are activated together once every
        // field is set.
        var inPlay = new List<GameObject>();

        // Objects start inactive so that no Awake runs before Set has filled their fields. Width
        // and height go into the scale, which is also the size of any box collider on the object.
        // Prefabs stay out of inPlay, so they are never activated and serve only as Instantiate
        // sources.
        GameObject Make(string name, float width = 1f, float height = 1f, bool prefab = false, bool ui = false)
        {
            var obj = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            obj.SetActive(false);
            obj.transform.localScale = new Vector3(width, height, 1f);
            if (!prefab)
                inPlay.Add(obj);
            return obj;
        }
        T Ui<T>(string name) where T : Component => Make(name, ui: true).AddComponent<T>();

        GameObject cameraObject = Make("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        scene.camera = cameraObject.AddComponent<Camera>();
        // With the 480-pixel-high screen this gives 2 × 4 / 480 = 1/60 unit a pixel, so the 800 ×
        // 480 screen shows 13.3 × 8 units around the origin; world point (2, 1) lands on pixel
        // (520, 300).
        scene.camera.orthographicSize = 4f;

        Make("EventsManager").AddComponent<EventsManager>();
        Make("GameManager").AddComponent<GameManager>().enemiesToKillToNextLevel = new[] { 3, 6, 9 };

        // The 10 × 6 box spans x −5 to 5 and y −3 to 3, all within view, and its layer is in
        // raycastMask, so the sniper's point test finds it for any point inside.
        GameObject map = Make("Map", 10f, 6f);
        map.layer = MapLayer;
        map.AddComponent<BoxCollider2D>();
        // Left on layer 0, outside raycastMask, so shots never hit it; its 1 × 1 box at (2, 1)
        // spans x 1.5 to 2.5 and y 0.5 to 1.5, and it still gets trigger messages from overlaps.
        GameObject obstacle = Make("Obstacle");
        obstacle.tag = "Obstacle";
        obstacle.transform.position = new Vector3(2f, 1f);
        obstacle.AddComponent<BoxCollider2D>();

        // Only an Instantiate source: the text field points at the TextMeshProUGUI on the same
        // object, which a clone remaps to its own copy.
        GameObject textPrefab = Make("FloatingText", prefab: true, ui: true);
        FloatingText floatingText = Set(textPrefab.AddComponent<FloatingText>(), ("text", textPrefab.AddComponent<TextMeshProUGUI>()));

        var enemyPrefabs = new GameObject[3];
        for (int level = 0; level < enemyPrefabs.Length; level++)
        {
            // Enemy1 to Enemy3, each 0.6 units square; value and health both equal the level
            // number, so Enemy3 gets 3 and 3.
            GameObject prefab = enemyPrefabs[level] = Make($"Enemy{level + 1}", 0.6f, 0.6f, prefab: true);
            prefab.tag = "Enemy";
            prefab.layer = EnemyLayer;
            prefab.AddComponent<BoxCollider2D>();
            // Made with new rather than Make, so it is not in inPlay; it is inactive through its
            // parent and is cloned along with it.
            Transform spawnPoint = new GameObject("TextSpawnPoint").transform;
            spawnPoint.parent = prefab.transform;
            // Set after parenting, so it sits 0.5 units above the enemy's centre.
            spawnPoint.localPosition = new Vector3(0f, 0.5f);
            Set(prefab.AddComponent<Enemy>(), ("value", level + 1), ("health", level + 1), ("speed", 0.25f), ("to", 0.7f),
                ("spriteRenderer", prefab.AddComponent<SpriteRenderer>()), ("floatingTextPrefab", floatingText),
                ("floatingTextSpawnPoint", spawnPoint));
        }
        scene.enemiesManager = Set(Make("EnemiesManager").AddComponent<EnemiesManager>(), ("map", map.transform),
            ("enemyPrefab", enemyPrefabs), ("maxEnemiesOnMap", 6), ("maxEnemiesToDeadToCreateMore", 3), ("maxEnemiesToCreate", 3));

        scene.cross = Ui<Image>("SniperCross");
        scene.reloadBar = Ui<Image>("ReloadBar");
        // Image's fillAmount starts at 1, so the reload bar is emptied here before play.
        scene.reloadBar.fillAmount = 0f;
        scene.bullets = Enumerable.Range(1, 5).Select(i => Ui<Image>($"Bullet{i}")).ToArray();
        scene.moneyText = Ui<TextMeshProUGUI>("MoneyText");
        scene.moneyText.gameObject.AddComponent<MoneyController>().moneyText = scene.moneyText;

        GameObject sniperObject = Make("Sniper");
        scene.sniper = Set(sniperObject.AddComponent<SniperController>(), ("mainCamera", scene.camera), ("sniperCross", scene.cross),
            ("reloadingBarImage", scene.reloadBar), ("bulletsUI", scene.bullets),
            ("raycastMask", new LayerMask { value = 1 << MapLayer | 1 << EnemyLayer }),
            ("audioSource", sniperObject.AddComponent<AudioSource>()),
            ("shot", new AudioClip { name = "shot" }), ("load", new AudioClip { name = "load" }));

        // Each row holds a name, the cost array set into that Upgrade and the method its
        // UnityEvent calls. The lambda picks that method from the Upgrade it is later given, so
        // each button drives its own instance.
        var upgrades = new (string name, int[] cost, Func<Upgrade, Action> effect)[]
        {
            ("Damage", new[] { 0, 10, 20, 40, 0 }, upgrade => upgrade.UpgradeDamage),
            ("Money", new[] { 0, 15, 30, 0 }, upgrade => upgrade.UpgradeMoreMoney),
            ("Reload", new[] { 0, 10, 20, 30, 0 }, upgrade => upgrade.UpgradeReload),
            ("Bullets", new[] { 0, 20, 40, 0 }, upgrade => upgrade.UpgradeBullets),
            ("Enemies", new[] { 0, 25, 50, 0 }, upgrade => upgrade.UpgradeMoreEnemies),
        };
        foreach (var (name, cost, effect) in upgrades)
        {
            var parts = (upgrade: Ui<Upgrade>(name), title: Ui<TextMeshProUGUI>(name + "Title"),
                cost: Ui<TextMeshProUGUI>(name + "Cost"), button: Ui<Button>(name + "Button"));
            Set(parts.upgrade, ("cost", cost), ("name", name), ("title", parts.title), ("moneyText", parts.cost),
                ("bg", Ui<Image>(name + "Background")), ("btn", parts.button), ("icon", new Sprite()),
                ("iconImage", Ui<Image>(name + "Icon")), ("upgrade", new UnityEvent()));
            // Added after Set, because Set replaces the upgrade field with a fresh UnityEvent, and
            // a listener added before that would not be on it.
            parts.upgrade.upgrade.AddListener(effect(parts.upgrade));
            scene.upgrades[name] = parts;
        }

        // Awake runs here, object by object in creation order, with every field and reference
        // already in place; Start waits for the first Frame.
        foreach (GameObject obj in inPlay)
            obj.SetActive(true);
        // Bullet images past the starting magazine wait for the bullets upgrade to show them.
        foreach (Image bullet in scene.bullets.Skip(scene.sniper.maxBullets))
            bullet.gameObject.SetActive(false);
        return scene;
    }

    /// <summary>
    /// Writes fields by name through reflection. The lookup uses the static type T with
    /// DeclaredOnly, so a misspelt name or a field declared in a base class gives null and throws
    /// NullReferenceException. A value of the wrong type makes SetValue throw.
    /// </summary>
    private static T Set<T>(T component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .SetValue(component, value);
        return component;
    }

    /// <summary>One typed command; every command but show plays at least one frame.</summary>
    public void Run(string command)
    {
        // Numbers after the command word are parsed with the invariant culture. A word that is not
        // a number becomes NaN, so move 3 x still has two numbers but fails the NaN check.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = words.Skip(1)
            .Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // A blank line leaves no words, FirstOrDefault gives null, and the default case prints the
        // commands.
        switch (words.FirstOrDefault())
        {
            // X and Y are screen pixels, 0 to 800 across and 0 to 480 up, which ScreenToWorldPoint
            // converts to world units.
            case "move" when numbers.Length == 2 && !numbers.Any(float.IsNaN):
                Host.MoveMouse(numbers[0], numbers[1]);
                break;
            // The press lasts one frame: Frame clears it after Update has run.
            case "click":
                Host.PressMouseButton();
                break;
            case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
                Host.ReleaseKey(key);
                break;
            // Plays Math.Round(seconds / step) frames in all: the loop stops one short and the
            // Frame after the switch adds the last one. wait 0.5 gives 30 frames, 29 here and 1
            // below; wait 0 still plays one frame.
            case "wait" when numbers.Length == 1 && numbers[0] >= 0f:
                for (int frames = (int)Math.Round(numbers[0] / Host.step); frames > 1; frames--)
                    Host.Frame();
                break;
            case "buy" when words.Length == 2 && upgrades.TryGetValue(words[1], out var parts):
                // As the event system does: a press reaches OnUpgrade only while the button is interactable.
                if (parts.button.interactable)
                    parts.upgrade.OnUpgrade();
                break;
            // show and the default case return before the Frame below, so they take no game time.
            case "show":
                Console.Write(Screen());
                return;
            default:
                Console.WriteLine(Commands);
                return;
        }
        // Input set above is seen by this frame's Update and cleared at the frame's end.
        Host.Frame();
    }

    /// <summary>The renderer's stand-in: what the screen shows, as text.</summary>
    public string Screen()
    {
        var screen = new StringBuilder();
        screen.AppendLine($"money {moneyText.text} | level {GameManager.instance.gameLevel} | reload bar {reloadBar.fillAmount:0.00}");
        // Only bullet images whose own object is active are listed, so the images hidden past the
        // magazine do not appear.
        screen.AppendLine("bullets " + string.Join(" ", bullets.Where(b => b.gameObject.activeSelf).Select(b => Paint(b.color))));
        // The cross's transform position is printed as it stands, with no camera conversion, while
        // enemies and texts below are converted from world to screen pixels.
        screen.AppendLine($"cross {(cross.gameObject.activeSelf ? "shown" : "hidden")} {Paint(cross.color)} at {Pixels(cross.transform.position)}");
        // FindObjectsOfType sees only active objects, so the inactive prefabs are skipped and only
        // spawned clones are listed.
        foreach (Enemy enemy in UnityEngine.Object.FindObjectsOfType<Enemy>())
            screen.AppendLine($"enemy {enemy.gameObject.name} at {Pixels(camera.WorldToScreenPoint(enemy.transform.position))} {Paint(enemy.GetComponent<SpriteRenderer>().color)}");
        foreach (TextMeshProUGUI text in UnityEngine.Object.FindObjectsOfType<FloatingText>().Select(t => t.GetComponent<TextMeshProUGUI>()))
            screen.AppendLine($"text \"{text.text}\" at {Pixels(camera.WorldToScreenPoint(text.transform.position))} {Paint(text.color)}");
        foreach (var (name, parts) in upgrades)
            screen.AppendLine($"upgrade {parts.title.text}: {parts.cost.text} {(parts.button.interactable ? "enabled" : "disabled")}");
        return screen.ToString();
    }

    /// <summary>
    /// Rounds each coordinate to a whole pixel: (520.4, 299.6) prints as 520,300.
    /// </summary>
    private static string Pixels(Vector3 point) => $"{point.x:0},{point.y:0}";

    /// <summary>
    /// Color has no equality here, so colours are matched through ToString; a colour not in the
    /// table, yellow for one, prints as RGBA(1, 0.92, 0.02, 1).
    /// </summary>
    private static string Paint(Color color) =>
        new[] { ("white", Color.white), ("grey", Color.gray), ("red", Color.red), ("green", Color.green) }
            .FirstOrDefault(named => named.Item2.ToString() == color.ToString()).Item1 ?? color.ToString();
}
