using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short-lived text that drifts in a random direction, slows, and fades to transparent over its
/// lifetime.
/// </summary>
public class FloatingText : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float initialForce = 2.5f;
    [SerializeField] private float damping = 4f;

    [Header("Lifetime")]
    [SerializeField] private float lifeTime = 0.8f;

    [SerializeField] private TextMeshProUGUI text;

    private Vector2 velocity;
    private Color startColor;

    /// <summary>
    /// Inicializa este prefab de FloatingText con el contenido y color dados.
    /// </summary>
    public void Init(string value, Color color)
    {
        // Asigna el texto y color
        text.text = value;
        text.color = color;
        startColor = color;
        
        // Dispara en dirección aleatoria con fuerza inicial fija
        Vector2 dir = Random.insideUnitCircle.normalized;
        // Limits downward drift so text mostly moves sideways or up.
        dir.y = Mathf.Clamp(dir.y, -0.5f, 1f);
        velocity = dir * initialForce;

        // Destruir tras la vida útil
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        // Mover
        transform.position += (Vector3)(velocity * Time.deltaTime);
        // Desacelerar suavemente
        velocity = Vector2.Lerp(velocity, Vector2.zero, damping * Time.deltaTime);
        // Alpha drops linearly to zero just as the timed Destroy in Init fires.
        startColor.a -= Time.deltaTime / lifeTime;
        text.color = startColor;
    }
}
