/*
 * A shop button for one upgrade. cost is indexed by lv, which starts at 1, and a cost of 0 marks
 * the maximum level. Each frame the button is enabled only if money covers the current cost and
 * that cost is not 0. A purchase deducts the cost and invokes the upgrade UnityEvent. That event
 * is wired to one of the Upgrade* methods, which raise the matching EventsManager event. With cost
 * {0, 50, 100, 0}, the button shows $50, then $100, then "MAX".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Upgrade : MonoBehaviour
{
    public int[] cost;
    public int lv = 1;
    
    [SerializeField] string name;
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI moneyText;
    [SerializeField] Image bg;
    [SerializeField] Button btn;
    [SerializeField] Sprite icon;
    [SerializeField] Image iconImage;
    public UnityEvent upgrade;

    private void Start()
    {
        iconImage.sprite = icon;
        ShowCost();
        title.text = name;
    }

    private void Update()
    {
        // Checking cost != 0 disables the button once lv reaches the terminal 0 entry.
        EnableToPurchase(GameManager.instance.money >= cost[lv]  && cost[lv] !=0);
    }

    private void ShowCost()
    {
        moneyText.text = $"$ {cost[lv]}";
    }

    public void UpgradeMoreMoney()
    {
        EventsManager.instance.OnUpgradeMoreMoney();
    }
    public void UpgradeReload()
    {
        EventsManager.instance.OnUpgradeReload();
    }
    public void UpgradeMoreEnemies()
    {
        EventsManager.instance.OnUpgradeMoreEnemies();
    }
    public void UpgradeDamage()
    {
        EventsManager.instance.OnUpgradeDamage();
    }
    public void UpgradeBullets()
    {
        EventsManager.instance.OnUpgradeMoreBullets();
    }
    
    
    #region Public

    private void EnableToPurchase(bool enable)
    {
        btn.interactable = enable;
    
        if (enable)
        {
            title.color = Color.black;
            moneyText.color = Color.black;
            iconImage.color = Color.white;
        }
        else
        {
            title.color = Color.gray;
            moneyText.color = Color.gray;
            iconImage.color = Color.gray;
        }
    }

    public void OnUpgrade()
    {
        if (GameManager.instance.GetMoney >= cost[lv])
        {
            GameManager.instance.SubstractMoney(cost[lv]);
            
            if (upgrade != null)
                upgrade.Invoke();
        
            // lv advances after paying, so cost needs a trailing 0 entry. Otherwise the next read
            // runs past the array's end.
            lv++;
            ShowCost();

            if (cost[lv] == 0)
            {
                moneyText.text = "MAX";
            }
        }
    }
    
    #endregion
}
