/*
 * Represents one help outline: Init fills a collapsible node with one clickable label per topic,
 * named title_0, title_1 and so on, each bound to ChangeDesc with its topic. Clicking a topic
 * writes the outline and topic title into the dialog's shared title and the topic text into the
 * shared description. The node's y scale is the open or closed state that IsClose reads and
 * writes.
 */
using UnityEngine;

public class ItemHelp : MonoBehaviour
{
	public UILabel outline;
	public GameObject node;
	UILabel desc, title;
	
	public void Init( GameData.HelpOutline data, UIDraggablePanel panel, UILabel _title, UILabel _desc )
	{
		outline.text = data.name;
		// desc must be set before the loop, which copies its font to every topic label.
		desc = _desc;
		title = _title;
		GameData.HelpNode[] topics = GameData.GetHelpNodes( data.sn );
		for( int i = 0; i < topics.Length; ++i )
		{
			GameObject tgo = new GameObject("title_" + i);
			Transform ttf = tgo.transform;
			ttf.parent = node.transform;
			ttf.localScale = new Vector3( 32, 32, 0 );
			// Rows are 32 high with 10 spacing: topic 0 sits at y -10, topic 1 at -52, topic 2 at
			// -94.
			ttf.localPosition = new Vector3( 0, -(( i + 1) * 10 + i * 32), 0 );
			UILabel tul = tgo.AddComponent<UILabel>();
			tul.font = desc.font;
			tul.text = topics[i].title;
			tul.lineWidth = 170;
			tul.maxLineCount = 1;
			tul.pivot = UIWidget.Pivot.TopLeft;
			BoxCollider tbc = tgo.AddComponent<BoxCollider>();
			tbc.center = new Vector3( 2.43F, -0.5F, -2.0F );
			tbc.size = new Vector3( 4.86F, 1.3125F, 0.0F );
			MouseEventForward mef = tgo.AddComponent<MouseEventForward>();
			mef.SetClick( ChangeDesc, topics[i] );
			UIDragPanelContents draggablePanelContents = tgo.AddComponent<UIDragPanelContents>();
			draggablePanelContents.draggablePanel = panel;
			UIButtonScale buttonScale = tgo.AddComponent<UIButtonScale>();
			buttonScale.hover = Vector3.one;
			buttonScale.pressed = new Vector3(0.95F,0.95F,0.95F);
			buttonScale.duration = 0.05F;
			UIButtonColor uibc = tgo.AddComponent<UIButtonColor>();
			uibc.hover = new Color( 255, 255, 255 );
			uibc.duration = 0.05F;
			UIButtonSound uibs = tgo.AddComponent<UIButtonSound>();
			uibs.audioClip = Resources.Load( "Sound/click" ) as AudioClip;
		}
		// Items start collapsed; a y scale of 0 makes IsClose true.
		node.transform.localScale = new Vector3( 1, 0, 1 );
	}
	
	public void ShowTopic( int index )
	{
		Transform tf = node.transform.FindChild( "title_" + index );
		if( tf != null )
		{
			if( IsClose )
			{
				node.SetActiveRecursively( true );
				node.GetComponent<TweenScale>().Play(true);
			}
			// Simulates a click on the topic label; DontRequireReceiver keeps an unanswered
			// message from logging an error.
			tf.SendMessage( "OnClick", SendMessageOptions.DontRequireReceiver );
		}
	}
	
	void ChangeDesc( MouseEventForward mef )
	{
		GameData.HelpNode node = (GameData.HelpNode)mef.Param;
		title.text = outline.text+":"+node.title;
		desc.text = node.desc;
		
		UIDraggablePanel p = desc.cachedTransform.parent.GetComponent<UIDraggablePanel>();
		if( p != null )
		{
			p.ConstraintTop( true );
		}
	}
	
	void OnEnable()
	{
		if( IsClose )
		{
			node.SetActiveRecursively( false );
		}
	}
	
	public bool IsClose
	{
		get
		{
			return node.transform.localScale.y == 0;
		}
		set
		{
			node.transform.localScale = new Vector3( 1, value?0:1, 1 );
			node.GetComponent<TweenScale>().Play(!value);
			node.SetActiveRecursively( !value );
		}
	}
}
