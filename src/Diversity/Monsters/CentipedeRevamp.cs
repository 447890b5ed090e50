/*
 * Mirrors whether the CentipedeAI on the same object is clinging to a player. Once clicks reaches
 * Configuration.clickAmount, it resets the count and makes the centipede let go through both of
 * its stop-clinging RPCs.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace Diversity.Monsters;
public class CentipedeRevamp : MonoBehaviour
{
    public bool clinging = false;
    public int clicks = 0;
    
    private CentipedeAI centipede;
    private void Start()
    {
        centipede = gameObject.GetComponent<CentipedeAI>();

    }
    private void Update()
    {
        if (centipede.clingingToPlayer != null)
        {
            clinging = true;
        }
        else
        {
            clinging = false;
        }

        if (clicks >= Configuration.clickAmount.Value)
        {
            clicks = 0;
            clinging = false;
            centipede.StopClingingServerRpc(false);
            centipede.StopClingingClientRpc(false);

            
        }
    }
}
