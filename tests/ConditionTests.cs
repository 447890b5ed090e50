/*
 * Checks the injury conditions that monster hits leave on a player, together with their HUD
 * overlays and effects. A test triggers a monster's collision or damage method, then reads
 * PlayerRevamp.conditions and the matching HUDManagerRevamp overlays. HitUntil repeats a hit until
 * the wanted condition appears, because a hit leaves one only by chance. Shown counts an overlay
 * as visible only when it is active and its Animator's Visible flag is set. Further tests cover
 * how often conditions appear at different health, how a fracture worsens, what a round's end
 * clears, and a burst steam valve's blindness.
 */
using System;
using Diversity.Player;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;
using Condition = Diversity.Player.PlayerRevamp.Condition;

namespace Diversity.Tests
{
    public class ConditionTests
    {
        /// <summary>Hits until the condition shows (a hit leaves one only by chance), then lets the effects apply.</summary>
        private static PlayerRevamp HitUntil(PlayerControllerB player, Condition condition, Action hit)
        {
            PlayerRevamp revamp = player.GetComponent<PlayerRevamp>();
            // At most 50 hits, stopping as soon as the condition appears; the assert that follows
            // fails if 50 were not enough.
            for (int i = 0; i < 50 && !revamp.conditions.Contains(condition); i++) hit();
            Engine.Step();
            Assert.Contains(condition, revamp.conditions);
            return revamp;
        }

        private static bool Shown(GameObject hud) => hud.activeSelf && hud.GetComponent<Animator>().GetBool("Visible");

