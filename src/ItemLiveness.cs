/*
 * Shows one liveness task: its name, its value[0], and progress capped at value[1], so 7 of 5
 * reads "5/5".
 */
using UnityEngine;

public class ItemLiveness : MonoBehaviour
{
	public UILabel work_name, value, count;
	public GameObject btn_go;
	int sn;
	public int SN{ get{ return sn; } }
	
	public void Init( GameData.Liveness data, int num )
	{
		sn = data.sn;
		work_name.text = data.name;
		value.text = data.value[0].ToString();
		if( num > data.value[1] )
		{
			num = data.value[1];
		}
		count.text = num + "/" + data.value[1];
	}
}
