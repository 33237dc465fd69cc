// Stands in for Prime31's MonoBehaviourGUI demo base class.
using UnityEngine;

namespace Prime31
{
    public class MonoBehaviourGUI : MonoBehaviour
    {
    }
}
