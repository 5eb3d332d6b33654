/*
 * Drives one enemy: it moves in a straight line at moveSpeed and bounces off colliders tagged
 * Enemy or Obstacle. It is steered back toward the world origin once it leaves the soft or hard
 * boundary around the map size taken from its parent EnemiesManager. SniperController damages it
 * through IDamageable. At zero health it stops moving, fades out, adds
 * EnemiesManager.extraMoneyUpgrade to its value and raises EventsManager.OnEnemyDead with that
 * amount, then destroys itself. A looping LeanTween squash plays while it walks and is paused on
 * death.
 */
using System;
using System.Collections;
using UnityEngine;

public class Enemy : MonoBehaviour, IDamageable
{
    [Header("Value")] public int value;
    [Header("Health")]
    [SerializeField] private int health = 1;

    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2.5f;
    [SerializeField] private float directionChangeCooldown = 0.2f;
    
    [Header("Map Return")]
    [SerializeField] private float softBoundaryOffset = 2f; // Se acerca suavemente
    [SerializeField] private float hardBoundaryOffset = 5f; // Vuelve directo hacia el centro
    [SerializeField] private float turnSpeed = 4f; // Qué tan rápido se reorienta
    
    [Header("References")]
    [SerializeField] private SpriteRenderer spriteRenderer;
    
    [Header("Floating Text")]
    [SerializeField] private FloatingText floatingTextPrefab;
    [SerializeField] private Transform floatingTextSpawnPoint;

    private int colorTweenId = -1;
    private Vector2 mapSize;
    private Vector2 moveDirection;
    /// <summary>
    /// Time of the last bounce or forced return. Trigger bounces within directionChangeCooldown of
    /// it are ignored.
    /// </summary>
    private float lastDirectionChangeTime;
    private EnemiesManager enemiesManager;
    private bool isDying = false;

    [Header("animations")]
    [SerializeField] private float speed;
    [SerializeField] private float to;
    LTDescr walk;
    
    #region Unity Events

    private void Awake()
    {
        // The enemy must be spawned under an EnemiesManager, as that manager does with
        // Instantiate(..., transform). Otherwise the next line has no manager to read from.
        enemiesManager = GetComponentInParent<EnemiesManager>();
        mapSize = enemiesManager.GetMapSize;
        // Gives each enemy its own material instance, so a change to its material does not reach
        // other sprites that share the original.
        spriteRenderer.material = new Material(spriteRenderer.material);

        PickRandomDirection();
    }

    private void Start()
    {
        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        AnimateWalk();
    }

    private void Update()
    {
        // The boundary is checked before moving so that a corrected direction is already used this
        // frame.
        HandleMapBoundary();
        Move();
    }

    #endregion
    
    #region Private

