// Stand-in for LCCutscene: a small working replacement. PlayScene plays a cutscene for its duration:
// cutscenePlaying is true meanwhile, the local player cannot move unless the cutscene allows it, and
// the local player's death is allowed as the cutscene says.
using System.Collections;
using UnityEngine;

namespace LCCutscene
{
    public enum Transition { None }

    public class Cutscene
    {
        public float Duration { get; }
        public Transition TransitionIn, TransitionOut;
        public bool AllowPlayerDeath = true, AllowPlayerMovement = true;

        public Cutscene(Transform cameraTransform, float duration) => Duration = duration;
    }

    public class CutsceneManager : MonoBehaviour
    {
        private static CutsceneManager instance;
        public static CutsceneManager Instance => instance ? instance : instance = new GameObject("CutsceneManager").AddComponent<CutsceneManager>();
        public bool cutscenePlaying;

        public void PlayScene(Cutscene cutscene) => StartCoroutine(Play(cutscene));

        private IEnumerator Play(Cutscene cutscene)
        {
            GameNetcodeStuff.PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            bool allowDeath = StartOfRound.Instance.allowLocalPlayerDeath;
            cutscenePlaying = true;
            StartOfRound.Instance.allowLocalPlayerDeath = cutscene.AllowPlayerDeath;
            player.disableMoveInput = !cutscene.AllowPlayerMovement;
            yield return new WaitForSeconds(cutscene.Duration);
            player.disableMoveInput = false;
            StartOfRound.Instance.allowLocalPlayerDeath = allowDeath;
            cutscenePlaying = false;
        }
    }
}
