using Diversity.Misc;
using GameNetcodeStuff;
using HarmonyLib;

namespace Diversity.Patches
{
    /// <summary>
    /// Responsible to patch <see cref="Terminal"/>
    /// </summary>
    [HarmonyPatch(typeof(Terminal))]
    internal class TerminalPatch
    {
    }
}
