/*
 * Passes every collider staying in this trigger to the assigned caddy on each physics step.
 */
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class ShellCaddy_Reception : MonoBehaviour
    {
        public ShellCaddy caddy;

        private void OnTriggerStay(Collider other) 
        {
            caddy.HandleCollision(other);      
        }
    }
}
