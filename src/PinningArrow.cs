/*
 * Extends Arrow's Sosig impact so that a fast enough hit pins the struck link either to
 * near-vertical geometry behind it or to a second, different Sosig behind it. A capsule swept
 * along the flight path around the link picks the case, and environment is checked first. A
 * FixedJoint holds the link, and its reference is kept so Unlodge can remove it. A slow hit, or
 * one that fails any check, falls back to the base impale.
 */
using UnityEngine;
using FistVR;

public class PinningArrow : Arrow
{
    [Tooltip("Environment layer mask used to find static geometry for wall pinning.")]
    public LayerMask LM_Env;

    [Tooltip("Agent layer mask used to pin one Sosig link into another Sosig.")]
    public LayerMask LM_Agent;

    [Tooltip("Audio played when a Sosig is skewered or pinned against a wall.")]
    public AudioEvent AudEvent_Skewer;

    [Tooltip("Minimum flight speed in meters per second required to impale and pin a Sosig to a wall or agent.")]
    public float MinPinningSpeed = 20f;

    [Tooltip("Maximum distance behind the hit Sosig where a wall can be anchored.")]
    public float PinDistanceLimit = 1.2f;

    /// <summary>
    /// Joint made by whichever pin succeeded, kept so Unlodge can destroy it and let the link move
    /// again.
    /// </summary>
    private FixedJoint m_wallJoint;
    private RaycastHit m_castHitEnv;
    private RaycastHit m_castHitAgent;

