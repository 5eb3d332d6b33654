/*
 * Drives the shooting game through text commands on a freshly built scene, then checks what
 * results: enemy placement and movement, the aiming cross, bullets and reload, money, upgrades and
 * floating texts. Each test instance builds its own scene and sends Console output to its own
 * writer, so sound cues and logged messages can be searched afterwards. Helpers turn world points
 * into rounded screen pixels for mouse moves, cut the enemies down to a known set placed apart,
 * stack enemies under the cross and fire, and measure one frame of an enemy's motion. Most tests
 * wait briefly first so the scene's start-up has run.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// One class: the engine stand-in is static, so these run one at a time on a fresh scene each.
public class GameTests
{
    /// <summary>
    /// xUnit makes a new class instance for every test, so each test gets its own scene.
    /// </summary>
    private readonly Scene scene = Scene.Build();
    private readonly StringWriter output = new StringWriter();

    /// <summary>
    /// Each test's constructor points Console at that test's writer, and assertions then search the
    /// writer for the shot and load sound lines.
    /// </summary>
    public GameTests() => Console.SetOut(output);

    /// <summary>
    /// This is a property body, so the enemies are looked up again on every access rather than
    /// stored, and later reads see kills and new spawns.
    /// </summary>
    private static Enemy[] Enemies => UnityEngine.Object.FindObjectsOfType<Enemy>();
    /// <summary>
    /// The text component of every FloatingText now in the scene, used to read damage and payout
    /// labels with their colors.
    /// </summary>
    private static TextMeshProUGUI[] Texts =>
        UnityEngine.Object.FindObjectsOfType<FloatingText>().Select(t => t.GetComponent<TextMeshProUGUI>()).ToArray();
    /// <summary>
    /// Colors are turned into strings so arrays compare by value; after one shot the icons read
    /// white, white, gray.
    /// </summary>
    private string[] BulletColors => scene.bullets.Where(b => b.gameObject.activeSelf).Select(b => b.color.ToString()).ToArray();

    private void Aim(Vector2 world)
    {
        // Mouse commands take whole pixels, so the world point is projected through the scene
        // camera and rounded; a pixel at 399.6, 100.2 becomes "move 400 100".
        Vector3 pixel = scene.camera.WorldToScreenPoint(world);
        scene.Run($"move {(int)Math.Round(pixel.x)} {(int)Math.Round(pixel.y)}");
    }

    /// <summary>Keeps the first <paramref name="count"/> enemies, placed apart, and takes the rest out of play.</summary>
    private Enemy[] Keep(int count)
    {
        // The wait lets the start-up spawn happen before enemies are counted.
        scene.Run("wait 0.1");
        Enemy[] kept = Enemies.Take(count).ToArray();
        // Enemies is looked up again here, so skipping count leaves exactly the ones not kept.
        foreach (Enemy enemy in Enemies.Skip(count))
            UnityEngine.Object.Destroy(enemy.gameObject);
        for (int i = 0; i < count; i++)
            kept[i].transform.position = new Vector3(-3f, 2f - 3f * i);
        scene.Run("wait 0.3");
        return kept;
    }

    /// <summary>Puts enemies on one point of the map, aims there and fires.</summary>
    private Enemy[] ShootEnemies(int count)
    {
        // The wait comes before the click so the first shot is not held back by the start-up or a
        // cooldown.
        scene.Run("wait 0.4");
        var point = new Vector3(-2f, -1f);
        // The cross is aimed first, and all targets are moved to the same point so one click
        // covers them all.
        Aim(point);
        Enemy[] targets = Enemies.Take(count).ToArray();
        foreach (Enemy enemy in targets)
            enemy.transform.position = point;
        scene.Run("click");
        return targets;
    }

    /// <summary>
    /// Movement over a zero wait is one frame's step; tests compare it with an earlier step to
    /// detect a reversed heading.
    /// </summary>
    private Vector2 Step(Enemy enemy)
    {
        Vector2 from = enemy.transform.position;
        scene.Run("wait 0");
        return (Vector2)enemy.transform.position - from;
    }

    [Fact]
    public void StartFillsTheMapWithEnemiesKeptApart()
    {
        scene.Run("wait 0");

        Vector2[] spawned = Enemies.Select(e => (Vector2)e.transform.position).ToArray();
        Assert.Equal(6, spawned.Length);
        Assert.All(spawned, p => Assert.True(Math.Abs(p.x) <= 5f && Math.Abs(p.y) <= 3f));
        // Each point is checked against all others; a second enemy on the exact same point would
        // be filtered out by q != p rather than fail.
        Assert.All(spawned, p => Assert.All(spawned.Where(q => q != p), q => Assert.True(Vector2.Distance(p, q) >= 1.2f)));
    }

    [Fact]
    public void EnemiesWanderWithTheirWalkAndTurnBackAtTheBoundaries()
    {
        Enemy[] enemies = Keep(2);
        Vector2 before = enemies[0].transform.position;
        // The height is sampled over 15 frames: the walk must change it by more than 0.05 while
        // staying between 0.6 and 0.7.
        var heights = new float[15];
        for (int frame = 0; frame < heights.Length; frame++)
        {
            scene.Run("wait 0");
            heights[frame] = enemies[0].transform.localScale.y;
        }
        Assert.NotEqual(before, (Vector2)enemies[0].transform.position);
        Assert.True(heights.Max() - heights.Min() > 0.05f);
        Assert.All(heights, height => Assert.InRange(height, 0.6f, 0.7f));

        // At x 12, past the map, one frame must move the enemy straight back: -2.5 times Host.step
        // along x and nothing along y.
        enemies[0].transform.position = new Vector3(12f, 0f);
        Vector2 straightBack = Step(enemies[0]);
        Assert.Equal(-2.5f * Host.step, straightBack.x, 4);
        Assert.Equal(0f, straightBack.y, 4);

        // Starting at x 8, the enemy may drift outward over 180 frames but never reach 9.75, and
        // it must end back below 8.
        enemies[1].transform.position = new Vector3(8f, 0f);
        float farthest = 0f;
        for (int frame = 0; frame < 180; frame++)
        {
            scene.Run("wait 0");
            farthest = Math.Max(farthest, enemies[1].transform.position.x);
        }
        Assert.True(farthest < 9.75f, $"went past the hard limit to {farthest}");
        Assert.True(enemies[1].transform.position.x < 8f);
    }

    [Fact]
    public void EnemiesBounceOffTheObstacleAndEachOther()
    {
        Enemy[] enemies = Keep(2);
        Vector2 heading = Step(enemies[0]);
        // At x 1.25 the enemy touches the obstacle, so its next step must reverse x and keep y.
        enemies[0].transform.position = new Vector3(2f - 0.75f, 1f);
        Vector2 bounced = Step(enemies[0]);
        Assert.Equal(-heading.x, bounced.x, 4);
        Assert.Equal(heading.y, bounced.y, 4);

        scene.Run("wait 0.3");
        heading = Step(enemies[0]);
        enemies[0].transform.position = new Vector3(-3f, -2f);
        // Half a unit apart on the same row, the two enemies overlap, which must flip the first
        // one's x direction too.
        enemies[1].transform.position = new Vector3(-2.5f, -2f);
        bounced = Step(enemies[0]);
        Assert.Equal(-heading.x, bounced.x, 4);
        Assert.Equal(heading.y, bounced.y, 4);
    }

    [Fact]
    public void CrossFollowsTheMouseShownOnlyOverTheMapOrAnEnemy()
    {
        // Pixel 400, 240 is over the map and 20, 20 is not; the cross position is read in screen
        // units.
        scene.Run("move 400 240");
        Assert.True(scene.cross.gameObject.activeSelf);
        Assert.Equal(new Vector2(400f, 240f), (Vector2)scene.cross.transform.position);

        scene.Run("move 20 20");
        Assert.False(scene.cross.gameObject.activeSelf);

        Enemy outside = Keep(1)[0];
        // x 6.5 lies outside the spawn box, so only the enemy under the mouse can keep the cross
        // shown.
        outside.transform.position = new Vector3(6.5f, 0f);
        Aim(outside.transform.position);
        Assert.True(scene.cross.gameObject.activeSelf);
    }

    [Fact]
    public void ShotDamagesEveryEnemyUnderTheCrossAndSpendsABullet()
    {
        Enemy[] hit = ShootEnemies(2);

        Assert.Contains("[sound] shot", output.ToString());
        // Alpha is set to 1 before comparing so a fade already under way does not hide the red
        // tint.
        Assert.All(hit, e => Assert.Equal(Color.red.ToString(), (e.GetComponent<SpriteRenderer>().color with { a = 1f }).ToString()));
        Assert.Equal(2, Texts.Count(t => t.text == "-1" && t.color.ToString() == Color.red.ToString()));
        Assert.Equal(new[] { Color.white, Color.white, Color.gray }.Select(c => c.ToString()), BulletColors);
        scene.Run("wait 0.05");
        Assert.True(scene.cross.transform.position.y > 180f, "the scope recoils upward");
    }

    [Fact]
    public void ShotsWaitForTheCooldownAndAClickOffTheMapIsFree()
    {
        scene.Run("wait 0.4");
        scene.Run("move 400 100");
        scene.Run("click");
        // The second click comes within the cooldown, so only one bullet turns gray and two stay
        // white.
        scene.Run("click");
        Assert.Equal(2, BulletColors.Count(c => c == Color.white.ToString()));

        scene.Run("wait 0.3");
        scene.Run("move 20 20");
        scene.Run("click");
        // A click off the map spends no bullet and prints the empty hit message instead.
        Assert.Equal(2, BulletColors.Count(c => c == Color.white.ToString()));
        Assert.Contains("No hay nada en Layer Mask: 768", output.ToString());
    }

    [Fact]
    public void KilledEnemyFadesPaysItsValueAndIsRemoved()
    {
        Enemy dying = ShootEnemies(1)[0];
        scene.Run("wait 0.2");
        // An alpha strictly between 0.01 and 0.99 shows the death fade is under way but not
        // finished.
        Assert.InRange(dying.GetComponent<SpriteRenderer>().color.a, 0.01f, 0.99f);

        scene.Run("wait 0.3");
        Assert.DoesNotContain(dying, Enemies);
        Assert.Contains(Texts, t => t.text == "+1$" && t.color.g == 1f);
        Assert.Equal("1", scene.moneyText.text);
    }

    [Fact]
    public void EmptyMagazineReloadsThenRefills()
    {
        scene.Run("wait 0.4");
        scene.Run("move 400 100");
        // Four clicks 0.3 apart: three fire and empty the magazine, and the fourth lands during
        // the reload, which grays the cross and partly fills the bar.
        for (int shot = 0; shot < 4; shot++)
        {
            scene.Run("click");
            scene.Run("wait 0.3");
        }
        Assert.Equal(3, output.ToString().Split("[sound] shot").Length - 1);
        Assert.Contains("[sound] load", output.ToString());
        Assert.Equal(Color.gray.ToString(), scene.cross.color.ToString());
        Assert.InRange(scene.reloadBar.fillAmount, 0.05f, 0.95f);
        Assert.All(BulletColors, c => Assert.Equal(Color.gray.ToString(), c));

        // The round that the bullets upgrade adds mid-reload is fired without starting a second reload.
        scene.Run("key A");
        // Each key A adds ten, so two presses pay for the Bullets upgrade while the reload is
        // still running.
        scene.Run("key A");
        scene.Run("buy Bullets");
        scene.Run("click");
        // 4.5 seconds covers the rest of the reload: only one load sound, a white cross, an empty
        // bar and all bullets white again.
        scene.Run("wait 4.5");
        Assert.Equal(1, output.ToString().Split("[sound] load").Length - 1);
        Assert.Equal(Color.white.ToString(), scene.cross.color.ToString());
        Assert.Equal(0f, scene.reloadBar.fillAmount);
        Assert.All(BulletColors, c => Assert.Equal(Color.white.ToString(), c));
    }

    [Fact]
    public void KillsSpawnWavesOutsideTheMapAndAdvanceTheLevels()
    {
        scene.Run("wait 0.1");
        // Each round kills three enemies; the level goes 1, 2, then wraps to 0, and each wave is
        // named after the next prefab, Enemy2, Enemy3, then Enemy1.
        foreach (int level in new[] { 1, 2, 0 })
        {
            foreach (Enemy enemy in Enemies.Take(3))
                enemy.TakeDamage(5);
            scene.Run("wait 0.5");

            Assert.Equal(level, GameManager.instance.gameLevel);
            Enemy[] wave = Enemies.Where(e => e.gameObject.name == $"Enemy{level + 1}(Clone)").ToArray();
            Assert.Equal(6, Enemies.Length);
            Assert.Equal(3, wave.Length);
            Assert.All(wave, e => Assert.True(Math.Abs(e.transform.position.x) > 4.4f || Math.Abs(e.transform.position.y) > 2.4f));
        }

        // Raising the spawn event directly adds another three enemies, giving nine.
        EventsManager.instance.OnSpawnEnemies();
        Assert.Equal(9, Enemies.Length);
    }

    [Fact]
    public void UpgradeIsBoughtOnlyWhenAffordableAndBelowMax()
    {
        scene.Run("wait 0");
        Assert.Equal("$ 10", scene.upgrades["Damage"].cost.text);
        Assert.False(scene.upgrades["Damage"].button.interactable);

        scene.Run("key A");
        Assert.True(scene.upgrades["Damage"].button.interactable);
        // Money still reads 10 afterwards, so the Money upgrade is not bought at this balance.
        scene.Run("buy Money");
        Assert.Equal("10", scene.moneyText.text);

        // Trace: 10 buys Damage at 10 (shows $20, money 0); six presses give 60, buying at 20
        // leaves 40 and shows $40; buying at 40 leaves 0 and reaches MAX; four presses give 40,
        // which the maxed upgrade does not take.
        foreach (var (keys, next) in new[] { (0, "$ 20"), (6, "$ 40"), (0, "MAX"), (4, "MAX") })
        {
            for (int i = 0; i < keys; i++)
                scene.Run("key A");
            scene.Run("buy Damage");
            Assert.Equal(next, scene.upgrades["Damage"].cost.text);
        }
        Assert.False(scene.upgrades["Damage"].button.interactable);
        Assert.Equal("40", scene.moneyText.text);
    }

    [Fact]
    public void EachUpgradeAppliesItsEffect()
    {
        // Eight presses give 80, and the five purchases use all of it.
        for (int i = 0; i < 8; i++)
            scene.Run("key A");
        foreach (string upgrade in new[] { "Damage", "Money", "Reload", "Bullets", "Enemies" })
            scene.Run("buy " + upgrade);

        Assert.Equal("0", scene.moneyText.text);
        Assert.Equal(4.85f, scene.sniper.timeToReload, 4);
        Assert.Equal(4, scene.sniper.maxBullets);
        Assert.Equal(4, BulletColors.Count(c => c == Color.white.ToString()));
        Assert.Equal(4, scene.enemiesManager.maxEnemiesToCreate);
        // With the Damage and Money upgrades, one hit shows -2 and the kill pays +2$.
        ShootEnemies(1);
        Assert.Contains(Texts, t => t.text == "-2");
        scene.Run("wait 0.5");
        Assert.Contains(Texts, t => t.text == "+2$");
    }

    [Fact]
    public void ReleasingAAddsTenMoney()
    {
        scene.Run("key A");
        scene.Run("key A");
        Assert.Equal("20", scene.moneyText.text);
    }

    [Fact]
    public void FloatingTextDriftsFadesAndIsDestroyedAfterItsLifetime()
    {
        scene.Run("wait 0.1");
        // One direct hit creates exactly one floating text, which Single relies on.
        Enemies[0].TakeDamage(1);
        TextMeshProUGUI text = Texts.Single();
        Vector2 start = text.transform.position;

        scene.Run("wait 0.4");
        Assert.NotEqual(start, (Vector2)text.transform.position);
        // At 0.4 seconds the alpha is about half, and at 0.85 seconds the text has been destroyed.
        Assert.Equal(0.5f, text.color.a, 1);

        scene.Run("wait 0.45");
        Assert.DoesNotContain(text, Texts);
    }
}
