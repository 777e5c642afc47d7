using UnityEngine;

/// <summary>
/// No behaviour; the chat tip's fading is handled by ChatWin.
/// </summary>
public class ChatTip : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
