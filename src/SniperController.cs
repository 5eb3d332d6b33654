/*
 * Runs the player's sniper. Each frame it moves a UI crosshair to the mouse and shows it only
 * while the pointer is over something in raycastMask. On click, if the cooldown has passed and
 * ammo remains, it damages every Enemy-tagged collider under the cursor. It spends a bullet only
 * when something in the mask was hit, and plays a recoil tween on the crosshair. An empty magazine
 * starts a timed reload that fills a progress bar and restores maxBullets. Upgrade events raise
 * damage, magazine size and reload speed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SniperController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera mainCamera;
    [SerializeField] private Image sniperCross;
    [SerializeField] private Image reloadingBarImage;
    [SerializeField] private Image[] bulletsUI;
    [SerializeField] private LayerMask raycastMask;

    [Header("Raycast")]
    [SerializeField] private float rayDistance = 1000f;

    [Header("Shoot")]
    [SerializeField] private float fireCooldown = 0.3f;

    // Scope recoil
    private float recoilOffsetY = 0f;
    [Header("Scope Recoil")]
    [SerializeField] private float recoilUp = 12f;
    [SerializeField] private float recoilDuration = 0.08f;
    private int recoilTweenId = -1;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip shot;
    [SerializeField] private AudioClip load;
    
    private int bullets = 3;
    public int maxBullets = 3;
    
    [SerializeField] private int damage = 1;
    public float timeToReload = 5f;

    private RectTransform crossRect;
    private float lastFireTime;
    private bool isReloading;

    #region Public Events

    private void Awake()
    {
        crossRect = sniperCross.GetComponent<RectTransform>();
        if (mainCamera == null)
            mainCamera = Camera.main;
        
    }
    
    private void Start()
    {
        UpdateBulletsUI();

        EventsManager.instance.UpgradeMoreBullets += UpgradeMoreBullets;
        EventsManager.instance.UpgradeReload += UpgradeReload;
        EventsManager.instance.UpgradeDamage += UpgradeDamage;
    }

    private void OnDestroy()
    {
        EventsManager.instance.UpgradeMoreBullets -= UpgradeMoreBullets;
        EventsManager.instance.UpgradeReload -= UpgradeReload;
        EventsManager.instance.UpgradeDamage -= UpgradeDamage;
    }
    
    private void Update()
    {
        UpdateCrosshairPosition();
        HandleShootInput();
    }

    private void UpgradeDamage()
    {
        damage++;
    }

    #endregion
    
    #region private

    private void UpdateCrosshairPosition()
    {
        Vector3 rayOrigin = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        // A zero direction makes the raycast a point test at the mouse's world position.
        RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.zero, 100f, raycastMask);

        if (hit.collider != null)
        {
            crossRect.gameObject.SetActive(true);
        }
        else
        {
            crossRect.gameObject.SetActive(false);
        }
        
        // The crosshair follows the mouse in screen space, raised by the current recoil offset.
        crossRect.position = Input.mousePosition + new Vector3(0, recoilOffsetY, 0);
    }

    private void HandleShootInput()
    {
        if (Input.GetMouseButtonDown(0) && CanShoot())
        {
            Shoot();
        }
    }

    private void UpgradeReload()
    {
        // Each upgrade shortens the reload by 0.15 s, for example from 5 to 4.85.
        timeToReload -= 0.15f;
    }
    
    #endregion
    
    #region Shoot

    private bool CanShoot()
    {
        return Time.time >= lastFireTime + fireCooldown && bullets>0;
    }

    private void Shoot()
    {
        // The cooldown restarts on every click that passes CanShoot, including misses.
        lastFireTime = Time.time;
        
        Vector3 mouseScreenPos = Input.mousePosition;
mouseScreenPos.z = Mathf.Abs(mainCamera.transform.position.z); // Esto es CLAVE: profundidad igual a la cámara

// OverlapPointAll returns every collider at the point, so one shot can damage several overlapping
// enemies.
Collider2D[] hits = Physics2D.OverlapPointAll(mainCamera.ScreenToWorldPoint(mouseScreenPos), raycastMask);

if (hits.Length > 0)
{
    foreach (Collider2D h in hits)
    {
        if (h.CompareTag("Enemy"))
        {
            h.GetComponent<IDamageable>()?.TakeDamage(damage);
        }
    }
    
    // Only hits inside the mask spend a bullet, so clicks on empty space cost nothing.
    BulletUsed();
}
else
{
    Debug.Log($"❌ No hay nada en Layer Mask: {raycastMask.value}");
}


    }

    private void BulletUsed()
    {
        bullets--;
        audioSource.PlayOneShot(shot);
        UpdateBulletsUI();
        ShakeScope();
        // Empty magazine starts reloading unless a reload already runs; CanShoot blocks firing until
        // bullets are refilled.
        if (bullets <= 0 && !isReloading)
        {
            StartCoroutine(Reloading());
        }
    }

    private IEnumerator Reloading()
    {
        isReloading = true;
        audioSource.PlayOneShot(load);
        float actualTime = 0;
        // The fill is elapsed / timeToReload. With timeToReload 5, the bar is half full at 2.5 s.
        while (actualTime < timeToReload)
        {
            actualTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
            sniperCross.color = Color.gray;
            reloadingBarImage.fillAmount = actualTime/timeToReload;
        }
        sniperCross.color = Color.white;
        // The full magazine is restored only after the whole wait, and isReloading is cleared so
        // the next empty magazine can reload again.
        bullets = maxBullets;
        isReloading = false;
        reloadingBarImage.fillAmount = 0;
        UpdateBulletsUI();
    }

    private void UpgradeMoreBullets()
    {
        maxBullets++;
        // The new slot arrives loaded, so bullets rises along with the maximum.
        bullets++;
        UpdateBulletsUI();
    }
    
    #endregion

    #region UI

    private void UpdateBulletsUI()
    {
        // bulletsUI needs at least maxBullets images. Slots below bullets are white and the rest
        // gray: with maxBullets 4 and bullets 1, slot 0 is white and slots 1–3 are gray.
        for (int i = 0; i < maxBullets; i++)
        {
            bulletsUI[i].gameObject.SetActive(true);
            if (i >= bullets)
            {
                bulletsUI[i].color = Color.gray;
                continue;
            }
            bulletsUI[i].color = Color.white;
        }
    }
    
    private void ShakeScope()
    {
        // Only the return tween's id is kept, so a new shot cancels a return still in progress.
        if (recoilTweenId != -1)
            LeanTween.cancel(recoilTweenId);

        recoilOffsetY = 0f;

        // The offset rises from 0 to recoilUp, then a second tween brings it back to 0, each over
        // recoilDuration.
        LeanTween.value(gameObject, 0f, recoilUp, recoilDuration)
            .setEaseOutQuad()
            .setOnUpdate((float v) =>
            {
                recoilOffsetY = v;
            })
            .setOnComplete(() =>
            {
                recoilTweenId = LeanTween.value(gameObject, recoilUp, 0f, recoilDuration)
                    .setEaseInQuad()
                    .setOnUpdate((float v) =>
                    {
                        recoilOffsetY = v;
                    }).id;
            });
    }


    #endregion
    
    /// <summary>
    /// Draws the point Shoot tests, using the same depth conversion, as a small yellow circle in
    /// the editor.
    /// </summary>
    private void OnDrawGizmos()
{
    if (mainCamera == null) return;

    // Posición del Empty en pantalla (el mouse)
    Vector3 mouseScreenPos = Input.mousePosition;

// Usamos la distancia entre cámara y el scope para simular el z
    mouseScreenPos.z = Mathf.Abs(mainCamera.transform.position.z);

    Vector2 worldPos = mainCamera.ScreenToWorldPoint(mouseScreenPos);

    Gizmos.color = Color.yellow;
    Gizmos.DrawWireSphere(worldPos, 0.3f); // pequeño círculo en pantalla
}

}
