// Stands in for NGUI's UIButtonTween (src only looks it up).
using UnityEngine;

public class UIButtonTween : MonoBehaviour
{
}
