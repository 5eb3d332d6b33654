/*
 * Holds the player's money and the current game level as a scene-wide singleton. The level
 * advances as EnemyDead events arrive and wraps back to 0 after the last threshold.
 */
using System.Numerics;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public int money = 0;
    public int gameLevel = 0;

    int actualEnemyKilled = 0;
    public int[] enemiesToKillToNextLevel;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        EventsManager.instance.EnemyDead += EnemyDead;
    }

    private void Update()
    {
        // Releasing the A key adds 10 money.
        if (Input.GetKeyUp(KeyCode.A))
        {
            AddMoney(10);
        }

    }

    private void OnDestroy()
    {
        EventsManager.instance.EnemyDead -= EnemyDead;
    }
    
    public void AddMoney(int amount)
    {
        money += amount;
    }

    public void SubstractMoney(int amount)
    {
        // There is no floor check here. Upgrade.OnUpgrade checks funds before it calls this.
        money -= amount;
    }
    
    /// <summary>
    /// The kill count is not reset between levels, so thresholds are cumulative. With {5, 12},
    /// level 1 comes at 5 kills, and at 12 kills gameLevel wraps to 0 with the count reset.
    /// </summary>
    private void EnemyDead(int moneyValue)
    {
        actualEnemyKilled++;
        if (actualEnemyKilled >= enemiesToKillToNextLevel[gameLevel])
        {
            gameLevel++;
            if (gameLevel >= enemiesToKillToNextLevel.Length)
            {
                gameLevel = 0;
                actualEnemyKilled = 0;
            }
        }
    }

    public int GetMoney => money;
}
