/*
 * Shows a given string by replacing the text of one label.
 */
using UnityEngine;

public class WidgetPrize : MonoBehaviour {

	public UILabel show;
	public void Show( string value ){
		show.text = value;
	}
}
