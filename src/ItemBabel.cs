/*
 * Fills an award row: count slots 1, 3 and 4 drive the three labels, and a label's parent is
 * destroyed when its count is zero or less.
 */
using UnityEngine;

public class ItemBabel : MonoBehaviour
{
	public UILabel[] award_count;
	
	public void Init(int[] count)
	{                
		if (count[1] > 0)
		{
			award_count[0].text = count[1] + "";
		} else 
        {
            Destroy(award_count[0].transform.parent.gameObject);
        }
        if (count[3] > 0)
		{
			award_count[1].text = count[3] + "";
        }else
        {
            Destroy(award_count[1].transform.parent.gameObject);
        }
        
		if (count[4] > 0)
		{
			// This entry shows no number, only its presence.
			award_count[2].text = string.Empty;
		}else
        {
            Destroy(award_count[2].transform.parent.gameObject);
        }
        
        GetComponent<UIGrid>().Reposition();
	}
}
