/*
 * Slows the CrawlerAI's NavMesh agent while hasBeenhit is set, then eases it back to the stored
 * previous speed and acceleration over 2 seconds. previousAgentSpeed and previousAgentAcceleration
 * must hold the base values before hasBeenhit is set. While onCooldown is set, a timer ends the
 * hit after 2 s and clears the cooldown after 3 s.
 */
using UnityEngine;

namespace Diversity.Monsters;
public class CrawlerRevamp : MonoBehaviour
{
    public bool onCooldown = false;
    public bool hasBeenhit = false;
    public float previousAgentSpeed = 0f;
    public float previousAgentAcceleration = 0f;
    public float currentAgentSpeed = 0f;
    public float currentAgentAcceleration = 0f;
    /// <summary>
    /// Static, so it is read from the configuration only once for the type. It is a fraction: 0.5
    /// starts the crawler at half speed.
    /// </summary>
    static float slowAmount = Configuration.crawlerSlowAmount.Value;
    float timeElapsed = 0f;
    float cooldown = 0f;

    private CrawlerAI crawler;

    private void Start()
    {
        crawler = gameObject.GetComponent<CrawlerAI>();
    }
    private void Update()
    {
        if (crawler)
        {
            if (hasBeenhit)
            {
                if (timeElapsed < 2f)
                {
                    // Example: previous speed 10, slowAmount 0.5, timeElapsed 1 gives Lerp(5, 10,
                    // 0.5) = 7.5. Acceleration eases toward the previous value plus 5.
                    currentAgentSpeed = Mathf.Lerp(previousAgentSpeed - previousAgentSpeed * slowAmount, previousAgentSpeed, timeElapsed / 2f);
                    currentAgentAcceleration = Mathf.Lerp(previousAgentAcceleration - previousAgentAcceleration * slowAmount, previousAgentAcceleration + 5f, timeElapsed / 2f);
                    timeElapsed += Time.deltaTime;
                }
                else
                {
                    currentAgentSpeed = previousAgentSpeed;
                    currentAgentAcceleration = previousAgentAcceleration;
                }

                // Exact equality holds once the else branch restores the base speed, or at once
                // when slowAmount is 0.
                if (currentAgentSpeed == previousAgentSpeed)
                {
                    hasBeenhit = false;
                }

                crawler.agent.speed = currentAgentSpeed;
                crawler.agent.acceleration = currentAgentAcceleration;
            }

            if (onCooldown)
            {
                cooldown += Time.deltaTime;
            }
            if (onCooldown && cooldown > 2f)
            {
                if (hasBeenhit)
                {
                    Diversity.mls.LogInfo("Crawler debuff hit is over.");
                    hasBeenhit = false;
                    timeElapsed = 0f;
                }
            }
            if (onCooldown && cooldown > 3f)
            {
                
                Diversity.mls.LogInfo("Crawler debuff cooldown is over.");
                onCooldown = false;
                cooldown = 0f;
            }
        }
    }
}
