/*
 * Base type for popup menu entries, and plain instances act as dividers.
 */
using Chaos.Pool;
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI
{
    public class PopupMenuElement : MonoBehaviour
    {
    }
}