        [Fact]
        public void EachMonstersHitLeavesItsConditionWithHudAndEffect()
        {
            PlayerControllerB player = World.Start();
            Collider body = World.Body(player);
            HUDManagerRevamp hud = HUDManagerRevamp.Instance;
            // Low health makes conditions more likely, as the health test measures, so fewer hits
            // are needed.
            player.health = 20;

            HoarderBugAI bug = World.Spawn<HoarderBugAI>(Vector3.zero);
            // Chasing, with the hit timer set, so each collision is taken as a hit.
            bug.inChase = true;
            bug.timeSinceHittingPlayer = 1f;
            HitUntil(player, Condition.Bleeding, () => bug.OnCollideWithPlayer(body));
            Assert.True(player.bleedingHeavily);
            Assert.True(Shown(hud.bleedingHud));

            CrawlerAI crawler = World.Spawn<CrawlerAI>(Vector3.zero);
            crawler.timeSinceHittingPlayer = 1f;
            HitUntil(player, Condition.FracturedLeg, () => crawler.OnCollideWithPlayer(body));
            Assert.True(player.playerBodyAnimator.GetBool("Limp"));
            // A fractured leg lowers jumpForce to 10 from the 13 restored at round end, and sets
            // isMovementHindered to 1.
            Assert.Equal(10f, player.jumpForce);
            Assert.Equal(1, player.isMovementHindered);
            Assert.True(Shown(hud.fracturedLegHud));

            BlobAI blob = MonsterTests.SpawnBlob(Vector3.zero);
            blob.timeSinceHittingLocalPlayer = 1f;
            HitUntil(player, Condition.FracturedArm, () => blob.OnCollideWithPlayer(body));
            Assert.True(Shown(hud.fracturedArmHud));

            SpringManAI coilHead = World.Spawn<SpringManAI>(Vector3.zero);
            // Behaviour state 1 and a negative timer set the coil-head up to hit on collision. A
            // concussion sets concussedIntensity to 0.5.
            coilHead.currentBehaviourStateIndex = 1;
            coilHead.timeSinceHittingPlayer = -1f;
            HitUntil(player, Condition.Concussed, () => coilHead.OnCollideWithPlayer(body));
            Assert.Equal(0.5f, hud.concussedIntensity);
            Assert.True(Shown(hud.concussedHud));

            // The spider and the centipede both cause Bleeding. The condition is removed before
            // each one to show that each monster leaves it by itself. Each factory spawns its
            // monster once and returns the hit to repeat.
            foreach (Func<Action> mauler in new Func<Action>[]
            {
                () => { SandSpiderAI spider = World.Spawn<SandSpiderAI>(Vector3.zero); spider.timeSinceHittingPlayer = 2f; return () => spider.OnCollideWithPlayer(body); },
                () => { CentipedeAI centipede = World.Spawn<CentipedeAI>(Vector3.zero); centipede.clingingToPlayer = player;
                        // Each centipede hit resets health to 20 and zeroes the interval, so every
                        // call is an immediate damage tick at the same low health.
                        return () => { player.health = 20; centipede.damagePlayerInterval = 0f; centipede.DamagePlayerOnIntervals(); }; }
            })
            {
                player.GetComponent<PlayerRevamp>().conditions.Remove(Condition.Bleeding);
                HitUntil(player, Condition.Bleeding, mauler());
            }
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void HitsLeaveConditionsMoreOftenAtLowHealth()
        {
            PlayerControllerB player = World.Start();
            PlayerRevamp revamp = player.GetComponent<PlayerRevamp>();
            HoarderBugAI bug = World.Spawn<HoarderBugAI>(Vector3.zero);
            bug.inChase = true;
            bug.timeSinceHittingPlayer = 1f;

            // Runs 400 hits, clearing conditions before each one, and counts how many conditions
            // those hits left.
            int Bleeds(int health)
            {
                int count = 0;
                player.health = health;
                for (int i = 0; i < 400; i++)
                {
                    revamp.conditions.Clear();
                    bug.OnCollideWithPlayer(World.Body(player));
                    count += revamp.conditions.Count;
                }
                return count;
            }

            // At full health about 100 of 400 hits (60..140), roughly 25%; at 5 health about 200
            // (150..250), roughly 50%.
            int full = Bleeds(100), low = Bleeds(5);
            Assert.InRange(full, 60, 140);
            Assert.InRange(low, 150, 250);
        }

        [Fact]
        public void SecondBiteBreaksTheLegAndTheRoundsEndClearsAll()
        {
            PlayerControllerB player = World.Start();
            HUDManagerRevamp hud = HUDManagerRevamp.Instance;
            // Health 1 makes each bite likely to leave a condition.
            player.health = 1;
            CrawlerAI crawler = World.Spawn<CrawlerAI>(Vector3.zero);
            crawler.timeSinceHittingPlayer = 1f;
            Action bite = () => crawler.OnCollideWithPlayer(World.Body(player));
            PlayerRevamp revamp = HitUntil(player, Condition.FracturedLeg, bite);
            // A bite on a fractured leg replaces the fracture with BrokenLeg and lowers jumpForce
            // further, to 7.
            HitUntil(player, Condition.BrokenLeg, bite);
            Assert.DoesNotContain(Condition.FracturedLeg, revamp.conditions);
            Assert.Equal(7f, player.jumpForce);
            Assert.True(Shown(hud.brokenLegHud));
            // After 1.1 s the fractured-leg overlay is hidden, not just its condition removed.
            Engine.Run(1.1f);
            Assert.False(hud.fracturedLegHud.activeSelf);

            StartOfRound.Instance.EndOfGame();
            // The round's end clears all conditions, restores jumpForce to 13, and removes the
            // limp and the movement hindrance.
            Engine.Run(1.1f);
            Assert.Empty(revamp.conditions);
            Assert.False(hud.brokenLegHud.activeSelf);
            Assert.False(player.playerBodyAnimator.GetBool("Limp"));
            Assert.Equal(13f, player.jumpForce);
            Assert.Equal(0, player.isMovementHindered);

            // The next round's first bite fractures the leg anew
            HitUntil(player, Condition.FracturedLeg, bite);
            Assert.DoesNotContain(Condition.BrokenLeg, revamp.conditions);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void BurstValveBlindsThePlayerNearIt()
        {
            PlayerControllerB player = World.Start();
            HUDManagerRevamp hud = HUDManagerRevamp.Instance;
            GameObject valveObject = new GameObject("SteamValve");
            // Built inactive and activated only once its audio, trigger and position are set, so
            // Unity calls the component's Awake and OnEnable with those already in place.
            valveObject.SetActive(false);
            SteamValveHazard valve = valveObject.AddComponent<SteamValveHazard>();
            valve.valveAudio = Example.Host.Child(valveObject, "Audio").AddComponent<AudioSource>();
            valve.triggerScript = valveObject.AddComponent<InteractTrigger>();
            valveObject.transform.position = new Vector3(5f, 0f, 0f);
            valveObject.SetActive(true);
            Engine.Step();

            // An intact valve leaves blindness at 0.
            Engine.Run(1f);
            Assert.Equal(0f, hud.blindnessIntensity);

            // Burst with the player 5 m away: within a second blindness reaches 1 and the overlay
            // shows. At 30 m it falls back to 0 and the overlay hides within 4 s.
            valve.valveHasBurst = true;
            Engine.Run(1f);
            Assert.Equal(1f, hud.blindnessIntensity);
            Assert.True(Shown(hud.blindnessHud));

            player.transform.position = new Vector3(30f, 0f, 0f);
            Engine.Run(4f);
            Assert.Equal(0f, hud.blindnessIntensity);
            Assert.False(hud.blindnessHud.activeSelf);

            // A fixed valve no longer blinds
            valve.triggerScript.interactable = false;
            // Back at the origin, 5 m away, so the only difference from the blinding case is the
            // trigger no longer being interactable.
            player.transform.position = Vector3.zero;
            Engine.Run(1f);
            Assert.Equal(0f, hud.blindnessIntensity);
            Assert.Empty(Engine.exceptions);
        }
    }
}
