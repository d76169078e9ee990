/*
 * Drives a Revolver's swing-out cylinder from a separate latch and loading rod instead of the
 * revolver's own release. Each Update forces the revolver's private release-pressed flag to false.
 * It then re-locks the arm and aligns the cylinder once a speedloader has been loaded into it.
 * Finally it reads the latch and rod poses through GetValue and EvaluateState to gate the rod's
 * grab collider and to eject once per rod pull. Locking and unlocking go through private Revolver
 * fields found by reflection in Start, so they must be bound before Update can change the arm.
 */
using FistVR;
using System;
using System.Reflection;
using UnityEngine;

public class RemingtonCylinderController : MonoBehaviour
{
    public enum ComparisonType
    {
        GreaterThan,
        LessThan,
        EqualTo
    }

    [Header("Core Weapon Reference")]
    public Revolver Weapon;

    [Header("Latch Configuration")]
    [Tooltip("The Transform representing the latch's moving mesh.")]
    public Transform LatchTransform;
    public bool LatchUsesRotation = true; // True = Euler Angles, False = Positional Vectors
    public FVRPhysicalObject.Axis LatchAxis = FVRPhysicalObject.Axis.X;
    public ComparisonType LatchOpenComparison = ComparisonType.GreaterThan;
    public float LatchOpenThreshold = 15.0f;

    [Header("Rod Configuration")]
    [Tooltip("The Transform representing the rod/pin's moving mesh.")]
    public Transform RodTransform;
    public bool RodUsesRotation = false; // True = Euler Angles, False = Positional Vectors
    public FVRPhysicalObject.Axis RodAxis = FVRPhysicalObject.Axis.Z;

    public ComparisonType RodOpenComparison = ComparisonType.GreaterThan;
    public float RodOpenThreshold = 0.08f;

    public ComparisonType RodClosedComparison = ComparisonType.LessThan;
    public float RodClosedThreshold = 0.02f;

    [Header("Colliders to Control")]
    [Tooltip("The grab collider on the loading rod. Locked until the Latch is pulled open.")]
    public Collider RodCollider;

    [Header("Cylinder Spawn Configuration")]
    [Tooltip("The Item ID of your spare cylinder in the item database (IM.OD).")]
    public string DefaultCylinderPrefabID;

    [Header("Current State Tracker")]
    public bool IsCylinderLoaded = true;

    [Header("Debugging")]
    public bool DebugLogging = false;

    // Reflection Fields to control the revolver's mesh arm states
    private FieldInfo m_isCylinderArmLockedField;
    private FieldInfo m_wasCylinderArmLockedField;
    private FieldInfo m_hasEjectedSinceOpeningField;
    private FieldInfo m_isCylinderReleasePressedField;

    private bool m_lastLatchOpen;
    private bool m_lastRodOpen;
    private bool m_lastRodAtHome;

    /// <summary>
    /// Set after ejecting and cleared only when the rod leaves the open range, so holding the rod
    /// out ejects once.
    /// </summary>
    private bool m_hasEjectedThisPull = false;

    private void Start()
    {
        // Auto-grab the Weapon component from this GameObject if not manually linked
        if (Weapon == null)
        {
            // Falls back to a Revolver on the same GameObject; if there is none, Update does
            // nothing.
            Weapon = GetComponent<Revolver>();
        }

        if (Weapon != null)
        {
            try
            {
                // Link up to the revolver's internal cylinder arm and locking flags
                m_isCylinderArmLockedField = typeof(Revolver).GetField("m_isCylinderArmLocked", BindingFlags.Instance | BindingFlags.NonPublic);
                m_wasCylinderArmLockedField = typeof(Revolver).GetField("m_wasCylinderArmLocked", BindingFlags.Instance | BindingFlags.NonPublic);
                m_hasEjectedSinceOpeningField = typeof(Revolver).GetField("m_hasEjectedSinceOpening", BindingFlags.Instance | BindingFlags.NonPublic);
                m_isCylinderReleasePressedField = typeof(Revolver).GetField("m_isCylinderReleasePressed", BindingFlags.Instance | BindingFlags.NonPublic);

                LogDebug("Successfully bound reflection fields for Revolver states.");
            }
            catch (Exception e)
            {
                Debug.LogError("RemingtonCylinderController: Failed to bind reflection fields! " + e.Message);
            }
        }
    }

