/*
 * Drives the revolver's on-gun ammo displays from the chamber states of a Revolver found on this
 * object or a parent. Each frame, Update counts the full, unspent chambers. It then feeds that
 * count, in order, through the text counters, the low-ammo mesh, the chamber pips, the rounds
 * display, the empty-gun visuals and the low-ammo warning. Start must run first, because it caches
 * which text and image fields are set and takes the per-renderer material that the texture-offset
 * mode writes into. The previous frame's count is kept so the warning code can tell when ammo
 * crosses the low threshold or reaches zero.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LaredoRevolverUI : MonoBehaviour
{
    /// <summary>
    /// Serializable so pips can be set up in the Inspector. Each entry pairs one renderer with one
    /// chamber index and the two materials that UpdatePips chooses between.
    /// </summary>
    [System.Serializable]
    public class ChamberPip
    {
        [Tooltip("The MeshRenderer representing this chamber's physical UI pip.")]
        public MeshRenderer pipRenderer;
        
        [Tooltip("The index of the cylinder chamber (0 to 5) this pip represents.")]
        public int chamberIndex;

        [Tooltip("The material to use when the chamber is loaded (unfired).")]
        public Material loadedMaterial;

        [Tooltip("The material to use when the chamber is empty or has a spent casing.")]
        public Material emptySpentMaterial;
    }

    [Header("Low Ammo Indicator Mesh")]
    [Tooltip("The MeshRenderer of the mesh that should change material based on ammo count.")]
    public MeshRenderer lowAmmoMeshRenderer;
    
    [Tooltip("The material to use when ammo is high (e.g., Yellow at 4-6 rounds).")]
    public Material normalAmmoMaterial;
    
    [Tooltip("The material to use when ammo is low (e.g., Red at 3 or fewer rounds).")]
    public Material lowAmmoMaterial;

    [Header("Rounds Left Display (Texture Offset or Material Swap)")]
    [Tooltip("The MeshRenderer used to display the rounds-left counter on the physical gun.")]
    public MeshRenderer roundsDisplayRenderer;

    [Tooltip("The reload indicator mesh that pops up when there are 0 rounds left.")]
    public GameObject reloadMesh;
    
    [Tooltip("The ammo threshold at or below which the material swaps to lowAmmoMaterial.")]
    public int lowAmmoThreshold = 3;
    
    [Header("Revolver Chamber Pips")]
    [Tooltip("List of custom chamber pips to update. Map each pip renderer to its physical chamber index.")]
    public List<ChamberPip> chamberPips = new List<ChamberPip>();
    
    [Tooltip("If true, the display will swap materials from the list below. If false, it will modify texture offset.")]
    public bool useMaterialSwapForRounds = false;

    [Tooltip("List of materials representing rounds left. Index 0 is 0 rounds, Index 1 is 1 round, up to Index 6.")]
    public List<Material> roundsMaterials = new List<Material>();

    [Tooltip("If using texture offset, this is the shader property name (usually _MainTex).")]
    public string texturePropertyName = "_MainTex";

    [Tooltip("The offset step per round (e.g. x: 0.1, y: 0.0). The offset will be calculated as currentAmmo * offsetStep.")]
    public Vector2 offsetStep = new Vector2(0.1f, 0f);

    [Header("Empty State & Reload Mesh")]
    [Tooltip("Meshes that will be hidden when the revolver has 0 rounds left.")]
    public List<GameObject> meshesToHideWhenEmpty = new List<GameObject>();

    [Tooltip("The interval (in seconds) at which the reload mesh flickers on and off when empty.")]
    public float reloadFlickerInterval = 1f;
    
    [Header("Legacy Ammo Counter Settings (UI Text)")]
    [Tooltip("Optional text to display ammo left in the gun.")]
    public Text UItext;
    
    [Tooltip("Optional text to display maximum ammo.")]
    public Text MaxAmmoText;
    
    [Tooltip("Text to display the type of ammo.")]
    public Text ammoTypeText;
    
    [Tooltip("Adds a minimum character count.")]
    public bool AddMinCharLength;
    
    [Tooltip("If MinCharLength is 2 and rounds left is 5, it will display 05 instead of 5.")]
    public int MinCharLength;
    
    [Tooltip("Toggles ticking display transition rather than instant value changes.")]
    public bool enableDispLerp;
    
    [Tooltip("MaxAmmo will also lerp according to the DispLerpAmt.")]
    public bool enableLerpForMaxAmmo;

    [Range(0f, 0.2f)]
    public float DispLerpAmt;

    [Header("Fire Mode Display (Optional)")]
    [Tooltip("Text to display the fire mode (e.g., Safe, Single).")]
    public Text fireModeText;
    
    [Tooltip("Image to display fire mode visually.")]
    public Image fireModeImage;
    
    [Tooltip("Sprites for each fire mode: 0=Safe, 1=Single, 2=FullAuto, 3=Burst, 4=Other.")]
    public Sprite[] fireModeSprites;

    [Header("Low Ammo Warning (Optional)")]
    [Tooltip("Percentage of max ammo at which the warning triggers (e.g. 25 means 25%).")]
    [Range(0f, 100f)]
    public float lowAmmoThresholdPercent = 25f;
    
    [Tooltip("Enable sound and blink effects when ammo drops to a percentage of max.")]
    public bool enableLowAmmoWarning;
    
    [Tooltip("AudioSource used to play warning sounds.")]
    public AudioSource warningAudioSource;
    
    [Tooltip("Sound played once when ammo drops to or below the low ammo threshold.")]
    public AudioClip lowAmmoClip;
    
    [Tooltip("Sound played once when ammo is fully depleted (0 rounds).")]
    public AudioClip depletedAmmoClip;
    
    [Tooltip("Enable blinking on the ammo text when at or below the low ammo threshold.")]
    public bool enableLowAmmoBlink;
    
    [Tooltip("How many times per second the text blinks on/off.")]
    public float blinkRate = 4f;

    /// <summary>
    /// Looked up every frame until found. While it is null, the getters fall back to 0 rounds, 6
    /// max, an empty ammo type and "N/A" for the fire mode.
    /// </summary>
    private Revolver _revolver;
    /// <summary>
    /// These hold the last values actually shown by the two text counters.
    /// CalculateAmmoCounterAmount reads and overwrites them, so a lerped display continues from
    /// where it stopped.
    /// </summary>
    private int lastAmountOfBullets;
    private int lastAmountOfMaxBullets;
    /// <summary>
    /// While the warning code runs, this still holds the previous frame's round count. It starts at
    /// -1 so the first frame is never treated as having had ammo.
    /// </summary>
    private int _previousAmmoCount = -1;
    private bool _hasPlayedLowAmmoSound;
    /// <summary>
    /// Set once the depleted clip plays. It is cleared only when ammo climbs back above the
    /// percentage threshold or the warning is disabled, and while it is set the ammo text keeps
    /// blinking.
    /// </summary>
    private bool _hasPlayedDepletedSound;
    private bool _isBlinking;
    private float _blinkTimer;
    /// <summary>
    /// These drive the reload-mesh flicker. The state starts true, so the reload mesh appears at
    /// once when ammo first hits zero.
    /// </summary>
    private float _flickerTimer;
    private bool _flickerState = true;
    
    /// <summary>
    /// A per-renderer material copy that the texture-offset mode writes into, and that OnDestroy
    /// destroys.
    /// </summary>
    private Material _instantiatedRoundsMaterial;
    private bool _isUItextNotNull;
    /// <summary>
    /// Cached by NullCheck at Start. Text or image fields assigned later are ignored until
    /// NullCheck is called again.
    /// </summary>
    private bool _isMaxAmmoTextNotNull;
    private bool _isammoTypeTextNotNull;
    private bool _isfireModeTextNotNull;
    private bool _isfireModeImageNotNull;

    void Start()
    {
        NullCheck();
        CacheMaterialInstance();
    }

    private void GetRevolverReference()
    {
        if (_revolver == null)
        {
            _revolver = GetComponent<Revolver>() ?? GetComponentInParent<Revolver>();
        }
    }

    /// <summary>
    /// Reading renderer.material makes Unity create a material instance for that renderer, so the
    /// offset changes touch only this gun. The instance is taken only if the texture-offset mode is
    /// selected at Start; if the mode is switched later, the offset path has no material and does
    /// nothing.
    /// </summary>
    private void CacheMaterialInstance()
    {
        if (roundsDisplayRenderer != null && !useMaterialSwapForRounds)
        {
            _instantiatedRoundsMaterial = roundsDisplayRenderer.material;
        }
    }

    /// <summary>
    /// Frees the material instance created by CacheMaterialInstance together with this component.
    /// </summary>
    void OnDestroy()
    {
        if (_instantiatedRoundsMaterial != null)
            Destroy(_instantiatedRoundsMaterial);
    }

    void Update()
    {
        // Retried every frame, so a Revolver that becomes reachable after Start is still picked
        // up.
        GetRevolverReference();
        
        // Both counts are computed once and shared by every display below. With no revolver they
        // are 0 and 6, so the empty-gun visuals show.
        int currentAmmo = GetAmmoCount();
        int maxAmmo = GetMaxAmmoCount();
        
        if (_isUItextNotNull)
        {
            // The field is passed by ref so the next frame's lerp starts from the value shown now.
            string counterString = CalculateAmmoCounterAmount(currentAmmo, ref lastAmountOfBullets, enableDispLerp, DispLerpAmt, AddMinCharLength, MinCharLength);
            UItext.text = counterString;
        }
        
        if (_isMaxAmmoTextNotNull)
        {
            string maxCounterString = CalculateAmmoCounterAmount(maxAmmo, ref lastAmountOfMaxBullets, enableLerpForMaxAmmo, DispLerpAmt, AddMinCharLength, MinCharLength);
            MaxAmmoText.text = maxCounterString;
        }
        
        if (_isammoTypeTextNotNull)
        {
            ammoTypeText.text = GetAmmoType();
        }
        
        if (_isfireModeTextNotNull || _isfireModeImageNotNull)
        {
            string mode = GetFireMode();
            
            if (_isfireModeTextNotNull)
                fireModeText.text = mode;
            
            if (_isfireModeImageNotNull && fireModeSprites != null && fireModeSprites.Length > 0)
            {
                // "Single" and "DoubleAction" share sprite 1. Anything unmatched, including "N/A",
                // maps to sprite 4, which is skipped if the array holds fewer than five sprites.
                int idx = GetSpriteIndexForMode(mode);
                if (idx >= 0 && idx < fireModeSprites.Length)
                    fireModeImage.sprite = fireModeSprites[idx];
            }
        }

        // >>> Low Ammo Indicator Mesh Material Swap <<<
        UpdateLowAmmoMesh(currentAmmo);

        // >>> Update 6 Chamber UI Pips <<<
        UpdatePips();

        // >>> Update Rounds Left Display (Texture Offset / Material Swap) <<<
        UpdateRoundsDisplay(currentAmmo);

        // >>> Ammo = 0 Logic: Reload Mesh Flicker & Custom Meshes Hide <<<
        UpdateEmptyGunVisuals(currentAmmo);

        // Turning the warning off clears the blink and sound flags, so turning it back on starts
        // fresh.
        if (enableLowAmmoWarning)
        {
            UpdateLowAmmoWarning(currentAmmo, maxAmmo);
        }
        else
        {
            ResetWarningState();
        }
        
        // Stored last so the warning code above compared against the previous frame's count.
        _previousAmmoCount = currentAmmo;
    }

    private void UpdateLowAmmoMesh(int currentAmmo)
    {
        if (lowAmmoMeshRenderer == null) return;

        // This uses the raw round count: with a threshold of 3, four rounds pick
        // normalAmmoMaterial and three pick lowAmmoMaterial. A null target leaves the current
        // material in place.
        Material targetMat = currentAmmo > lowAmmoThreshold ? normalAmmoMaterial : lowAmmoMaterial;
        if (targetMat != null && lowAmmoMeshRenderer.sharedMaterial != targetMat)
        {
            lowAmmoMeshRenderer.sharedMaterial = targetMat;
        }
    }

    private void UpdatePips()
    {
        if (chamberPips == null) return;

        for (int i = 0; i < chamberPips.Count; i++)
        {
            ChamberPip pip = chamberPips[i];
            if (pip == null || pip.pipRenderer == null) continue;

            bool isChamberLoaded = false;

            // Check if the gun has the specific chamber and check its state
            if (_revolver != null && _revolver.Chambers != null && pip.chamberIndex >= 0 && pip.chamberIndex < _revolver.Chambers.Length)
            {
                FVRFireArmChamber chamber = _revolver.Chambers[pip.chamberIndex];
                if (chamber != null && chamber.IsFull && !chamber.IsSpent)
                {
                    isChamberLoaded = true;
                }
            }

            Material targetMat = isChamberLoaded ? pip.loadedMaterial : pip.emptySpentMaterial;
            if (targetMat != null && pip.pipRenderer.sharedMaterial != targetMat)
            {
                pip.pipRenderer.sharedMaterial = targetMat;
            }
        }
    }

    private void UpdateRoundsDisplay(int currentAmmo)
    {
        if (roundsDisplayRenderer == null) return;

        if (useMaterialSwapForRounds)
        {
            // Index matching based on rounds count
            if (roundsMaterials != null && currentAmmo >= 0 && currentAmmo < roundsMaterials.Count)
            {
                Material targetMat = roundsMaterials[currentAmmo];
                if (targetMat != null && roundsDisplayRenderer.sharedMaterial != targetMat)
                {
                    roundsDisplayRenderer.sharedMaterial = targetMat;
                }
            }
        }
        else
        {
            // Texture offset: offset = currentAmmo * offsetStep
            if (_instantiatedRoundsMaterial != null)
            {
                // With offsetStep (0.1, 0) and 4 rounds the offset is (0.4, 0). Zero rounds always
                // yields (0, 0).
                Vector2 offset = new Vector2(currentAmmo * offsetStep.x, currentAmmo * offsetStep.y);
                _instantiatedRoundsMaterial.SetTextureOffset(texturePropertyName, offset);
            }
        }
    }

    private void UpdateEmptyGunVisuals(int currentAmmo)
    {
        // Exactly zero triggers the empty state, which is also the case when no revolver is found.
        if (currentAmmo == 0)
        {
            // 1. Hide custom visual meshes
            if (meshesToHideWhenEmpty != null)
            {
                for (int i = 0; i < meshesToHideWhenEmpty.Count; i++)
                {
                    GameObject go = meshesToHideWhenEmpty[i];
                    if (go != null && go.activeSelf)
                    {
                        go.SetActive(false);
                    }
                }
            }

            // 2. Reload mesh flicker
            if (reloadMesh != null)
            {
                // With an interval of 1 second the mesh shows for one second and hides for the
                // next. The timer resets to 0 at each toggle, so leftover frame time is dropped.
                _flickerTimer += Time.deltaTime;
                if (_flickerTimer >= reloadFlickerInterval)
                {
                    _flickerState = !_flickerState;
                    _flickerTimer = 0f;
                }
                reloadMesh.SetActive(_flickerState);
            }
        }
        else
        {
            // Re-enable visual meshes when ammo is replenished
            if (meshesToHideWhenEmpty != null)
            {
                for (int i = 0; i < meshesToHideWhenEmpty.Count; i++)
                {
                    GameObject go = meshesToHideWhenEmpty[i];
                    if (go != null && !go.activeSelf)
                    {
                        go.SetActive(true);
                    }
                }
            }

            if (reloadMesh != null && reloadMesh.activeSelf)
            {
                reloadMesh.SetActive(false);
            }
            // Resetting here makes the next empty period start with the reload mesh visible and a
            // full interval ahead.
            _flickerTimer = 0f;
            _flickerState = true;
        }
    }

    private void UpdateLowAmmoWarning(int currentAmmo, int maxAmmo)
    {
        bool isLowAmmo = false;
        bool wasLowAmmo = false;
        
        // With maxAmmo 6 and 25%, one round (16.7%) counts as low and two rounds (33.3%) do not,
        // so the low clip fires on the frame ammo goes from 2 to 1. Zero rounds never counts as
        // low here; the depleted branch below handles that case.
        if (maxAmmo > 0)
        {
            if (currentAmmo > 0)
            {
                float ammoPercent = (float)currentAmmo / (float)maxAmmo * 100f;
                isLowAmmo = ammoPercent <= lowAmmoThresholdPercent;
            }
            
            // A previous count of -1 or 0 counts as not low. So loading one round into an empty
            // gun, or starting at one round, plays the low clip.
            if (_previousAmmoCount > 0)
            {
                float prevPercent = (float)_previousAmmoCount / (float)maxAmmo * 100f;
                wasLowAmmo = prevPercent <= lowAmmoThresholdPercent;
            }
        }
        
        if (isLowAmmo && !wasLowAmmo)
        {
            PlayWarningClip(lowAmmoClip);
        }
        
        if (currentAmmo <= 0)
        {
            // Needs a drop from at least one round to zero between consecutive frames. A gun that
            // starts empty plays nothing.
            bool justBecameDepleted = _previousAmmoCount > 0;
            if (justBecameDepleted && !_hasPlayedDepletedSound)
            {
                PlayWarningClip(depletedAmmoClip);
                _hasPlayedDepletedSound = true;
            }
        }
        
        if (maxAmmo > 0 && currentAmmo > 0)
        {
            float ammoPercent = (float)currentAmmo / (float)maxAmmo * 100f;
            // Only rising above the percentage threshold re-arms the depleted clip. Reloading a
            // single round after running dry keeps the flag set.
            if (ammoPercent > lowAmmoThresholdPercent)
            {
                _hasPlayedDepletedSound = false;
            }
        }
        
        if (enableLowAmmoBlink && _isUItextNotNull && (isLowAmmo || _hasPlayedDepletedSound))
        {
            _isBlinking = true;
            _blinkTimer += Time.deltaTime;
            
            // With blinkRate 4 the period is 0.25 s, and the text is visible for the first 0.125 s
            // of each period. A rate of 0 or less falls back to a one-second period.
            float blinkPeriod = blinkRate > 0f ? 1f / blinkRate : 1f;
            bool blinkVisible = (_blinkTimer % blinkPeriod) < (blinkPeriod * 0.5f);
            
            UItext.enabled = blinkVisible;
        }
        else if (_isBlinking)
        {
            // Runs once after blinking stops, so the text is left enabled rather than in whichever
            // half of the cycle it ended.
            _isBlinking = false;
            _blinkTimer = 0f;
            
            if (_isUItextNotNull)
                UItext.enabled = true;
        }
    }
    
    /// <summary>
    /// Keeps the text visible and clears the sound flags while warnings are off.
    /// </summary>
    private void ResetWarningState()
    {
        if (_isBlinking)
        {
            _isBlinking = false;
            _blinkTimer = 0f;
            if (_isUItextNotNull)
                UItext.enabled = true;
        }
        _hasPlayedLowAmmoSound = false;
        _hasPlayedDepletedSound = false;
    }
    
    private void PlayWarningClip(AudioClip clip)
    {
        if (clip != null && warningAudioSource != null)
        {
            warningAudioSource.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Counts chambers that are full and not spent, so spent casings count as empty. A missing
    /// Chambers array gives 0.
    /// </summary>
    private int GetAmmoCount()
    {
        if (_revolver == null) return 0;
        
        int ammo = 0;
        
        if (_revolver.Chambers != null)
        {
            for (int i = 0; i < _revolver.Chambers.Length; i++)
            {
                FVRFireArmChamber chamber = _revolver.Chambers[i];
                if (chamber != null && chamber.IsFull && !chamber.IsSpent)
                {
                    ammo++;
                }
            }
        }
        
        return ammo;
    }
    
    private int GetMaxAmmoCount()
    {
        if (_revolver != null && _revolver.Chambers != null)
        {
            return _revolver.Chambers.Length;
        }
        return 6; // Default for Laredo
    }
    
    private string GetAmmoType()
    {
        if (_revolver != null)
        {
            // Only the first round class in the chamber list is used for the name.
            List<FireArmRoundClass> roundTypeList = _revolver.GetChamberRoundList();
            
            if (roundTypeList != null && roundTypeList.Count > 0)
            {
                return AM.GetFullRoundName(_revolver.RoundType, roundTypeList[0]);
            }
        }
        
        return string.Empty;
    }
    
    private string GetFireMode()
    {
        if (_revolver == null) return "N/A";
        
        if (_revolver.IsDoubleActionTrigger)
            return "DoubleAction";
        
        return "Single";
    }
    
    private int GetSpriteIndexForMode(string mode)
    {
        switch (mode)
        {
            case "Safe": return 0;
            case "Single": return 1;
            case "DoubleAction": return 1;
            default: return 4;
        }
    }
    
    /// <summary>
    /// The displayed value, not the real one, is written back into lastammo. With lerp on, the text
    /// therefore steps toward the target over several frames.
    /// </summary>
    public static string CalculateAmmoCounterAmount(int currentammo, ref int lastammo, bool lerp = false, float lerpAmt = 0f, bool pad = false, int padAmt = 0)
    {
        if (lerp)
            currentammo = LerpInt(lastammo, currentammo, lerpAmt);
        
        string str = currentammo.ToString();
        if (pad)
            str = PadStringNumberToAmt(str, padAmt);
        
        lastammo = currentammo;
        return str;
    }
    
    public static string PadStringNumberToAmt(string str, int minCharLength)
    {
        // When minCharLength is at or below the string length, diff is zero or negative, the loop
        // never runs and the string comes back unchanged.
        int diff = minCharLength - str.Length;
        for (int i = 0; i < diff; i++)
            str = "0" + str;
        return str;
    }
    
    /// <summary>
    /// From 6 toward 3 with lerp 0.1, Lerp gives 5.7 and FloorToInt gives 5; from 3 toward 6 it
    /// gives 3.3 and CeilToInt gives 4. When the target is 0, a result of 1 is pushed to 0: from 2
    /// with lerp 0.1, 1.8 floors to 1 and then becomes 0.
    /// </summary>
    public static int LerpInt(int a, int b, float lerp)
    {
        bool toZero = b == 0;
        // Rounds away from a, so each step moves at least one toward b
        a = b < a ? Mathf.FloorToInt(Mathf.Lerp(a, b, lerp)) : Mathf.CeilToInt(Mathf.Lerp(a, b, lerp));
        if (a == 1 && toZero)
            a = 0;
        return a;
    }
    
    /// <summary>
    /// Public so the cached flags can be refreshed after text or image fields change at runtime.
    /// </summary>
    public void NullCheck()
    {
        _isammoTypeTextNotNull = ammoTypeText != null;
        _isMaxAmmoTextNotNull = MaxAmmoText != null;
        _isUItextNotNull = UItext != null;
        _isfireModeTextNotNull = fireModeText != null;
        _isfireModeImageNotNull = fireModeImage != null;
    }
}
