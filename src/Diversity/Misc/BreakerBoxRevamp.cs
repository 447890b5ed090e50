using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// Added to the <see cref="BreakerBox"/>: how many switches fully anger the Bracken
    /// </summary>
    public class BreakerBoxRevamp : MonoBehaviour
    {
        public int anger = 3;
    }
}
