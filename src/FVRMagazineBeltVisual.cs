/*
 * Lays the magazine's displayed rounds along a quadratic Bezier curve from FeedPoint, bent toward
 * MidPoint, to LoosePoint after each frame's updates, and can turn each round to face along the
 * curve. EjectLink separately spawns a link prefab at EjectionPoint and pushes it out.
 */
using UnityEngine;
using FistVR;

// Visible linked belt visual
// Configure FeedPoint / MidPoint / LoosePoint as the three Bezier control points.
public class FVRMagazineBeltVisual : MonoBehaviour
{
    [Header("Required")]
    public FVRFireArmMagazine Magazine;

    [Header("Belt Path")]
    public Transform FeedPoint;     // top round position, close to loader gap
    public Transform MidPoint;      // curve control point
    public Transform LoosePoint;    // loose/drooping belt end, in magazine cavity

    [Header("Link Ejection")]
    public GameObject LinkPrefab;
    public Transform EjectionPoint;

    [Header("Visual Tuning")]
    public float RoundSpacing = 0.035f;
    public bool RotateAlongCurve = true;
    public float LinkEjectForce = 2f;

    private void LateUpdate()
    {
        if (Magazine == null || Magazine.DisplayBullets == null)
        {
            return;
        }

        int count = Mathf.Min(Magazine.DisplayBullets.Length, Magazine.m_numRounds);
        if (count <= 0)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            GameObject bullet = Magazine.DisplayBullets[i];
            if (bullet == null)
            {
                continue;
            }

            Transform t = bullet.transform;

            // Rounds are spread evenly in curve parameter, not by distance: with 5 rounds, i =
            // 0..4 gives t = 0, 0.25, 0.5, 0.75 and 1, so round 0 sits at FeedPoint and the last
            // at LoosePoint. A single round gets t = 0.
            float normalized = count > 1 ? i / (float)(count - 1) : 0f;
            Vector3 position = Bezier(FeedPoint.position, MidPoint.position, LoosePoint.position, normalized);
            t.position = position;

            if (RotateAlongCurve)
            {
                // The heading comes from a point 0.01 further along the curve. At t = 1 the clamp
                // makes next equal t, which gives a zero vector, so the last round keeps its
                // previous rotation.
                float next = Mathf.Clamp01(normalized + 0.01f);
                Vector3 nextPos = Bezier(FeedPoint.position, MidPoint.position, LoosePoint.position, next);
                Vector3 forward = (nextPos - position).normalized;
                if (forward.sqrMagnitude > 0.0001f) t.rotation = Quaternion.LookRotation(forward);
            }
        }
    }

    public void EjectLink()
    {
        if (LinkPrefab != null && EjectionPoint != null)
        {
            GameObject link = Instantiate(LinkPrefab, EjectionPoint.position, EjectionPoint.rotation);
            Rigidbody rb = link.GetComponent<Rigidbody>();
            if (rb != null) rb.AddForce(EjectionPoint.forward * LinkEjectForce, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// The curve passes through a at t = 0 and c at t = 1, but b only pulls on it: at t = 0.5 the
    /// result is 0.25a + 0.5b + 0.25c.
    /// </summary>
    private Vector3 Bezier(Vector3 a, Vector3 b, Vector3 c, float t)
    {
        // Quadratic bezier
        Vector3 ab = Vector3.Lerp(a, b, t);
        Vector3 bc = Vector3.Lerp(b, c, t);
        return Vector3.Lerp(ab, bc, t);
    }
}
