/*
 * Slows a SandSpiderAI after a hit and restores its speed. Other code records the previous speeds
 * and sets hasBeenhit and onCooldown. Update then moves both speeds from half back to full over
 * two seconds, and separately counts down a three-second cooldown.
 */
using UnityEngine;

namespace Diversity.Monsters;
public class SpiderRevamp : MonoBehaviour
{
    public bool onCooldown = false;
    public bool hasBeenhit = false;
    public float previousAgentSpeed = 0f;
    public float previousSpiderSpeed = 0f;
    public float currentAgentSpeed = 0f;
    public float currentSpiderSpeed = 0f;

    // A hit spider loses half its speed and gets it back over the recovery time
    private const float slowAmount = 0.5f;
    private const float recoveryTime = 2f;
    private const float cooldownTime = 3f;
    private float timeElapsed = 0f;
    private float cooldown = 0f;

    private SandSpiderAI spider;

    private void Start()
    {
        spider = gameObject.GetComponent<SandSpiderAI>();
    }

    private void Update()
    {
        if (!spider) return;

        if (hasBeenhit)
        {
            timeElapsed += Time.deltaTime;
            float recovered = timeElapsed / recoveryTime;
            // For example, a previous speed of 4 starts at 2, reaches 3 after one second and 4
            // after two.
            currentAgentSpeed = Mathf.Lerp(previousAgentSpeed * (1f - slowAmount), previousAgentSpeed, recovered);
            currentSpiderSpeed = Mathf.Lerp(previousSpiderSpeed * (1f - slowAmount), previousSpiderSpeed, recovered);
            spider.agent.speed = currentAgentSpeed;
            spider.spiderSpeed = currentSpiderSpeed;

            // Lerp clamps its factor, so on the last frame both speeds equal their previous values
            // exactly.
            if (recovered >= 1f)
            {
                Diversity.mls.LogInfo("Spider debuff hit is over.");
                hasBeenhit = false;
                timeElapsed = 0f;
            }
        }

        if (onCooldown)
        {
            cooldown += Time.deltaTime;
            // The cooldown runs separately from the recovery and ends one second after it.
            if (cooldown > cooldownTime)
            {
                Diversity.mls.LogInfo("Spider debuff cooldown is over.");
                onCooldown = false;
                cooldown = 0f;
            }
        }
    }
}