    private void Update()
    {
        if (Weapon == null || LatchTransform == null || RodTransform == null)
            return;

        // --- 1. CYLINDER RELEASE SUPPRESSION ---

        if (m_isCylinderReleasePressedField != null)
        {
            // Forced to false every frame, before any other state here is evaluated.
            m_isCylinderReleasePressedField.SetValue(Weapon, false);
        }

        // --- 2. CYLINDER INSERTION ---
        if (!IsCylinderLoaded)
        {
            if (Weapon.Cylinder != null && Weapon.Cylinder.HasSpeedLoadedIn)
            {
                // Marked loaded even when the reflection fields are missing; the arm lock,
                // alignment and chamber lock below happen only when all three are bound.
                IsCylinderLoaded = true;

                if (m_isCylinderArmLockedField != null && m_wasCylinderArmLockedField != null && m_hasEjectedSinceOpeningField != null)
                {
                    m_isCylinderArmLockedField.SetValue(Weapon, true);
                    m_wasCylinderArmLockedField.SetValue(Weapon, true);
                    m_hasEjectedSinceOpeningField.SetValue(Weapon, false);

                    if (Weapon.CylinderArm != null)
                    {
                        // The arm and cylinder snap straight to their closed pose rather than
                        // animating, and the chambers become inaccessible while the cylinder is
                        // locked in.
                        Weapon.CylinderArm.localEulerAngles = Vector3.zero;
                    }

                    Weapon.Cylinder.transform.localRotation = Quaternion.identity;
                    SetChambersAccessible(false);

                    LogDebug("Cylinder inserted. Instantly locked and aligned.");
                }
            }
        }

        // --- 3. VALUE GATHERING (Split Axis Safe) ---
        float latchValue = GetValue(LatchTransform, LatchUsesRotation, LatchAxis);
        float rodValue = GetValue(RodTransform, RodUsesRotation, RodAxis);

        // --- 4. DUAL LOGIC PATHWAYS ---
        bool latchOpen = EvaluateState(latchValue, LatchOpenThreshold, LatchOpenComparison);
        bool rodOpen = EvaluateState(rodValue, RodOpenThreshold, RodOpenComparison);
        bool rodAtHome = EvaluateState(rodValue, RodClosedThreshold, RodClosedComparison);

        if (DebugLogging)
        {
            if (latchOpen != m_lastLatchOpen)
            {
                m_lastLatchOpen = latchOpen;
                Debug.Log("RemingtonCylinderController: Latch Open State Changed to: " + latchOpen + " (Value: " + latchValue + ")");
            }

            if (rodOpen != m_lastRodOpen)
            {
                m_lastRodOpen = rodOpen;
                Debug.Log("RemingtonCylinderController: Rod Open State Changed to: " + rodOpen + " (Value: " + rodValue + ")");
            }

            if (rodAtHome != m_lastRodAtHome)
            {
                m_lastRodAtHome = rodAtHome;
                Debug.Log("RemingtonCylinderController: Rod At Home State Changed to: " + rodAtHome + " (Value: " + rodValue + ")");
            }
        }

        // Lock or unlock the rod collider based on the latch state
        if (latchOpen)
        {
            if (RodCollider != null && !RodCollider.enabled)
            {
                RodCollider.enabled = true;
                LogDebug("Latch is open. Rod is now unlocked.");
            }
        }
        else
        {
            // Keep it locked unless it has been returned home after being opened
            if (rodAtHome && RodCollider != null && RodCollider.enabled)
            {
                // Closing the latch locks the rod only once the rod is also home below
                // RodClosedThreshold, so an extended rod stays grabbable.
                RodCollider.enabled = false;
                LogDebug("Latch is closed. Rod is now locked.");
            }
        }

        // --- 5. AUTOMATIC EJECTION ---
        if (rodOpen)
        {
            // Insertion is checked earlier in this same Update, but the flag left set by the
            // earlier pull keeps a newly inserted cylinder from being ejected until the rod goes
            // back in and out again.
            if (IsCylinderLoaded && !m_hasEjectedThisPull)
            {
                PerformCylinderEjection();
                m_hasEjectedThisPull = true;
            }
        }
        else
        {
            m_hasEjectedThisPull = false;
        }
    }

