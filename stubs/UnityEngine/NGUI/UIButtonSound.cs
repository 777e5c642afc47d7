// Stands in for NGUI's UIButtonSound: the clip a button plays (a plain value here).
using UnityEngine;

public class UIButtonSound : MonoBehaviour
{
    public AudioClip audioClip;
}
