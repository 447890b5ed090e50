using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// Added to the Hydrogene (<see cref="BlobAI"/>): pulls the props its limbs touched into it
    /// </summary>
    public class PullObjects : MonoBehaviour
    {
        public List<GameObject> props = new List<GameObject>();

        private const float pullSpeed = 1.5f;

        private void Update()
        {
            // Iterates a copy because entries are removed from props inside the loop.
            foreach (GameObject prop in props.ToList())
            {
                // Unity's null check also catches destroyed props, which are dropped here.
                if (prop == null)
                {
                    props.Remove(prop);
                    continue;
                }

                // A prop a player holds is let go of
                GrabbableObject item = prop.GetComponent<GrabbableObject>();
                if (item && (item.isHeld || item.playerHeldBy != null))
                {
                    props.Remove(prop);
                    continue;
                }

                // MoveTowards never overshoots, so a prop stops on the blob's origin; at 1.5 units
                // a second, a prop 3 units away arrives in 2 seconds.
                prop.transform.position = Vector3.MoveTowards(prop.transform.position, transform.position, pullSpeed * Time.deltaTime);
            }
        }
    }
}