    private void Move()
    {
        transform.Translate(moveDirection * moveSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Limits are measured from the world origin. For mapSize (10, 6), innerArea is (4.75, 2.75),
    /// the soft limit with offset 2 is (6.75, 4.75) and the hard limit with offset 5 is (9.75,
    /// 7.75). Leaving either box on either axis counts as beyond it.
    /// </summary>
    private void HandleMapBoundary()
    {
        Vector2 pos = transform.position;

        Vector2 innerArea = (mapSize - Vector2.one * 0.5f) * 0.5f;
        Vector2 softLimit = innerArea + Vector2.one * softBoundaryOffset;
        Vector2 hardLimit = innerArea + Vector2.one * hardBoundaryOffset;

        bool beyondSoft = Mathf.Abs(pos.x) > softLimit.x || Mathf.Abs(pos.y) > softLimit.y;
        bool beyondHard = Mathf.Abs(pos.x) > hardLimit.x || Mathf.Abs(pos.y) > hardLimit.y;

        // The hard case is tested first and returns early, so a point beyond both limits gets the
        // immediate turn, not the gradual one.
        if (beyondHard)
        {
            ForceReturnToMap();
            return;
        }
        
        if (beyondSoft)
        {
            SoftReturnToMap();
        }
    }

    private void SoftReturnToMap()
    {
        Vector2 targetDir = (-(Vector2)transform.position).normalized;
        // Blends by deltaTime * turnSpeed each frame. At 60 fps and turnSpeed 4 that is about
        // 0.067 of the way toward the centre per frame.
        moveDirection = Vector2.Lerp(moveDirection, targetDir, Time.deltaTime * turnSpeed);
    }
    
    private void ForceReturnToMap()
    {
        moveDirection = (-(Vector2)transform.position).normalized;
        // Stamping the time makes trigger bounces wait out the cooldown, so a collision can't turn
        // the enemy straight back out.
        lastDirectionChangeTime = Time.time;
    }

    private void PickRandomDirection()
    {
        moveDirection = UnityEngine.Random.insideUnitCircle.normalized;
    }

    private Vector2 GetCollisionNormal(Collider2D other)
    {
        // When the enemy's position is inside the other collider, ClosestPoint returns that same
        // position. The difference is then zero, which the check below replaces with a random
        // normal.
        Vector2 closestPoint = other.ClosestPoint(transform.position);
        Vector2 normal = (transform.position - (Vector3)closestPoint).normalized;

        if (normal == Vector2.zero)
            normal = UnityEngine.Random.insideUnitCircle.normalized;

        return normal;
    }

    #endregion
    
    #region Public

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Enemy") && !other.CompareTag("Obstacle"))
            return;

        // The cooldown stops several overlapping triggers in quick succession from flipping the
        // direction back and forth.
        if (Time.time < lastDirectionChangeTime + directionChangeCooldown)
            return;

        Vector2 normal = GetCollisionNormal(other);
        // Reflects the current heading about the surface normal and renormalizes it, so the speed
        // stays moveSpeed.
        moveDirection = Vector2.Reflect(moveDirection, normal).normalized;
        lastDirectionChangeTime = Time.time;
    }

    #endregion
    
    #region IDamageable

    public void TakeDamage(int damage)
    {
        // Once dying, further hits neither subtract health nor spawn text. This keeps the death
        // sequence and its money event from starting twice.
        if (isDying) return;

        health -= damage;

        ShowDamageText(damage);
        StartCoroutine(ReceiveDamageFeedback());

        // Health can drop below zero when damage exceeds what is left, so the test uses <= 0.
        if (health <= 0)
            StartCoroutine(DieWithCurtain());
    }
    
    #endregion
    
    #region Feedback

    private void ShowDamageText(int damage)
    {
        // 1) Instanciás el prefab colocándolo en la posición deseada
        FloatingText instance = Instantiate(floatingTextPrefab, floatingTextSpawnPoint.position, Quaternion.identity);

        // 2) Llamás a Init en el componente y le pasás lo que quieras mostrar al ser instanciado
        instance.Init(
            $"-{damage}",                  // Texto
            Color.red                      // Color
        );
    }

    private IEnumerator ReceiveDamageFeedback()
    {
        spriteRenderer.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.color = Color.white;
    }

    private IEnumerator DieWithCurtain()
    {
        walk.pause();
        isDying = true;

        GetComponent<Collider2D>().enabled = false;
        // Disabling the collider keeps shots and triggers from finding the enemy. Disabling the
        // component stops Update and movement, while this coroutine keeps running.
        enabled = false;

        float duration = 0.4f;
        float elapsed = 0f;
        // The colour is captured after ReceiveDamageFeedback has tinted the sprite red, so the
        // fade runs on that tint.
        Color c = spriteRenderer.color;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // The fade is linear over 0.4 s. At elapsed 0.1 the alpha is 1 - 0.25 = 0.75, and it
            // reaches 0 when elapsed passes the duration.
            float alpha = elapsed / duration;

            c.a = Mathf.Lerp(1f, 0f, alpha);
            spriteRenderer.color = c;

            yield return null;
        }

        HandleDead();
    }

    private void HandleDead()
    {
        // The reward is the prefab's base value plus the upgrade count held by the manager. For
        // example, value 3 with two money upgrades gives 5.
        int value = this.value + enemiesManager.extraMoneyUpgrade;

        ShowMoneyText(value);
        
        // Listeners credit this amount to GameManager and advance the death and level counters.
        // The event fires before the GameObject is destroyed.
        EventsManager.instance.OnEnemyDead(value);
        
        Destroy(gameObject);
    }
    
    private void ShowMoneyText(int money)
    {
        // 1) Instanciás el prefab colocándolo en la posición deseada
        FloatingText instance = Instantiate(floatingTextPrefab, floatingTextSpawnPoint.position, Quaternion.identity);

        // 2) Llamás a Init en el componente y le pasás lo que quieras mostrar al ser instanciado
        instance.Init(
            $"+{money}$",                  // Texto
            Color.green                       // Color
        );
    }

    #endregion

    #region animation

    private void AnimateWalk()
    {
        // The tween is kept in walk so DieWithCurtain can pause the ping-pong loop.
        walk = LeanTween.scaleY(gameObject, to, speed).setLoopPingPong();
    }

    #endregion

}
