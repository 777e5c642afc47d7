/*
 * Shows a dialog that either mails one player or posts a broadcast. Come records the recipient (a
 * serial number, a name, or neither for broadcast), clears the input, sets the title and button
 * text, and slides the panel up to y 0. Sending runs PlayerMsg, which passes the filtered text to
 * Client.PlayerMessage and polls Access.optionFlag, which it first sets to 0 and expects the reply
 * to change; on success it shows a tip and slides the dialog away.
 */
using UnityEngine;
using System.Collections;

public class DialogMsg : MonoBehaviour
{
	public UILabel title;
	public UIInput msg_edit;
	public MouseEventForward btn_msg, btn_close;
	uint mPlayerSN;
	string mPlayerName;
	// Use this for initialization
	void Awake()
	{
		btn_msg.SetClick(BtnSendMsg);
		btn_close.SetClick(BtnClose);
	}
	
	public void Come()
	{
		Come(0, string.Empty);
	}
	
	public void Come(string name)
	{
		Come( 0, name );
	}
	
	public void Come(uint sn)
	{
		Come( sn, string.Empty );
	}
	
	public void Come(uint sn, string name)
	{
		mPlayerSN = sn;
		mPlayerName = name;
		msg_edit.ClearText();
		if( gameObject.active == false )
		{
			gameObject.SetActiveRecursively( true );
		}
		
		// Both empty selects broadcast mode; a nonzero serial or a name selects mail.
		if( mPlayerSN == 0 && string.IsNullOrEmpty( mPlayerName ) )
		{
			//广播
			title.text = "发布广播";
			btn_msg.GetComponentInChildren<UILabel>().text = "发 布";
		}
		else
		{
			title.text = "发送邮件";
			btn_msg.GetComponentInChildren<UILabel>().text = "发 送";
		}
		iTween.MoveTo( gameObject, iTween.Hash( "y", 0, "islocal", true, "time", 0.5F, "easetype", iTween.EaseType.easeInOutExpo ) );
	}
	
	void BtnClose()
	{
		iTween.MoveTo( gameObject, 
			           iTween.Hash(
				"y", -450,
				"islocal", true, 
				"time", 0.5F, 
				"easetype", iTween.EaseType.easeInOutExpo, 
    			"oncomplete", "OnExit", 
				"oncompletetarget", gameObject
			) 
		);
	}	
	
	void OnExit()
	{
		gameObject.SetActiveRecursively( false );
	}
	
	void BtnSendMsg()
	{
		if( msg_edit.text.Length > 0 )
		{
			StartCoroutine( PlayerMsg() );
		}
	}
	
	IEnumerator PlayerMsg()
	{
		Messenger.Broadcast<string>( MessageType.AppStatusBarEnter, "操作中，请稍等..." );
		float timeout = 0.0F;
		Access.optionFlag = 0;
		// A nonzero serial wins over a name when both are set; the name form also carries the
		// user's server serial.
		if( mPlayerSN > 0 )
		{
			Client.PlayerMessage( "ssn|"+mPlayerSN, GameData.FilterChat(msg_edit.text) );
		}
		else if( ! string.IsNullOrEmpty( mPlayerName ) )
		{
			Client.PlayerMessage( "snm|"+mPlayerName+"|"+Access.user.serverSN, GameData.FilterChat(msg_edit.text) );
		}
		else
		{
			Client.PlayerMessage( "bro|"+mPlayerName, GameData.FilterChat(msg_edit.text) );
		}
		
		// Polls every 0.1 s, so about 300 polls (30 s) without a reply end the coroutine.
		while( Access.optionFlag == 0 )
		{
			timeout += 0.1F;
			if( timeout > 30.0F )
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1F);
		}
		
		// A negative flag leaves the dialog open so the message can be sent again.
		if( Access.optionFlag > 0 )
		{
			Messenger.Broadcast( MessageType.TipTool, "[00FF00]发送成功![-]" );
			BtnClose();
		}
		
		Messenger.Broadcast( MessageType.AppStatusBarExit );
	}
}
