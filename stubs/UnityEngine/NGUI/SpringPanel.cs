// Stands in for NGUI's SpringPanel (src only finds and destroys it).
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
}
