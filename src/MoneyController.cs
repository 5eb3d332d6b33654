/*
 * Shows GameManager's money in a text label, rewritten every frame.
 */
using TMPro;
using UnityEngine;

public class MoneyController : MonoBehaviour
{
    public TextMeshProUGUI moneyText;
    
    private void Update()
    {
        moneyText.text = $"{GameManager.instance.money}";
    }
}
