/*
 * Collects physics props that enter this object's trigger into the pull component's props list,
 * adding each object only once.
 */
using Diversity.Misc;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Diversity.Monsters
{
    public class BlobRevamp : MonoBehaviour
    {
        public PullObjects pull;

        private void OnTriggerEnter(Collider col)
        {
            if (col.gameObject.CompareTag("PhysicsProp"))
            {
                // The Contains check ignores a prop that re-enters the trigger.
                if (!pull.props.Contains(col.gameObject))
                {
                    Debug.Log(pull);
                    pull.props.Add(col.gameObject);
                }
            }

        }
    }

}
