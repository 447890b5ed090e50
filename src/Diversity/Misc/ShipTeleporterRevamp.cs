using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// Added to the <see cref="ShipTeleporter"/>
    /// </summary>
    public class ShipTeleporterRevamp : MonoBehaviour
    {
    }
}
