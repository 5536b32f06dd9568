// Stand-in for Michsky's Modern UI Pack (namespace Michsky.MUIP): the code only has `using Michsky.MUIP`, so only
// the namespace is needed; ButtonManager (the pack's button) marks it.
using UnityEngine;

namespace Michsky.MUIP
{
    public class ButtonManager : MonoBehaviour { }
}
