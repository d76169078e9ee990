/*
 * Forwards trigger stay and exit events on this object to the assigned Sheath_Weapon, doing
 * nothing when none is set.
 */
using UnityEngine;

public class Sheath_Trigger : MonoBehaviour
{
    public Sheath_Weapon Sheath;

    private void OnTriggerStay(Collider other)
    {
        if (Sheath != null) Sheath.SheathTriggerStay(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (Sheath != null) Sheath.SheathTriggerExit(other);
    }
}
