/*
 * Spawns enemies as children of this object and keeps their numbers up as they die. On Start it
 * fills the map with maxEnemiesOnMap copies of the first prefab at random spots inside the map. It
 * then listens to EventsManager. Each death credits money to GameManager, and every
 * maxEnemiesToDeadToCreateMore deaths, or whenever SpawnEnemies is raised, it adds
 * maxEnemiesToCreate enemies in a band just outside the map. That band's prefab is picked by
 * GameManager.gameLevel. Upgrade events raise the batch size and extraMoneyUpgrade, which each
 * Enemy adds to its reward when it dies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemiesManager : MonoBehaviour
{
    [Header("Map")]
    [SerializeField] private Transform map;
    [SerializeField] private GameObject[] enemyPrefab;
    public int extraMoneyUpgrade =0;
    
    [Header("Spawn")]
    [SerializeField] private int maxEnemiesOnMap = 20;
    [SerializeField] private float minDistanceBetweenEnemies = 1.2f;

    [Header("Map Return (must match Enemy)")]
    [SerializeField] private float softBoundaryOffset = 2f;
    [SerializeField] private float hardBoundaryOffset = 5f;

    public int maxEnemiesToDeadToCreateMore = 5;
    public int maxEnemiesToCreate = 5;
    public int actualEnemiesDead = 0;
    
    private Vector2 mapSize;
    /// <summary>
    /// Positions handed out in the current batch. It is cleared at the start of each batch, so
    /// spacing is kept only within one batch, not against enemies already alive.
    /// </summary>
    private readonly List<Vector2> usedPositions = new List<Vector2>();
    
    #region Unity Events

    private void Awake()
    {
        // The map's local scale is used as its width and height. Enemies read this size through
        // GetMapSize in their own Awake.
        mapSize = map.localScale;
    }

    private void Start()
    {
        SpawnInitialEnemies();

        // Subscribed after the initial spawn and removed in OnDestroy, so the events never call
        // into a destroyed manager.
        EventsManager.instance.UpgradeMoreEnemies += MoreEnemies;
        EventsManager.instance.SpawnEnemies += SpawnFewEnemiesOutsideMap;
        EventsManager.instance.EnemyDead += EnemyDead;
        EventsManager.instance.UpgradeMoreMoney += MoreMoney;
    }

    private void OnDestroy()
    {
        EventsManager.instance.UpgradeMoreEnemies -= MoreEnemies;
        EventsManager.instance.SpawnEnemies -= SpawnFewEnemiesOutsideMap;
        EventsManager.instance.EnemyDead -= EnemyDead;
        EventsManager.instance.UpgradeMoreMoney -= MoreMoney;
    }

    #endregion
    
    #region Actions Events

    private void MoreEnemies()
    {
        maxEnemiesToCreate++;
    }

    #endregion
    
    #region Custom Events

    private void MoreMoney()
    {
        extraMoneyUpgrade++;
    }
    
    #endregion

    #region Public

    public Vector2 GetMapSize => mapSize;

    public void SpawnInitialEnemies()
    {
        usedPositions.Clear();

        for (int i = 0; i < maxEnemiesOnMap; i++)
        {
            Vector2 spawnPos = GetValidSpawnPosition();
            // Every initial enemy uses the first prefab, whatever the level, and is parented here
            // so Enemy.Awake can find this manager.
            Instantiate(enemyPrefab[0], spawnPos, Quaternion.identity, transform);
        }
    }

    private void SpawnFewEnemiesOutsideMap()
    {
        usedPositions.Clear();

        // The level number indexes enemyPrefab directly, so the array needs an entry for every
        // value gameLevel can take.
        int currentLevel = GameManager.instance.gameLevel;
        for (int i = 0; i < maxEnemiesToCreate; i++)
        {
            Vector2 spawnPos = GetValidSpawnPositionOutsideMap();
            int index = UnityEngine.Random.Range(0, enemyPrefab.Length);
            Instantiate(enemyPrefab[currentLevel], spawnPos, Quaternion.identity, transform);
        }
    }
    
    /// <summary>
    /// With maxEnemiesToDeadToCreateMore = 5, the fifth death resets the counter to 0 and spawns
    /// one outside-map batch.
    /// </summary>
    private void EnemyDead(int moneyValue)
    {
        GameManager.instance.AddMoney(moneyValue);

        actualEnemiesDead++;
        
        if (actualEnemiesDead >= maxEnemiesToDeadToCreateMore)
        {
            actualEnemiesDead = 0;
            SpawnFewEnemiesOutsideMap();
        }
    }
    
    #endregion

    #region Position Logic

    /// <summary>
    /// The loop draws up to 51 positions, since attempts runs from 1 to 51. If all of them are too
    /// close, the last one is still used and recorded.
    /// </summary>
    private Vector2 GetValidSpawnPosition()
    {
        Vector2 position;
        int attempts = 0;

        do
        {
            position = GetRandomPositionInMap();
            attempts++;
        }
        while (attempts <= 50 && IsTooClose(position));

        usedPositions.Add(position);
        return position;
    }

    private Vector2 GetValidSpawnPositionOutsideMap()
    {
        Vector2 position;
        int attempts = 0;
        
        do
        {
            position = GetRandomPositionOutsideMap();
            attempts++;
        }
        while (attempts <= 50 && IsTooClose(position));

        usedPositions.Add(position);
        return position;
    }

    /// <summary>
    /// Picks a point in the ring between the inner rectangle and the outer one. For mapSize (10, 6)
    /// and hardBoundaryOffset 5, innerArea is (4.75, 2.75) and outerArea is (9.75, 7.75). An
    /// X-aligned pick then gives x in ±[4.75, 9.75] and y anywhere in [-7.75, 7.75].
    /// </summary>
    private Vector2 GetRandomPositionOutsideMap()
    {
        // Zona sin restricción (el "cuadro blanco")
        Vector2 innerArea = (mapSize - Vector2.one * 0.5f) * 0.5f;

        // Zona con restricción (% sobre ese área)
        Vector2 outerArea = innerArea + Vector2.one * hardBoundaryOffset;

        // Elegir si spawnea alineado en X o Y
        float x, y;

        // One coin flip picks the left/right bands or the top/bottom bands, and a second flip
        // picks the sign. This keeps the point outside innerArea on at least one axis.
        if (UnityEngine.Random.value > 0.5f)
        {
            // Alineado en X: puede variar en Y
            x = UnityEngine.Random.value > 0.5f
                ? UnityEngine.Random.Range(innerArea.x, outerArea.x)
                : UnityEngine.Random.Range(-outerArea.x, -innerArea.x);
            y = UnityEngine.Random.Range(-outerArea.y, outerArea.y);
        }
        else
        {
            // Alineado en Y: puede variar en X
            y = UnityEngine.Random.value > 0.5f
                ? UnityEngine.Random.Range(innerArea.y, outerArea.y)
                : UnityEngine.Random.Range(-outerArea.y, -innerArea.y);
            x = UnityEngine.Random.Range(-outerArea.x, outerArea.x);
        }

        Vector2 mapCenter = map.position;
        return mapCenter + new Vector2(x, y);
    }

    private Vector2 GetRandomPositionInMap()
    {
        float halfWidth = mapSize.x * 0.5f;
        float halfHeight = mapSize.y * 0.5f;

        float x = UnityEngine.Random.Range(-halfWidth, halfWidth);
        float y = UnityEngine.Random.Range(-halfHeight, halfHeight);

        Vector2 mapCenter = map.position;
        return mapCenter + new Vector2(x, y);
    }


    /// <summary>
    /// A linear scan over this batch's positions, so each check costs one distance per enemy
    /// already placed.
    /// </summary>
    private bool IsTooClose(Vector2 position)
    {
        foreach (var other in usedPositions)
        {
            if (Vector2.Distance(position, other) < minDistanceBetweenEnemies)
                return true;
        }

        return false;
    }
    
    #endregion
    
}