    /// <summary>
    /// Tries the wall pin first, and the agent pin only if the capsule swept no environment
    /// geometry. A successful pin sets m_isLodged and skips the base call at the end.
    /// </summary>
    protected override void HandleSosigImpact(FistVR.SosigLink link, RaycastHit hit, Vector3 forwardDir)
    {
        // If speed is below threshold, default to standard impale (base class)
        if (FlightSpeed < MinPinningSpeed)
        {
            base.HandleSosigImpact(link, hit, forwardDir);
            return;
        }

        // Capsule cast segment around the impaled bone track
        Vector3 start = link.transform.position + link.transform.up * 0.15f;
        // The capsule runs 0.15 above and below the link along its up axis with radius 0.13, so
        // the sweep has the link's width rather than a single ray's.
        Vector3 end = link.transform.position - link.transform.up * 0.15f;
        float maxDist = PinDistanceLimit + PenetrationDepth;

        // Scan for Solid Wall / Environment Geometry
        bool isPinnedToWall = false;
        bool isPinnedToAgent = false;

        // Then a ray from the hit point must reach a surface that passes both tests. A floor
        // normal (0,1,0) fails the first test because |y| is 1, not under 0.35. A wall hit that
        // fails a test goes to the base impale and never tries the agent case.
        if (Physics.CapsuleCast(start, end, 0.13f, forwardDir, out m_castHitEnv, maxDist, LM_Env, QueryTriggerInteraction.Ignore))
        {
            // Cast from hit point into wall to verify orientation and distance penetration clearance
            if (Physics.Raycast(hit.point, forwardDir, out RaycastHit backHit, m_castHitEnv.distance + PenetrationDepth + 0.1f, LM_Env, QueryTriggerInteraction.Collide))
            {
                // Ensure hit surface is vertical (dot product with Y is low, representing vertical plane)
                if (Mathf.Abs(backHit.normal.y) < 0.35f)
                {
                    // Ensure the surface faces against the arrow's forward trajectory
                    if (Vector3.Dot(-forwardDir, backHit.normal) > 0.3f)
                    {
                        // Move the Sosig bone forward onto the wall
                        link.transform.position += forwardDir * m_castHitEnv.distance;

                        // Position the arrow just past the wall contact point
                        this.transform.position = backHit.point + forwardDir * 0.05f;

                        // Align arrow forward with tip
                        Vector3 modelForward = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
                        // ModelForwardAxis is rotated onto +Z, and then LookRotation aims +Z along
                        // the flight, so the mesh's own forward axis points along forwardDir. A
                        // near-zero axis falls back to +Z.
                        Quaternion localRot = Quaternion.FromToRotation(modelForward, Vector3.forward);
                        this.transform.rotation = Quaternion.LookRotation(forwardDir, this.transform.up) * Quaternion.Inverse(localRot);

                        // Anchor the Sosig bone in place with a FixedJoint
                        if (link.gameObject.GetComponent<FixedJoint>() == null)
                        {
                            // A FixedJoint with no connected body is anchored to the world, which
                            // holds the link at its moved position. A link that already has a
                            // FixedJoint gets no second one.
                            m_wallJoint = link.gameObject.AddComponent<FixedJoint>();
                        }

                        // Kill the Sosig and detach
                        link.S.KillSosig();
                        // Unparented, with its colliders on NoCol and a kinematic rigidbody, the
                        // arrow stays where it was placed against the wall.
                        this.transform.SetParent(null);
                        SetAllCollidersToLayer(false, "NoCol");
                        if (RootRigidbody != null) RootRigidbody.isKinematic = true;

                        isPinnedToWall = true;
                        m_isLodged = true;

                        // The damage point is the original hit moved by the same sweep distance as
                        // the link, so it falls at the link's new position.
                        ApplyPinDamage(link, hit.point + forwardDir * m_castHitEnv.distance, forwardDir);
                        SM.PlayCoreSoundDelayed(FVRPooledAudioType.Impact, AudEvent_Skewer, transform.position, 0.01f);
                    }
                }
            }
        }
        else if (Physics.CapsuleCast(start, end, 0.13f, forwardDir, out m_castHitAgent, maxDist, LM_Agent, QueryTriggerInteraction.Ignore))
        {
            // Scan for behind link
            RaycastHit[] backHits = Physics.RaycastAll(new Ray(hit.point, forwardDir), m_castHitAgent.distance + PenetrationDepth + 0.1f, LM_Agent, QueryTriggerInteraction.Collide);
            // The loop stops at the first hit whose SosigLink is neither the struck link nor
            // shares its R. Hits without a rigidbody are skipped.
            foreach (var bHit in backHits)
            {
                if (bHit.collider.attachedRigidbody != null)
                {
                    FistVR.SosigLink behindLink = bHit.collider.attachedRigidbody.gameObject.GetComponent<FistVR.SosigLink>();
                    if (behindLink != null && behindLink != link && behindLink.R != link.R)
                    {
                        // Tip position
                        transform.position = hit.point + forwardDir * PenetrationDepth;

                        // Align arrow forward with tip
                        Vector3 modelForward = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
                        Quaternion localRot = Quaternion.FromToRotation(modelForward, Vector3.forward);
                        transform.rotation = Quaternion.LookRotation(forwardDir, transform.up) * Quaternion.Inverse(localRot);

                        // Pin the Sosig bodies together
                        link.transform.position += forwardDir * m_castHitAgent.distance;

                        // Unlike the wall case, a new joint is always added here. It is connected
                        // to the rear link's R, so the two bodies move together.
                        FixedJoint fj = link.gameObject.AddComponent<FixedJoint>();
                        fj.connectedBody = behindLink.R;
                        m_wallJoint = fj;

                        // Kill both Sosigs
                        link.S.KillSosig();
                        behindLink.S.KillSosig();

                        StoreAndDestroyRigidbody();
                        // Parenting to the struck link makes the arrow follow the joined bodies
                        // instead of staying fixed in world space.
                        transform.SetParent(link.transform);
                        SetAllCollidersToLayer(false, "NoCol");

                        isPinnedToAgent = true;
                        m_isLodged = true;

                        // Each Sosig is damaged at its own contact point: the front link at the
                        // original hit, and the rear one where the back ray met it.
                        ApplyPinDamage(link, hit.point, forwardDir);
                        ApplyPinDamage(behindLink, bHit.point, forwardDir);
                        SM.PlayCoreSoundDelayed(FVRPooledAudioType.Impact, AudEvent_Skewer, transform.position, 0.01f);
                        break;
                    }
                }
            }
        }

        // Reached when the speed check passed but no pin was made, including an environment hit
        // whose surface failed the vertical or facing test.
        if (!isPinnedToWall && !isPinnedToAgent)
        {
            base.HandleSosigImpact(link, hit, forwardDir);
        }
    }

    /// <summary>
    /// Builds one projectile Damage from the arrow's own kinetic and piercing values plus a fixed
    /// stun of 3, with the normal set opposite the flight direction.
    /// </summary>
    private void ApplyPinDamage(FistVR.SosigLink link, Vector3 point, Vector3 forwardDir)
    {
        Damage dam = new Damage();
        dam.Class = FistVR.Damage.DamageClass.Projectile;
        dam.damageSize = 0.015f;
        dam.hitNormal = -forwardDir;
        dam.strikeDir = forwardDir;
        dam.point = point;
        dam.Dam_TotalKinetic = this.KineticDamage;
        dam.Dam_Piercing = this.PiercingDamage;
        dam.Dam_Stunning = 3f;
        link.Damage(dam);
    }

    public override void Unlodge()
    {
        if (m_wallJoint != null)
        {
            // Destroying the joint first releases the pinned link; otherwise the link would stay
            // fixed after the arrow is unlodged.
            Destroy(m_wallJoint);
            m_wallJoint = null;
        }
        base.Unlodge();
    }
}
