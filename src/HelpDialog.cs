/*
 * Builds a scrollable help list once, one ItemHelp per outline from GameData, all sharing one
 * title label and one description label. Enter slides the dialog in from y -540, collapses every
 * outline, resets the text, and can jump to an outline and topic given as "outline|topic".
 * Disabling schedules self-destruction after 10 s, and enabling again cancels it.
 */
using System;
using UnityEngine;

public class HelpDialog : MonoBehaviour
{
	public UILabel title, desc;
	public UIPanel itemPanel;
	public UIDraggablePanel itemDragPanel;
	public GameObject item_perfab;
	public MouseEventForward btnShut;
	ItemHelp[] mItem;
	Transform mTrans;
	
	void Start ()
	{
		if( mItem == null )
		{
			Init();
		}
	}
	
	void Init()
	{
		// Keeps the list from being built twice, since both Start and Enter call this.
		if( mItem != null )
		{
			return;
		}
		btnShut.SetClick( Exit );
		title.text = "你想要了解的东西，在这里统统都在这里";
		desc.text = string.Empty;
		GameData.HelpOutline[] outlines = GameData.GetHelpOutlines();
		mItem = new ItemHelp[ outlines.Length ];
		for( int i = 0; i < outlines.Length; ++i )
		{
			GameObject go = NGUITools.AddChild( itemPanel.gameObject, item_perfab, "outline_" + i.ToString("d3") );
			// Each item joins the shared drag panel so dragging it scrolls the whole list.
			go.GetComponent<UIDragPanelContents>().draggablePanel = itemDragPanel;
			mItem[i] = go.GetComponent<ItemHelp>();
			mItem[i].Init( outlines[i], itemDragPanel, title, desc );
		}
		itemPanel.GetComponent<UITable>().RepositionNow();
	}
	
	public void Enter( string index = "" )
	{
		if( mItem == null )
		{
			Init();
		}
		TweenPosition tp = GetComponent<TweenPosition>();
		tp.from = new Vector3( 0, -540, CacheTransform.localPosition.z );
		tp.to = new Vector3( 0, 0, CacheTransform.localPosition.z );
		gameObject.SetActiveRecursively( true );
		foreach( ItemHelp ih in mItem )
		{
			if( !ih.IsClose )
			{
				ih.IsClose = true;
			}
		}
		itemPanel.GetComponent<UITable>().RepositionNow();
		itemDragPanel.ConstraintTop( true );
		title.text = "你想要了解的东西，在这里统统都在这里";
		desc.text = string.Empty;
		if( !string.IsNullOrEmpty( index ) )
		{
			string[] parts = index.Split("|".ToCharArray());
			int len = parts.Length;
			int i = 0;
			// A missing or unparsable outline index falls back to 0; "5|3" opens outline 5, topic
			// 3.
			int.TryParse( parts[0], out i );
			if( i < mItem.Length )
			{
				ItemHelp outline = mItem[i];
				// Scrolls so the chosen outline's top meets the top edge of the clip area, whose
				// clipRange holds centre and size.
				itemDragPanel.MoveRelative( new Vector3( 0, itemPanel.clipRange.w*0.5F+itemPanel.clipRange.y - itemDragPanel.bounds.max.y - outline.transform.localPosition.y, 0 ) );
				if( len > 1 )
				{
					i = 0;
					int.TryParse( parts[ 1 ], out i );
					outline.ShowTopic( i );
				}
			}
		}
		tp.Play( true );
	}
	
	public void Exit()
	{
		GetComponent<TweenPosition>().Play( false );
	}
	
	void OnClick()
	{
		Exit();
	}
	
	void OnEnable()
	{
		CancelInvoke( "DestroySelf" );
	}
	
	void OnDisable()
	{
		Invoke( "DestroySelf", 10.0F );
	}
	
	void DestroySelf()
	{
		Destroy( gameObject );
	}
	
	public Transform CacheTransform
	{
		get
		{
			if( mTrans == null )
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}
}