    private void PerformCylinderEjection()
    {
        if (Weapon == null || Weapon.Cylinder == null)
            return;

        LogDebug("Rod opened. Auto-ejecting cylinder...");

        if (string.IsNullOrEmpty(Weapon.Cylinder.SpeedLoaderID))
        {
            Weapon.Cylinder.SpeedLoaderID = DefaultCylinderPrefabID;
        }

        if (m_isCylinderArmLockedField != null && m_wasCylinderArmLockedField != null && m_hasEjectedSinceOpeningField != null)
        {
            // The reverse of insertion: the arm is unlocked with has-ejected set, swung to 45
            // degrees about Z, and the chambers are opened.
            m_isCylinderArmLockedField.SetValue(Weapon, false);
            m_wasCylinderArmLockedField.SetValue(Weapon, false);
            m_hasEjectedSinceOpeningField.SetValue(Weapon, true);

            if (Weapon.CylinderArm != null)
            {
                Weapon.CylinderArm.localEulerAngles = new Vector3(0f, 0f, 45f);
            }

            SetChambersAccessible(true);
        }

        // EjectChambers and the unloaded state happen even if the reflection fields could not be
        // bound.
        Weapon.EjectChambers();
        IsCylinderLoaded = false;
    }

    private void SetChambersAccessible(bool accessible)
    {
        if (Weapon == null || Weapon.Chambers == null)
            return;

        for (int i = 0; i < Weapon.Chambers.Length; i++)
        {
            if (Weapon.Chambers[i] != null)
            {
                // Null entries in Weapon.Chambers are skipped.
                Weapon.Chambers[i].IsAccessible = accessible;
            }
        }
    }

    // Helper to dynamically extract and format positional or rotational values to a standard -180 to 180 degree domain
    private float GetValue(Transform t, bool usesRotation, FVRPhysicalObject.Axis axis)
    {
        if (t == null)
            return 0f;

        // For example, a latch tilted back 5 degrees reads -5 rather than 355, so GreaterThan and
        // LessThan compare correctly across 0.
        Vector3 localValues = usesRotation ? t.localEulerAngles : t.localPosition;
        float raw = 0f;

        switch (axis)
        {
            case FVRPhysicalObject.Axis.X: raw = localValues.x; break;
            case FVRPhysicalObject.Axis.Y: raw = localValues.y; break;
            case FVRPhysicalObject.Axis.Z: raw = localValues.z; break;
        }

        // Normalize Euler angle wrap-around (e.g., translates 350 degrees to -10 degrees)
        if (usesRotation && raw > 180.0f)
        {
            raw -= 360.0f;
        }

        return raw;
    }

    // Logical comparator function utilizing the internal enum reference
    private bool EvaluateState(float value, float threshold, ComparisonType comp)
    {
        switch (comp)
        {
            case ComparisonType.GreaterThan:
                return value > threshold;

            case ComparisonType.LessThan:
                return value < threshold;

            case ComparisonType.EqualTo:
                // EqualTo uses a fixed 0.01 band: 0.085 against 0.08 counts as equal, 0.1 does
                // not.
                return Mathf.Abs(value - threshold) <= 0.01f;
        }

        return false;
    }

    private void LogDebug(string message)
    {
        if (DebugLogging)
        {
            Debug.Log("RemingtonCylinderController: " + message);
        }
    }
}
