/*
 * Keeps a gun-mounted foregrip handle's swinging part in a fixed pose while the handle is held,
 * and switches sets of renderers on or off to match. Grab and release events call SetHeld, and
 * FVRUpdate also checks every frame whether the hold really ended, so a lost release event still
 * reverts the state. SetHeld is the only place that changes the held flag, the Waggle
 * ManualExecution flag and renderer visibility. It saves the earlier ManualExecution value on grab
 * and puts it back on release. While not held, FVRUpdate calls Waggle.Execute each frame itself;
 * while held, it writes GrabEuler onto the hinge graphic instead.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    // Attach this to your MG12 handle mount object.
    // When the handle is held, it puts Waggle in "manual drive" mode while held,
    // and restores the previous manual drive setting once released.
    public class AttachableMGHandle : AttachableForegrip
    {
        [Header("References (optional)")]
        [Tooltip("Optional. If null, this script will try to resolve the foregrip when attached.")]
        public FVRAlternateGrip MainForeGrip;

        /// <summary>
        /// Joint whose hinge graphic is posed while held and stepped by FVRUpdate while not held;
        /// when null, only the renderer toggles run.
        /// </summary>
        public WaggleJoint Waggle;
        /// <summary>
        /// Local Euler angles written to Waggle.hingeGraphic every frame while held, so the hinge
        /// stays fixed at this pose.
        /// </summary>
        public Vector3 GrabEuler;

        [Header("Renderer toggles (only)")]
        [Tooltip("Optional: if set, ALL Renderers under this root will be enabled while held.")]
        public Transform EnableRenderersRootWhenHeld;

        [Tooltip("Optional: if set, ALL Renderers under this root will be disabled while held.")]
        public Transform DisableRenderersRootWhenHeld;

        [Tooltip("Enabled while held, disabled while not held.")]
        public Renderer[] RenderersEnableWhenHeld;

        [Tooltip("Disabled while held, enabled while not held.")]
        public Renderer[] RenderersDisableWhenHeld;

        /// <summary>
        /// Tracks the state SetHeld last applied, which can differ from the base IsHeld; FVRUpdate
        /// compares the two to catch missed releases.
        /// </summary>
        bool _isHeld;
        /// <summary>
        /// Level time of the last grab, used only by the AutoRevertSeconds countdown.
        /// </summary>
        float _heldTime;
        /// <summary>
        /// The ManualExecution value from before the grab, written back on release so the joint
        /// returns to its configured mode.
        /// </summary>
        bool _wagglePrevManualExecution;
        /// <summary>
        /// Earliest level time of the next foregrip lookup; GetOrResolveForegrip pushes it 0.25 s
        /// ahead after each uncached try.
        /// </summary>
        float _nextForegripResolveTime;

        [Header("Failsafe (optional)")]
        [Tooltip("If > 0, automatically revert after N seconds even if EndInteraction is not called.")]
        public float AutoRevertSeconds = 0f;

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            SetHeld(true);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            SetHeld(false);
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // Some attach/detach transitions can end without a final EndInteraction call.
            // Treat "actually still held" as authoritative.
            if (_isHeld && !IsActuallyStillHeld())
            {
                SetHeld(false);
            }

            // With AutoRevertSeconds 5 and a grab at level time 12.0, the hold reverts at 17.0.
            // After that, _isHeld stays false until the next BeginInteraction, even if the hand is
            // still on the handle.
            if (_isHeld && AutoRevertSeconds > 0f)
            {
                if (Time.timeSinceLevelLoad - _heldTime >= AutoRevertSeconds)
                {
                    SetHeld(false);
                }
            }

            if (_isHeld)
            {
                // While the handle is held, force the hinge graphic to the grab orientation.
                if (Waggle != null && Waggle.hingeGraphic != null)
                {
                    Waggle.hingeGraphic.localRotation = Quaternion.Euler(GrabEuler);
                }
            }
            else
            {
                // When not held, OpenScripts2’s WaggleJoint is updated here.
                if (Waggle != null)
                {
                    Waggle.Execute();
                }
            }
        }

        /// <summary>
        /// Reports a hold when the base IsHeld is true, or when the firearm's foregrip last took
        /// this handle and is itself held or alt-held. Any exception counts as not held, so an
        /// error ends the hold state rather than leaving it stuck on.
        /// </summary>
        bool IsActuallyStillHeld()
        {
            bool thisHeld = false;
            try
            {
                thisHeld = IsHeld;
            }
            catch
            {
                thisHeld = false;
            }

            if (thisHeld)
            {
                return true;
            }

            FVRAlternateGrip fg = GetOrResolveForegrip();
            if (fg == null)
            {
                return false;
            }

            // "Last grabbed" + foregrip still engaged is a robust signal for handle hold
            // even when events get dropped on mount/unmount transitions.
            try
            {
                if (fg.LastGrabbedInGrip == this)
                {
                    if (fg.IsHeld)
                    {
                        return true;
                    }

                    FVRPhysicalObject fa = fg.PrimaryObject;
                    if (fa != null && fa.IsAltHeld)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the cached or assigned foregrip at once. Otherwise it walks from the attachment
        /// to its root FVRFireArm and then to the Foregrip object, at most once per 0.25 s, so a
        /// handle that is not mounted does not search every frame. A successful lookup is stored in
        /// MainForeGrip and is never searched again.
        /// </summary>
        FVRAlternateGrip GetOrResolveForegrip()
        {
            if (MainForeGrip != null) return MainForeGrip;
            if (Time.timeSinceLevelLoad < _nextForegripResolveTime) return null;
            _nextForegripResolveTime = Time.timeSinceLevelLoad + 0.25f;

            // Try: attachment -> root FVRFireArm -> Foregrip object -> FVRAlternateGrip component.
            try
            {
                if (Attachment == null) return null;
                FVRFireArm fa = Attachment.GetRootObject() as FVRFireArm;
                if (fa == null || fa.Foregrip == null) return null;

                FVRAlternateGrip fg = fa.Foregrip.GetComponent<FVRAlternateGrip>();
                if (fg == null) return null;

                MainForeGrip = fg;
                return fg;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns early when the state is unchanged, so repeated calls from events and from
        /// polling cannot overwrite the saved ManualExecution value with the forced true.
        /// </summary>
        void SetHeld(bool held)
        {
            if (_isHeld == held) return;
            _isHeld = held;

            if (_isHeld)
            {
                _heldTime = Time.timeSinceLevelLoad;
                
            }

            // This class only toggles its ManualExecution flag at runtime.
            if (Waggle != null)
            {
                if (_isHeld)
                {
                    // The saved value must be read before ManualExecution is forced to true, or
                    // the release would restore true.
                    _wagglePrevManualExecution = Waggle.ManualExecution;
                    Waggle.ManualExecution = true;
                }
                else
                {
                    Waggle.ManualExecution = _wagglePrevManualExecution;

                    // When the handle is dropped, snap the waggle particle back.
                    try { Waggle.ResetParticlePos(); } catch { }
                }
            }

            // Runs on every real state change, including releases found by polling or auto-revert,
            // so renderer visibility always follows _isHeld.
            ApplyRendererToggles(_isHeld);
        }

        /// <summary>
        /// The explicit arrays are applied before the root hierarchies. A renderer that appears in
        /// both an array and under a root ends with the root's setting.
        /// </summary>
        void ApplyRendererToggles(bool held)
        {
            SetRenderersEnabled(RenderersEnableWhenHeld, held);
            SetRenderersEnabled(RenderersDisableWhenHeld, !held);

            SetRenderersEnabledUnderRoot(EnableRenderersRootWhenHeld, held);
            SetRenderersEnabledUnderRoot(DisableRenderersRootWhenHeld, !held);
        }

        static void SetRenderersEnabled(Renderer[] renderers, bool enabled)
        {
            if (renderers == null) return;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                if (r == null) continue;
                try { r.enabled = enabled; } catch { }
            }
        }

        static void SetRenderersEnabledUnderRoot(Transform root, bool enabled)
        {
            if (root == null) return;
            Renderer[] renderers;
            // Passing true includes renderers on inactive children, so parts hidden by inactive
            // objects are still switched.
            try { renderers = root.GetComponentsInChildren<Renderer>(true); } catch { return; }
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                if (r == null) continue;
                try { r.enabled = enabled; } catch { }
            }
        }
    }
}
