/*
 * Tests the monster changes. The blob pulls physics props to itself and lets go of carried or
 * distant ones, a set number of clicks frees a player from a clinging centipede, and a hit thumper
 * or spider slows down and then returns to its own speed. Each test starts a world, drives frames
 * through Engine, and uses World.With to check that the feature's config switch turns the
 * behaviour off. Each test ends by requiring that no exception was logged.
 */
using System.Linq;
using Diversity.Misc;
using Diversity.Monsters;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace Diversity.Tests
{
    public class MonsterTests
    {
        /// <summary>The blob as its prefab has it: limbs with box colliders under its Armature.</summary>
        public static BlobAI SpawnBlob(Vector3 position)
        {
            // The object stays inactive until the limb collider and BlobAI are in place, so that
            // when it is activated the AI's start-up sees the whole hierarchy; one step then runs
            // that start-up.
            GameObject blob = new GameObject("Blob");
            blob.SetActive(false);
            blob.transform.position = position;
            Example.Host.Child(Example.Host.Child(blob, "Armature"), "Limb").AddComponent<BoxCollider>();
            BlobAI ai = blob.AddComponent<BlobAI>();
            blob.SetActive(true);
            Engine.Step();
            return ai;
        }

        [Fact]
        public void BlobPullsPropsInAndLetsGoOfACarriedOne()
        {
            PlayerControllerB player = World.Start();
            // A first blob is spawned and destroyed at once, so the pulling that follows has to
            // cope with a blob that no longer exists.
            Object.Destroy(SpawnBlob(new Vector3(50f, 0f, 0f)).gameObject);
            BlobAI blob = SpawnBlob(Vector3.zero);
            PullObjects pull = blob.GetComponent<PullObjects>();
            Assert.Contains(pull, StartOfRoundRevamp.Instance.currentBlobs);

            // The prop starts 0.8 m from the blob. Calling OnTriggerEnter on the limb through
            // SendMessage stands for the prop touching it.
            GrabbableObject prop = World.Spawn<GrabbableObject>(new Vector3(0.8f, 0f, 0f));
            prop.tag = "PhysicsProp";
            Collider propCollider = prop.gameObject.AddComponent<BoxCollider>();
            GameObject limb = blob.transform.Find("Armature/Limb").gameObject;
            limb.SendMessage("OnTriggerEnter", propCollider);
            Engine.Run(1f);
            Assert.Contains(prop.gameObject, pull.props);
            // After one second of pulling, the prop must sit exactly on the blob's position.
            Assert.Equal(blob.transform.position, prop.transform.position);

            // A player holds the prop and carries it 5 m away. Within half a second the blob must
            // drop it from props, and it must not pull the prop back once it is released.
            prop.isHeld = true;
            prop.playerHeldBy = player;
            prop.transform.position = new Vector3(5f, 0f, 0f);
            Engine.Run(0.5f);
            Assert.DoesNotContain(prop.gameObject, pull.props);
            prop.isHeld = false;
            prop.playerHeldBy = null;
            Engine.Run(1f);
            Assert.Equal(new Vector3(5f, 0f, 0f), prop.transform.position);

            // Carried off and dropped at once, it stays where it was dropped
            prop.transform.position = blob.transform.position;
            limb.SendMessage("OnTriggerEnter", propCollider);
            // The prop is held for a single step at 5 m along z; that step alone must be enough
            // for the blob to let it go.
            prop.isHeld = true;
            prop.transform.position = new Vector3(0f, 0f, 5f);
            Engine.Step();
            prop.isHeld = false;
            Engine.Run(1f);
            Assert.Equal(new Vector3(0f, 0f, 5f), prop.transform.position);

            // A blob that crawls off lets go of every prop it was pulling, past a blob that is gone;
            // thirteen props in all, so that at 50 frames a second a shared timer would check only one
            GrabbableObject[] others = Enumerable.Range(0, 12).Select(i => World.Spawn<GrabbableObject>(new Vector3(0.05f * i, 0f, 0f))).ToArray();
            // Each extra prop is tagged PhysicsProp, as the first one was, and introduced through
            // the limb trigger.
            foreach (GrabbableObject other in others)
            {
                other.tag = "PhysicsProp";
                limb.SendMessage("OnTriggerEnter", other.gameObject.AddComponent<BoxCollider>());
            }
            // Moving the blob 5 m along negative z must empty props within half a second.
            blob.transform.position = new Vector3(0f, 0f, -5f);
            Engine.Run(0.5f);
            Assert.Empty(pull.props);

            // With hydrogeneRevamp off, a new blob gets no PullObjects component at all.
            World.With(Configuration.hydrogeneRevamp, false, () => Assert.Null(SpawnBlob(Vector3.zero).GetComponent<PullObjects>()));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ClicksShakeTheCentipedeOff()
        {
            PlayerControllerB player = World.Start();
            CentipedeAI centipede = World.Spawn<CentipedeAI>(Vector3.zero);
            centipede.clingingToPlayer = player;
            // clickAmount minus one clicks leave the centipede clinging, and the next click frees
            // the player. For example, with clickAmount 5, four clicks keep it on and the fifth
            // shakes it off.
            for (int i = 1; i < Configuration.clickAmount.Value; i++) player.ActivateItem_performed();
            Engine.Step();
            Assert.Equal(player, centipede.clingingToPlayer);

            player.ActivateItem_performed();
            Engine.Step();
            Assert.Null(centipede.clingingToPlayer);

            World.With(Configuration.centipedeRevamp, false, () =>
            {
                CentipedeAI other = World.Spawn<CentipedeAI>(Vector3.zero);
                other.clingingToPlayer = player;
                // With centipedeRevamp off, even 20 clicks leave the centipede in place.
                for (int i = 0; i < 20; i++) player.ActivateItem_performed();
                Engine.Step();
                Assert.Equal(player, other.clingingToPlayer);
            });
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void HitThumperSlowsAndRecovers()
        {
            World.Start();
            CrawlerAI crawler = World.Spawn<CrawlerAI>(Vector3.zero);
            // The base speed is taken before any hit; within half a second a hit must bring the
            // speed below 80% of it.
            float speed = crawler.agent.speed;
            crawler.HitEnemy();
            Engine.Run(0.5f);
            Assert.True(crawler.agent.speed < speed * 0.8f);

            // A second hit in the cooldown does not stack
            crawler.HitEnemy();
            // The repeated hit must keep previousAgentSpeed at the unslowed value; if it stored
            // the slowed speed, recovery would restore only that.
            Assert.Equal(speed, crawler.GetComponent<CrawlerRevamp>().previousAgentSpeed);
            Engine.Run(3f);
            // Within 3 s the speed must be back within 0.01 of the original.
            Assert.Equal(speed, crawler.agent.speed, 0.01);

            crawler.HitEnemy();
            Engine.Run(0.5f);
            Assert.True(crawler.agent.speed < speed * 0.8f);
            Engine.Run(3f);
            Assert.Equal(speed, crawler.agent.speed, 0.01);

            // Two thumpers hit close together each recover on their own timers
            CrawlerAI second = World.Spawn<CrawlerAI>(Vector3.zero);
            // The second thumper is hit half a second after the first, so their slowdowns overlap;
            // both must still end at the original speed.
            crawler.HitEnemy();
            Engine.Run(0.5f);
            second.HitEnemy();
            Engine.Run(10f);
            Assert.Equal(speed, crawler.agent.speed, 0.01);
            Assert.Equal(speed, second.agent.speed, 0.01);

            World.With(Configuration.crawlerRevamp, false, () =>
            {
                CrawlerAI plain = World.Spawn<CrawlerAI>(Vector3.zero);
                plain.HitEnemy();
                Engine.Run(0.5f);
                // With crawlerRevamp off, a hit leaves the speed exactly as it was.
                Assert.Equal(speed, plain.agent.speed);
            });
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void HitSpiderSlowsAndRecovers()
        {
            World.Start();
            SandSpiderAI spider = World.Spawn<SandSpiderAI>(Vector3.zero);
            // The spider has two speeds, the agent's and spiderSpeed, and each one must be slowed
            // and then restored.
            float speed = spider.agent.speed, spiderSpeed = spider.spiderSpeed;
            spider.HitEnemy();
            Engine.Run(0.5f);
            Assert.True(spider.agent.speed < speed * 0.8f);
            Assert.True(spider.spiderSpeed < spiderSpeed * 0.8f);

            spider.HitEnemy();
            // As with the thumper, the stored spiderSpeed must stay the unslowed value after a
            // repeated hit.
            Assert.Equal(spiderSpeed, spider.GetComponent<SpiderRevamp>().previousSpiderSpeed);
            Engine.Run(3f);
            Assert.Equal(speed, spider.agent.speed);
            Assert.Equal(spiderSpeed, spider.spiderSpeed);

            // After recovery, a fresh hit slows the spider again.
            spider.HitEnemy();
            Engine.Run(0.5f);
            Assert.True(spider.spiderSpeed < spiderSpeed * 0.8f);
            Assert.Empty(Engine.exceptions);
        }
    }
}
