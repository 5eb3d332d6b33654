/*
 * A single scene-wide event hub. Upgrade buttons and dying enemies call its On* methods, and
 * managers subscribe in Start and unsubscribe in OnDestroy. The null-conditional invoke makes
 * raising an event with no subscribers do nothing.
 */
using System;
using UnityEngine;

public class EventsManager : MonoBehaviour
{
    public static EventsManager instance;
    
    private void Awake()
    {
        // The first instance to wake becomes the shared one, and any later copy destroys its own
        // GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public event Action SpawnEnemies;
    public event Action<int> EnemyDead;
    public event Action UpgradeDamage;
    public event Action UpgradeMoreMoney;
    public event Action UpgradeReload;
    public event Action UpgradeMoreBullets;
    public event Action UpgradeMoreEnemies;

    public void OnSpawnEnemies() => SpawnEnemies?.Invoke();
    public void OnEnemyDead(int moneyValue) => EnemyDead?.Invoke(moneyValue);
    public void OnUpgradeDamage() => UpgradeDamage?.Invoke();
    public void OnUpgradeMoreMoney() => UpgradeMoreMoney?.Invoke();
    public void OnUpgradeReload() => UpgradeReload?.Invoke();
    public void OnUpgradeMoreBullets() => UpgradeMoreBullets?.Invoke();
    public void OnUpgradeMoreEnemies() => UpgradeMoreEnemies?.Invoke();
}
