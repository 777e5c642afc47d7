using UnityEngine;

/// <summary>
/// Holds the button and label that callers fill after instantiating the prefab.
/// </summary>
public class RcTyButton : MonoBehaviour {
	public UIImageButton btn;
	public UILabel label;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
