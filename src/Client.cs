/*
 * Keeps one static TCP session with a game server. A background thread connects, then reads into
 * one shared buffer, cuts out packets whose header gives their length, and routes each by main and
 * sub command into `Access` state and the `gameStates` queue for the main thread. Requests are
 * sent either as a bare `PacketHead` or through `ByteConvert.JsonToBytes` with a procedure name
 * and a comma-separated parameter string. A second thread ticks once a second: it counts down
 * cooldowns and raises a timeout error when no heartbeat has reset `timeOut`. `Connect` must run
 * before any request is sent, and `StartTimeOut` starts the timer on its own.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

public class Client
{
	/// <summary>
	/// Host name or address; `ConnectThread` resolves it and uses only the first address returned.
	/// </summary>
	public static string server = string.Empty;
	public static int port;
	/// <summary>
	/// Created by `ConnectThread` and set back to null by `Close`; a `Send` made while it is null
	/// throws inside `Send`'s try and takes its error path.
	/// </summary>
	private static Socket client = null;	
	/// <summary>
	/// Shared by the receive loop, `AnalysisPacket` and every handler. Bytes from 0 up to
	/// `receivedBytes` hold data not yet parsed, and handlers read the current packet starting at
	/// offset 0.
	/// </summary>
	private static byte[] buffer = new byte[4096];	
	private static Thread socketThread = null;
	/// <summary>
	/// Events for the main thread to drain; the socket thread, the timer thread and `ThrowError`
	/// callers all add to it.
	/// </summary>
	public static Queue<GameState> gameStates = new Queue<GameState>();
	private static Thread timerThread = null;
	/// <summary>
	/// In seconds. The timer fires once `timeOut` is greater than half of this (15), so the 16th
	/// tick without a heartbeat reset raises the error.
	/// </summary>
	public const float TimeOut = 30.0f;
	/// <summary>
	/// Seconds since the last `Heartbeat` or `StartTimeOut`; `ThreadTimer` adds one to it on each
	/// tick.
	/// </summary>
	private static float timeOut = 0;
	private static int receivedBytes = 0;
	/// <summary>
	/// Header of the packet being handled. `MainCmd` and `SubCmd` read it, so every handler depends
	/// on `AnalysisPacket` setting it first.
	/// </summary>
	private static PacketHead packHead;
	
	public static void Connect()
	{
		// Drops any earlier socket and threads first, so only one receive loop runs. This also
		// stops the timer, so `StartTimeOut` has to be called again after reconnecting.
		Close();
		socketThread = new Thread(ConnectThread);
		socketThread.Start();
	}	
	public static void Close()
	{
		// The field is cleared before the abort: a thread closing itself stops at its own abort.
		if (socketThread != null)
		{
			Thread thread = socketThread;
			socketThread = null;
			thread.Abort();
		}
		if (client != null)
		{
			client.Close();
			client = null;
		}
		if (timerThread != null)
		{
			Thread thread = timerThread;
			timerThread = null;
			thread.Abort();
		}
		
		// Zeroing the buffer keeps bytes from an earlier session from being read as a header.
		Array.Clear(buffer, 0, buffer.Length);
	}
	
	public static void StartTimeOut()
	{
		// The old timer is aborted first so that cooldowns never lose two seconds per real second.
		if (timerThread != null)
		{
			timerThread.Abort();
			timerThread = null;
		}
		timeOut = 0;
		timerThread = new Thread(ThreadTimer);
		timerThread.Start();
	}
	
	private static void ThreadTimer()
	{
		// Seconds since the last cooldown sync request.
		int durationTime = 0;
		while (true)
		{
			Thread.Sleep(1000);
			if (ChatWin.chatTime > 0)
			{
				ChatWin.chatTime -= 1;
			}
			
			durationTime += 1;
			//3分钟同步一次时间
			if (durationTime > 180)
			{
				durationTime = 0;
				GetColdTime();
			}
			
			// Counting down starts only after a cooldown reply has filled the array. Each positive
			// entry loses one per tick and stops at zero.
			if (Access.coldTime.coldTime != null)
			{
				if (Access.coldTime.onlineColdTIme > 0)
				{
					Access.coldTime.onlineColdTIme -= 1;
				}
				
				if (Access.coldTime.coldTime != null)
				{
					for (int i = 0; i < Access.coldTime.coldTime.Length; i++)
					{
						if (Access.coldTime.coldTime[i] > 0)
						{
							Access.coldTime.coldTime[i] -= 1;
						}
					}
				}
			}
			if (Access.shopCardList.coldTime > 0)
			{
				Access.shopCardList.coldTime -= 1;
			}
			if (Access.mFightBossInfo.me_fight_cd > 0)
            {
                Access.mFightBossInfo.me_fight_cd -= 1;
            }
            if (Access.mFightBossInfo.bossInfo.boss_end_cd > 0)
            {
                Access.mFightBossInfo.bossInfo.boss_end_cd -= 1;
            }
			
			// Server heartbeats reset `timeOut` through `Heartbeat`. Without them the 16th tick
			// gives 16 > 15, so an error with code 1 is queued and `Close` aborts this thread,
			// which ends the loop.
			timeOut += 1;
			if (timeOut > TimeOut / 2)
			{
				ThrowError("网络连接超时，请重新连接！", 1);
				Close();
			}
		}
	}
	
	private static void ConnectThread()
	{		
		try
		{			
        	Debug.Log(server);
			// A failed name lookup or connect lands in the catch, which sets `optionFlag` to -1
			// and closes everything.
			IPAddress serverAdd = Dns.GetHostAddresses(server)[0];
			IPEndPoint iep = new IPEndPoint(serverAdd, port);	
			client = new Socket(serverAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			client.Connect(iep);	
			// The first heartbeat starts the exchange. Each heartbeat the server sends (main 1) is
			// answered by `Heartbeat` again, and each answer resets `timeOut`.
			Heartbeat();
				
			// Callers waiting on the connect poll `optionFlag`: 1 means connected, -1 means
			// failed.
			Access.optionFlag = 1;
			Debug.Log("Connected " + iep.ToString());
		} catch (Exception e) {
			
			Access.optionFlag = -1;
			Debug.Log(e);
			Close();
			return;
		}
		try
		{
			while (true)
			{				
				// New bytes go after the ones already held, at most 1024 per read. Example: with
				// 3000 bytes held, Min(1024, 1096) = 1024 are requested; with 4000 held, only 96.
				int received = client.Receive(buffer, receivedBytes, Math.Min(1024, buffer.Length - receivedBytes), SocketFlags.None);
				// Zero bytes: the server closed the connection; the timer's heartbeat check reconnects.
				if (received == 0)
				{
					break;
				}
				receivedBytes += received;
				if (receivedBytes > 0)
				{					
					// Bytes are only counted here; `AnalysisPacket` decides whether a whole packet
					// has arrived.
					AnalysisPacket();
				}
			}
		} catch (Exception e) {
			// Any socket error, including the one from `Close` shutting the socket, ends the loop
			// and the thread after logging. Nothing here reconnects.
			Debug.Log(e);
		}		
	}
	
	private static void AnalysisPacket()
	{		
		// The header is always parsed from offset 0, so byte 0 of the buffer must always be the
		// start of a packet; the shift in the finally block keeps it that way.
		packHead = (PacketHead)ByteConvert.BytesToStruct(typeof(PacketHead), buffer, 0);	
		// The length covers the header as well; `OnServerList` reads the payload from offset 8.
		int packSize = packHead.info.length;
		// A length below 8 or above 4096 cannot be framed, so every held byte is dropped and
		// parsing starts over with the next read. Example: a length of 5000 sets `receivedBytes`
		// to 0.
		if (packSize < 8 || packSize > buffer.Length)
		{
			receivedBytes = 0;
			return;
		}
		// The packet is not complete yet. Example: a length of 300 with 120 bytes held returns
		// here, and the next `Receive` appends after byte 120.
		if (packSize > receivedBytes)
		{
			return;
		}
		
		try
		{
			// Handler exceptions are caught so that one bad packet cannot end the receive loop.
			OnDispose();			
		} catch (Exception err) {
			Debug.LogWarning(err.Message);
			// For main 210 the request name at offset 12 decides whether a waiting caller is told
			// the request failed.
			if (MainCmd == 210)
			{
				string cmd = ByteConvert.BytesToStrGB2312(buffer, 12, 32);
				// The listed names leave the flags alone. Any other name sets `optionFlag` to -1
				// and `jsonResult` to 110, so a caller polling `optionFlag` stops waiting.
				switch (cmd)
				{
					case "up_player_logon":
					case "up_player_reg":
					case "up_char_tyro_select":
					case "up_get_player_cd":
					case "up_get_player_info":
					case "up_player_deck_set":
					case "up_player_fight":
					case "up_charge_proc2":
						break;
					default:
						Access.optionFlag = -1;
						Access.jsonResult = 110;
						break;
				}
			}
		} finally {
			// Runs whether the handler succeeded or threw, so the packet is always consumed.
			// Example: 500 bytes held and a 300-byte packet move bytes 300–499 to 0–199, leave
			// `receivedBytes` at 200, and recurse to parse the next packet.
			for (int i = 0; i < receivedBytes - packSize; i++)
			{
				buffer[i] = buffer[i + packSize];
			}
			receivedBytes -= packSize;
			receivedBytes = Math.Max(0, receivedBytes);
			if (receivedBytes > 0)
			{
				AnalysisPacket();
			}
		}		
	}
	
	private static void OnDispose()
	{			
		// Heartbeats are left out of the log because one arrives for every ping.
		if (MainCmd != 1)
		{
			Debug.Log("OnDisposed Main:" + MainCmd + ",Sub:" + SubCmd + ",size:" + receivedBytes);
		}
		
		// Sub command 110 marks a failure for any main command and goes to `Failed` instead of the
		// normal handler.
		if (SubCmd == 110)
		{
			Failed();
			return;
		}
		// Main commands not listed here are ignored.
		switch (MainCmd)
		{
			case 210:
			case 220:
			case 230:
				OnJsonMain();
				break;		
			case 240:
				OnServerList();
				break;
			case 1:
				Heartbeat();
				break;
			case 211:
				OnServerMsg();
				break;
			case 212:
				OnChatMsg();
				break;
		}		
	}
	
	/// <summary>
	/// Resets the timeout counter and sends a header-only packet with main and sub both 1. It runs
	/// once when the connection opens and then in reply to every heartbeat from the server.
	/// </summary>
	private static void Heartbeat()
	{
		timeOut = 0;
		PacketHead head = new PacketHead();
		head.command.main = 1;
		head.command.sub = 1;	
		
		Send(ByteConvert.StructToBytes(typeof(PacketHead), head, true));		
	}
	
	private static void Failed()
	{
		Access.optionFlag = -1;
		// For the JSON main commands the error text sits at offset 44 like a normal reply payload,
		// and the header is kept with it. Other commands carry a whole `S_Error` struct read from
		// offset 0.
		if (MainCmd == 220 || MainCmd == 210 || MainCmd == 230)
		{
			Access.error.head = packHead;
			Access.error.content = ByteConvert.BytesToStrGB2312(buffer, 44, 640);			
		}
		else
		{
			Access.error = (S_Error)ByteConvert.BytesToStruct(typeof(S_Error), buffer, 0);	
		}
		Debug.Log("Error:" + Access.error.content);
		gameStates.Enqueue(GameState.Error);
	}
	
	private static void OnServerMsg()
	{
		// Only sub 0 is handled. The message struct goes into `ServerMessage.serverMsg` and an
		// event tells the main thread to show it.
		switch (SubCmd)
		{
			case 0:
				S_ServerMessage serMsg = (S_ServerMessage)ByteConvert.BytesToStruct(typeof(S_ServerMessage), buffer, 0);
				ServerMessage.serverMsg.Enqueue(serMsg);
				gameStates.Enqueue(GameState.ServerMessage);		
				break;		
		}
	}
	#region Chat

	/// <summary>
	/// Sender fields come from `Access.user` and the sub command stays at its default; `targetSN`
	/// and `guildSN` go out as given.
	/// </summary>
	public static void SendChat(uint targetSN, ushort guildSN, string content)
	{
		CS_UserChat chat = new CS_UserChat();
		chat.head.command.main = 212;
		chat.serverSN = Access.user.serverSN;
		chat.targetSN = targetSN;
		chat.guildSN = guildSN;
		chat.senderSN = Access.user.userSN;
		chat.senderName = Access.user.account;
		chat.content = content;
		Send(ByteConvert.StructToBytes(typeof(CS_UserChat), chat, true));
	}
	
	private static void OnChatMsg()
	{
		switch (SubCmd)
		{
			case 0:
				Access.playerChat.Add((CS_UserChat)ByteConvert.BytesToStruct(typeof(CS_UserChat), buffer, 0));
				// Keeps the latest 50 messages: adding the 51st removes the oldest, at index 0.
				if (Access.playerChat.Count > 50)
				{
					Access.playerChat.RemoveAt(0);
				}
				gameStates.Enqueue(GameState.ChatMessage);
				break;
		}
	}
	#endregion	
	
	#region Game
	
	/// <summary>
	/// Overwrites only `content` and `errCode` on `Access.error`; its other fields keep what an
	/// earlier `Failed` put there. Codes used in this class: 1 for connection loss (timer and
	/// `Send`), 2 for login and register failures, and the server's own result codes 11, 12, 13 and
	/// 129.
	/// </summary>
	public static void ThrowError(string content, byte code = 0)
	{
		Access.error.content = content;
		Access.error.errCode = code;
		gameStates.Enqueue(GameState.Error);
	}
	
	private static string Escape(string value)
	{
		// Doubles single quotes so that a value cannot end its quoted field in the parameter
		// string; for example it's becomes it''s. Null passes through, and `string.Format` prints
		// it as an empty field.
		return value == null ? value : value.Replace("'", "''");
	}
	
	public static void ReLogin()
	{
		// Re-authenticates with the key stored from an earlier login reply, under main 230 and the
		// user's server number.
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, Escape(Access.user.key));
		Send(ByteConvert.JsonToBytes("up_player_relogon", sqlParam, 230, Access.user.serverSN));
	}
	
	public static void Login(string account, string password, ushort serverSN, int partnerSN = 0, string thirdAcc = "", string thirdID = "")
	{
		int thirdIndex = GetPlatformSN();
		// Fields are positional: server, account, password, partner, third-party account,
		// third-party id, platform index, then a fixed 0. The reply's sub command later picks
		// between the `Login` and `LoginServer` events.
		string sqlParam = string.Format("{0},'{1}','{2}',{3},'{4}','{5}',{6},{7},1,@out",
			serverSN, Escape(account), Escape(password), partnerSN, Escape(thirdAcc), Escape(thirdID), thirdIndex, 0);
		Send(ByteConvert.JsonToBytes("up_player_logon", sqlParam, 230, serverSN));
		Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在登录...", AppStatusBar.Method.Normal);
	}
	
	public static void Register(int serSN, string account, string password, string infector = "")
	{
		int thirdIndex = GetPlatformSN();
		string thirdAcc = string.Empty;
		string thirdID = string.Empty;
		string token = string.Empty;
		string sign = string.Empty;
		string ext = string.Empty;
		
		// `token`, `sign` and `ext` are empty and go in without `Escape`. No server number is
		// passed to `JsonToBytes`, so its default is used.
		string sqlParam = string.Format("{0},'{1}','{2}','{3}',{4},{5},'{6}','{7}','{8}','{9}','{10}',1,@out",
			serSN, Escape(account), Escape(password), Escape(infector), thirdIndex, 0, thirdAcc, thirdID, token, sign, ext);
		Send(ByteConvert.JsonToBytes("up_player_reg", sqlParam, 220));
		Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在注册...", AppStatusBar.Method.Normal);
	}
	
	public static void FastRegister(string password)
	{	
		// Every field except the password is fixed.
		string sqlParam = string.Format("0,'','{0}','',0,0,'','','','','taste',1,@out", Escape(password));			
		Send(ByteConvert.JsonToBytes("up_player_reg", sqlParam, 220));		
		Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在注册...", AppStatusBar.Method.Normal);
	}
	
	public static void GetServerList()
	{
		// A header-only request with main 240; the reply is parsed by `OnServerList`.
		PacketHead head = new PacketHead();
		head.command.main = 240;	
		Send(ByteConvert.StructToBytes(typeof(PacketHead), head, true));		
	}
	
	private static void OnServerList()
	{
		int packSize = packHead.info.length;
		List<byte> data = new List<byte>();
		// Copies payload bytes from offset 8 until the packet end or the first zero byte. Example:
		// a 20-byte packet with bytes 8–14 non-zero and byte 15 zero gives 7 bytes.
		for (int i = 8; i < packSize; i++)
		{
			if (buffer[i] == 0)
			{
				break;
			}
			data.Add(buffer[i]);
		}
		// An empty list counts as a failure for the caller waiting on `optionFlag`.
		if (data.Count > 0)
		{
			Access.servers = data.ToArray();
			Access.optionFlag = 1;
		}
		else
		{
			Access.optionFlag = -1;
		}
	}
	
	public static void SelectTiroCard(int index)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, index);
		Send(ByteConvert.JsonToBytes("up_char_tyro_select", sqlParam, 210));		
	}
	
	public static void GetColdTime()
	{
		// Called by the timer thread every 181 seconds, after a server login and after some
		// battles, as well as from outside this class.
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_get_player_cd", sqlParam, 210));		
	}
	
	public static void GetRandomName()
	{
		string sqlParam = "1,@out";
		Send(ByteConvert.JsonToBytes("up_player_randname", sqlParam, 210));		
	}
	
	public static void ChangeUserName(int logo, string newName = "", string newPwd = "")
	{
		string sqlParam = string.Format("{0},{1},'{2}','{3}',1,@out", Access.user.userSN, logo, Escape(newName), Escape(newPwd));
		Send(ByteConvert.JsonToBytes("up_player_change", sqlParam, 210));		
	}
	
	public static void UpdateUserInfo()
	{
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, Escape(Access.user.account));
		Send(ByteConvert.JsonToBytes("up_get_player_info", sqlParam, 210));		
	}
	
	public static void GetFirstRecharge()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_give_firstrmb", sqlParam, 210));		
	}
	
	public static void UseExCode(string code)
	{
		string sqlParam = string.Format("{0},'{1}','',1,@out", Access.user.userSN, Escape(code));
		Send(ByteConvert.JsonToBytes("up_excode_use", sqlParam, 210));		
	}
	
	public static void ToBattle(uint rivalSN, string battleData)
	{
		string sqlParam = string.Format("{0},{1},'{2}',2,@out", Access.user.userSN, rivalSN, Escape(battleData));
		// The full parameter string is kept so that `ReBattle` can resend it and the fight reply
		// can read the battle data field back out of it.
		Access.reBattleData = sqlParam;
		Send(ByteConvert.JsonToBytes("up_player_fight", sqlParam, 210));
		Messenger.Broadcast(MessageType.AppStatusBarEnter, "努力加载中...", AppStatusBar.Method.Normal);
	}
	
	public static void ReBattle()
	{
		// Does nothing until `ToBattle` has run at least once.
		if(string.IsNullOrEmpty(Access.reBattleData))
		{
			return;
		}
		Send(ByteConvert.JsonToBytes("up_player_fight", Access.reBattleData, 210));
		Messenger.Broadcast(MessageType.AppStatusBarEnter, "努力加载中...", AppStatusBar.Method.Normal);
	}
	
	public static void GetGameLevelRecord(int mainSN)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, mainSN);
		Send(ByteConvert.JsonToBytes("up_get_player_glv_star", sqlParam, 210));
	}

	public static void GetPlayerList(string option, string addData = "")
	{
		// Example: option "x" with addData "y" is sent as the single field 'x|y'; an empty addData
		// sends "x" unchanged.
		option += (String.IsNullOrEmpty(addData) ? string.Empty : "|" + addData);
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, Escape(option));
		Send(ByteConvert.JsonToBytes("up_get_player_lst", sqlParam, 210));
	}
	
	public static void GetFightBossInfo()
    {
        string sqlParam = string.Format("{0},2,@out", Access.user.userSN);
        Send(ByteConvert.JsonToBytes("up_get_boss_info", sqlParam, 210));
    }
	
	public static void GetCards(byte clan = 0, int page = 1, string type = "")
	{
		// Cleared before the request; a successful reply replaces the whole `cardPage`.
		Access.cardPage.count = 0;
		// `type` is placed before `page` in the parameter list, the reverse of the argument order.
		string sqlParam = string.Format("{0},{1},'{2}',{3},1,@out", Access.user.userSN, clan, Escape(type), page);
		Send(ByteConvert.JsonToBytes("up_get_player_char", sqlParam, 210));
	}
	
	public static void SetCardGroup(uint[] cardSN)
	{
		// Example: card numbers {5, 9, 12} become the quoted field '5,9,12'.
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, 
			string.Join(",", ByteConvert.ConvertArrType<string>(cardSN)));
		Send(ByteConvert.JsonToBytes("up_player_deck_set", sqlParam, 210));
	}
	
	public static void GetCardGroup()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_player_deck_get", sqlParam, 210));
	}
	
	public static void UpgradeCard(uint cardSN)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, cardSN);
		Send(ByteConvert.JsonToBytes("up_char_up", sqlParam, 210));
	}
	
	public static void ReSkillCard(uint cardSN)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, cardSN);
		Send(ByteConvert.JsonToBytes("up_char_skill_refine", sqlParam, 210));
	}
	
	public static void SaveCardSkill(uint cardSN)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, cardSN);
		Send(ByteConvert.JsonToBytes("up_char_skill_save", sqlParam, 210));
	}
	
	public static void SellCard(uint cardSN, string option)
	{
		string sqlParam = string.Format("{0},{1},'{2}',1,@out", Access.user.userSN, cardSN, Escape(option));
		Send(ByteConvert.JsonToBytes("up_char_reclaim", sqlParam, 210));
	}
	
	public static void GetOptionInfo()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_get_option", sqlParam, 210));
	}
	
	public static void UpCardStar(uint mainSN, uint secdSN)
	{
		string sqlParam = string.Format("{0},{1},{2},1,@out", Access.user.userSN, mainSN, secdSN);
		Send(ByteConvert.JsonToBytes("up_char_raise", sqlParam, 210));
	}
	
	public static void SacrificeCard(string option, params uint[] cardSN)
	{
		// A null or empty card list sends nothing.
		if (cardSN == null || cardSN.Length == 0)
		{
			return;
		}
		string cardList = String.Join(",", ByteConvert.ConvertArrType<string>(cardSN));
		string sqlParam = string.Format("{0},'{1}','{2}',1,@out", Access.user.userSN, cardList, Escape(option));
		Send(ByteConvert.JsonToBytes("up_char_sacrifice", sqlParam, 210));
	}
	
	public static void GetBackpack()
	{
		string sqlParam = string.Format("{0},2,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_get_player_props", sqlParam, 210));
	}
	
	public static void UseProp(int prop_sn)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, prop_sn);
		Send(ByteConvert.JsonToBytes("up_player_props_use2", sqlParam, 210));
	}
	
	public static void GetTresureList()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_get_player_trea", sqlParam, 210));
	}
	
	public static void TreasureOption(int treasureSN, string option)
	{
		// Option and treasure number are joined with '|' and escaped as one field, e.g. "x" and 4
		// give 'x|4'.
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, Escape(option + "|" + treasureSN));
		Send(ByteConvert.JsonToBytes("up_player_trea", sqlParam, 210));
	}
	
	public static void BuyGoods(int goodsSN, int num, string type)
	{	
		// The type "score" goes to a separate procedure that takes no type field.
		if (type == "score")
		{
			string sqlParam = string.Format("{0},{1},{2},1,@out", Access.user.userSN, goodsSN, num);
			Send(ByteConvert.JsonToBytes("up_score_shop_buy", sqlParam, 210));
		}
		else
		{
			string sqlParam = string.Format("{0},{1},{2},'{3}',1,@out", Access.user.userSN, goodsSN, num, Escape(type));
			Send(ByteConvert.JsonToBytes("up_shop_prop_buy", sqlParam, 210));
		}
	}
	public static void BuySpree(int spreeSN)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, spreeSN);
		Send(ByteConvert.JsonToBytes("up_shop_bag_buy", sqlParam, 210));
	}
	
	public static void GetShopCard()
	{
		string sqlParam = string.Format("{0},2,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_shop_char_get", sqlParam, 210));
	}
	
	public static void BuyCard(int index, int opt)
	{
		string sqlParam = string.Format("{0},{1},{2},2,@out", Access.user.userSN, index, opt);
		Send(ByteConvert.JsonToBytes("up_shop_char_buy", sqlParam, 210));
	}
	
	public static void RefreshCard(string opt)
	{
		string sqlParam = string.Format("{0},'{1}',2,@out", Access.user.userSN, Escape(opt));
		Send(ByteConvert.JsonToBytes("up_shop_char_renew", sqlParam, 210));
	}
	
	public static void PlayerRecharge(int par_sn, int money, string cpsName, string cpsOrder)
	{
		// The check code is computed from the same order id and amount that are sent; a Unix
		// timestamp is included alongside it.
		string sqlParam = string.Format("{0},{1},{2},'{3}',0,'{4}',{5},'{6}',1,@out", 
			Access.user.userSN, par_sn, money, Escape(cpsName), Escape(cpsOrder), GameData.GetUnixTimesTamp(), Escape(GameData.GetCheckCode(cpsOrder, money)));
		Send(ByteConvert.JsonToBytes("up_charge_proc2", sqlParam, 210));
	}
	
	public static void GetTypePlayerList(string type, int page)
	{
		// Type and page are sent together as one field, e.g. 'x|2'.
		string sqlParam = string.Format("{0},'{1}|{2}',1,@out", Access.user.userSN, Escape(type), page);
		Send(ByteConvert.JsonToBytes("up_get_player_rank", sqlParam, 210));
	}
	
	public static void PlayerMessage(string opt, string msg)
	{
		string sqlParam = string.Format("{0},'{1}','{2}',1,@out", Access.user.userSN, Escape(opt), Escape(msg));
		Send(ByteConvert.JsonToBytes("up_player_msg", sqlParam, 210));
	}
	
	public static void FriendOption(uint friendSN, string friendName, string opt)
	{
		string sqlParam = string.Format("{0},{1},'{2}','{3}',1,@out", Access.user.userSN, friendSN, Escape(friendName), Escape(opt));
		Send(ByteConvert.JsonToBytes("up_player_fans", sqlParam, 210));			
	}
	
	public static void GetOnlineReward()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_give_online_rw", sqlParam, 210));	
	}
	
	public static void GetLivenessData()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_get_player_live", sqlParam, 210));	
	}
	
	public static void GetLivenessReward(int point)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, point);
		Send(ByteConvert.JsonToBytes("up_give_live_rw", sqlParam, 210));	
	}
	
	public static void ClearCD(string category, string option = "clear")
	{
		string sqlParam = string.Format("{0},'{1}','{2}',1,@out", Access.user.userSN, Escape(category), Escape(option));
		Send(ByteConvert.JsonToBytes("up_player_cd_clear", sqlParam, 210));			
	}
	
	public static void PlaySlotMachine(string typeStr)
	{
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, Escape(typeStr));
		Send(ByteConvert.JsonToBytes("up_give_turn2_rw", sqlParam, 210));			
	}
	
	public static void PlayDial()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_give_turn1_rw", sqlParam, 210));
	}
	
	public static void GetUserCardInfo(uint userSN, ushort cardDBSN)
	{
		// Example: `userSN` 7 and `cardDBSN` 3 give the field '1|7|3'.
		string sqlParam = string.Format("{0},'{1}',1,@out", Access.user.userSN, "1|" + userSN + "|" + cardDBSN);
		Send(ByteConvert.JsonToBytes("up_get_char_info", sqlParam, 210));
	}
	
	public static void SignIn()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_get_sign_in", sqlParam, 210));
	}
	
	public static void PlayGamble(int money)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, money);
		Send(ByteConvert.JsonToBytes("up_slot_go", sqlParam, 210));
	}
	
	public static void GetMazeMap(int mapSN)
	{
		string sqlParam = string.Format("{0},{1},1,@out", Access.user.userSN, mapSN);
		Send(ByteConvert.JsonToBytes("up_secret_enter", sqlParam, 210));
	}
	
	public static void GetMazeGo()
	{
		string sqlParam = string.Format("{0},1,@out", Access.user.userSN);
		Send(ByteConvert.JsonToBytes("up_secret_go", sqlParam, 210));
	}
	
	#endregion
	
	#region OnDispose
	
	/// <summary>
	/// Replies carry an Int32 result at offset 8, a 32-byte GB2312 procedure name at 12, and up to
	/// 640 bytes of GB2312 JSON at 44. Cases ending in `break` reach the `optionFlag` update at the
	/// end of the method; cases ending in `return` skip it and report through `gameStates` or set
	/// the flag themselves. Names missing from the switch still update the flag.
	/// </summary>
	private static void OnJsonMain()
	{
		Access.jsonResult = ByteConvert.BytesToInt32(buffer, 8);
		string cmd = ByteConvert.BytesToStrGB2312(buffer, 12, 32);
		string data = ByteConvert.BytesToStrGB2312(buffer, 44, 640);
		Debug.Log("result:" + Access.jsonResult + "   func:" + cmd + "  data:" + data);
		switch (cmd)
		{
			case "up_player_relogon":
				if (Access.jsonResult == 0)
				{
					Access.user = ByteConvert.JsonToStruct<UserInfo>(data);
				}
				else
				{
					Access.error.content = data;
				}
				break;
			case "up_player_logon":
				if (Access.jsonResult == 0)
				{
					Access.user = ByteConvert.JsonToStruct<UserInfo>(data);
					// Sub 0 ends an account login. Any other sub is a server login, which loads
					// local data, flags fast-registered users, requests cooldowns and queues
					// `LoginServer`.
					if (SubCmd == 0)
					{
						Access.isLogin = true;
						Access.signResult.signSN = 0;
						Access.signResult.signReward = null;
						gameStates.Enqueue(GameState.Login);	
					}
					else 
					{
						GameData.LoadUserData(Access.user.userSN);
						if(Access.fastReg)
						{
							GameData.UserData player = GameData.User;
							player.fastUser = 1;
							GameData.User = player;
						}
						Client.GetColdTime();
						gameStates.Enqueue(GameState.LoginServer);					
					}									
				}
				else 
				{
					ThrowError(data, 2);
				}
				return;
			case "up_player_reg":
				// Registration succeeds on a positive result, unlike most replies, which succeed
				// on 0.
				if (Access.jsonResult > 0)
				{
					Register reg = ByteConvert.JsonToStruct<Register>(data);
					Access.user = new UserInfo();
					Access.user.serverSN = reg.serverSN;
					Access.user.account = reg.account;
					Access.isLogin = true;
					gameStates.Enqueue(GameState.Login);
				}
				else 
				{
					ThrowError(data, 2);
				}
				return;
			case "up_char_tyro_select":
				if (Access.jsonResult == 0)
				{
					Access.tiroCard = ByteConvert.JsonToStruct<TiroCard>(data);
				}				
				else 
				{
					ThrowError(data, 2);
				}
				// Set here because the `return` below skips the update at the end of the method.
				Access.optionFlag = Access.jsonResult == 0 ? 1 : -1;
				return;
			case "up_get_player_cd":
				if (Access.jsonResult == 0)
				{
					Access.coldTime = ByteConvert.JsonToStruct<ColdTime>(data);					
					// Negative remaining counts from the server are clamped to 0.
					if (Access.coldTime.surplusDialCount < 0)
					{
						Access.coldTime.surplusDialCount = 0;
					}
					if (Access.coldTime.surplusSlotMachineCount < 0)
					{
						Access.coldTime.surplusSlotMachineCount = 0;
					}
				}
				else 
				{
					ThrowError(data, 0);
				}
				return;
			case "up_player_randname":
			case "up_player_change":
				if (Access.jsonResult == 0)
				{
					// Strips braces and quotes, so a payload of {"abc"} leaves abc.
					Access.nickName = data.Replace("{", string.Empty).Replace("}", string.Empty).Replace("\"", string.Empty);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_player_info":
				if (Access.jsonResult == 0)
				{
					Access.userUpdate = ByteConvert.JsonToStruct<UserInfoUpdate>(data);
					// Only VIP level, gold and copper are copied into `user`; the other fields
					// stay in `userUpdate`.
					Access.user.vip = (byte)Access.userUpdate.vipLv;
					Access.user.gold = Access.userUpdate.gold;
					Access.user.copper = Access.userUpdate.copper;
					gameStates.Enqueue(GameState.UserInfoUpdate);
				}
				else 
				{
					ThrowError(data, 0);
				}
				return;
			case "up_give_firstrmb":
				if (Access.jsonResult == 0)
				{
					Access.firstRecharge = ByteConvert.JsonToStruct<FirstRechargeRewarw>(data);
					Access.user.gold = Access.firstRecharge.gold;
					Access.user.copper = Access.firstRecharge.copper;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			
			case "up_excode_use":
				if (Access.jsonResult == 0)
				{
					Access.error.content = data;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			
			case "up_get_player_rank":
				if (Access.jsonResult == 0)
				{
					Access.playerList = ByteConvert.JsonToStruct<GetPlayerList>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_player_msg":
				if (Access.jsonResult == 0)
				{
					Access.messages = ByteConvert.JsonToStruct<UserMessagePage>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_player_fans":
				if (Access.jsonResult != 0)
				{
					ThrowError(data, 0);
				}
				break;
			case "up_give_online_rw":
				if (Access.jsonResult == 0)
				{
					Access.mOnlineReward = ByteConvert.JsonToStruct<OnlineReward>(data);
					// Online and liveness rewards are added to the totals, whereas most shop and
					// play replies overwrite the totals with the server's values.
					Access.coldTime.onlineColdTIme = Access.mOnlineReward.cd;
					Access.user.copper += Access.mOnlineReward.coin;
					Access.user.gold += Access.mOnlineReward.gold;
					Access.user.score += Access.mOnlineReward.score;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_player_live":
				if (Access.jsonResult == 0)
				{
					Access.livenessData = ByteConvert.JsonToStruct<LivenessData>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_give_live_rw":
				if (Access.jsonResult == 0)
				{
					Access.livenessReward = ByteConvert.JsonToStruct<LivenessReward>(data);
					Access.user.copper += Access.livenessReward.copper;
					Access.user.gold += Access.livenessReward.gold;
					Access.user.score += Access.livenessReward.score;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
				
			case "up_player_cd_clear":
				// A result of 1 also applies the new gold, but the end of the method sets
				// `optionFlag` to -1 because only 0 counts as success there.
				if (Access.jsonResult == 0 || Access.jsonResult == 1)
				{
					Access.clearCdResult = ByteConvert.JsonToStruct<ClearCdResult>(data);
					Access.user.gold = Access.clearCdResult.gold;
				}
				else if (Access.jsonResult == 12)
				{
					ThrowError(data, 12);
				}
				else
				{
					ThrowError(data, 0);
				}
				break;
			case "up_give_turn2_rw":
				if (Access.jsonResult == 0)
				{
					Access.playResult = ByteConvert.JsonToStruct<PlayResult>(data);
					Access.user.copper = Access.playResult.copper;
					Access.user.gold = Access.playResult.gold;
					Access.coldTime.surplusSlotMachineCount = Access.playResult.surplusPlayCount;
				}
				else if (Access.jsonResult == 12)
				{
					ThrowError(data, 12);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_give_turn1_rw":
				if (Access.jsonResult == 0)
				{
					Access.playResult = ByteConvert.JsonToStruct<PlayResult>(data);
					Access.user.copper = Access.playResult.copper;
					Access.user.gold = Access.playResult.gold;
					Access.coldTime.surplusDialCount = Access.playResult.surplusPlayCount;
				}	
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_char_info":
				if (Access.jsonResult == 0)
				{
					Access.selectData = ByteConvert.JsonToStruct<CardData>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_sign_in":
				if (Access.jsonResult == 0)
				{
					Access.signResult = ByteConvert.JsonToStruct<SignResult>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_slot_go":
				if (Access.jsonResult == 0)
				{
					Access.gambleResult = ByteConvert.JsonToStruct<GambleResult>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			//--Cards--
			case "up_get_player_char":
				// A failure here raises no error; only `optionFlag` becomes -1.
				if (Access.jsonResult == 0)
				{
					Access.cardPage = ByteConvert.JsonToStruct<CardPage>(data);
				}
				break;
			case "up_player_deck_get":
				if (Access.jsonResult == 0)
				{
					Access.group = ByteConvert.JsonToStruct<CardGroup>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_player_deck_set":
				if (Access.jsonResult != 0)
				{
					ThrowError(data, 0);
				}
				else 
				{
					gameStates.Enqueue(GameState.SetGroup);
				}
				return;
			case "up_char_up":
				if (Access.jsonResult == 0)
				{
					Access.upCardResult = ByteConvert.JsonToStruct<UpgradeCard>(data);
					if (Access.upCardResult.status == 0 || Access.upCardResult.status == 1)
					{
						Access.user.copper = Access.upCardResult.copper;
						Access.user.gold = Access.upCardResult.gold;
					}
					// Slot 3 of both cooldown arrays receives the upgrade data, so those arrays
					// must already be filled by an earlier cooldown reply.
					Access.coldTime.coldTime[3] = Access.upCardResult.coldTime;
					Access.coldTime.coldLimit[3] = Access.upCardResult.canUpgrade;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_char_skill_refine":
				if (Access.jsonResult == 0)
				{
					Access.reSkillResult = ByteConvert.JsonToStruct<ReSkillCard>(data);
				}
				else if (Access.jsonResult == 13)
				{
					ThrowError(data, 13);
				}
				else
				{
					ThrowError(data, 0);
				}
				break;
			case "up_char_skill_save":
				if (Access.jsonResult != 0)
				{
					ThrowError(data, 0);
				}
				break;
			case "up_char_reclaim":
				if (Access.jsonResult == 0)
				{
					Access.sellCardResult = ByteConvert.JsonToStruct<ReclaimCardResult>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_option":
				if (Access.jsonResult == 0)
				{
					Access.strengthen = ByteConvert.JsonToStruct<StrengthenInfo>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_char_raise":
				if (Access.jsonResult == 0)
				{
					Access.upStar = ByteConvert.JsonToStruct<CardUpStarResult>(data);
					Access.user.copper = Access.upStar.copper;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
				
			case "up_char_sacrifice":
				if (Access.jsonResult == 0)
				{
					Access.sacrifice = ByteConvert.JsonToStruct<CardSacrificeResult>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_player_trea":
				if (Access.jsonResult == 0)
				{
					Access.treasureInfo = ByteConvert.JsonToStruct<TreasureInfo>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			//---TreasureOption---
			case "up_player_trea":
				if (Access.jsonResult == 0)
				{
					Access.treasureOption = ByteConvert.JsonToStruct<TreasureOption>(data);
					Access.user.equip = Access.treasureOption.equip;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			//---Backpack---
			case "up_get_player_props":
				if (Access.jsonResult == 0)
				{
					Access.mBackpack = ByteConvert.JsonToStruct<Backpack>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;	
			case "up_player_props_use2":
				if (Access.jsonResult == 0)
				{
					Access.usePropsResult = ByteConvert.JsonToStruct<UseProps>(data);
				}
				else if (Access.jsonResult == 13)
				{
					ThrowError(data, 13);
				}
				else
				{
					ThrowError(data, 0);
				}
				break;

			//---Battle---
			case "up_player_fight":
				if (Access.jsonResult == 0)
				{
					Access.battle = ByteConvert.JsonToStruct<BattleData>(data);

					// Example: copper 100 with `levelCopper` 30 adds 70; copper 20 with
					// `levelCopper` 30 adds 0.
					if (Access.battle.copper > Access.battle.levelCopper)
					{
						Access.battle.copper -= Access.battle.levelCopper;
					}
					else
					{
						Access.battle.copper = 0;
					}

					Access.user.copper += Access.battle.copper;
					Access.user.copper += Access.battle.copperEx;
					Access.user.score += Access.battle.score;
					Access.user.score += Access.battle.scoreEx;
					Access.user.exp += Access.battle.exp;
					Access.user.exp += Access.battle.expEx;
					Access.user.token = Access.battle.tokenNum;
					Access.user.life = Access.battle.userInfo[0].life;
					
					// Takes the third comma field of the stored request, which is the quoted
					// battle data. Example: "5,8,'2',2,@out" gives "2". Battle data that itself
					// contains a comma yields only the text before that comma.
					string battleData = Access.reBattleData.Split(',')[2].Replace("'", string.Empty);
					
					UnityEngine.Debug.Log(Access.reBattleData);
					
					// Battle data of "0" or "2", or starting with "3|", triggers a cooldown
					// refresh.
					if (battleData == "0" || battleData == "2"|| battleData.StartsWith("3|"))
					{
						Client.GetColdTime();
					}	

					gameStates.Enqueue(GameState.Battle);
				}
				else if ( Access.jsonResult == 11 ) 
				{
					ThrowError(data, 11);
				}
				else if (Access.jsonResult == 13)
				{
					// Result 13 is reported with error code 129, not 13.
					ThrowError(data, 129);
				}
				else 
				{
					ThrowError(data, 0);
				}
				return;
			//---PlayerList---
			case "up_get_player_lst":
				if (Access.jsonResult == 0)
				{
					Access.playerList = ByteConvert.JsonToStruct<GetPlayerList>(data);
				}
				else if (Access.jsonResult == 11)
				{
					ThrowError(data, 11);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_player_glv_star":
				if (Access.jsonResult == 0)
				{
					Access.levelRecord = ByteConvert.JsonToStruct<MapRecord>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			case "up_get_boss_info":
                if (Access.jsonResult == 0)
                {
                    Access.mFightBossInfo = ByteConvert.JsonToStruct<FightBossInfo>(data);
                }
                else
                {
                    ThrowError(data, 0);
                }
                break;
			//---Shop---
			case "up_shop_prop_buy":
				if (Access.jsonResult == 0)
				{
					Access.buyResult = ByteConvert.JsonToStruct<BuyResult>(data);
					Access.user.copper = Access.buyResult.copper;
					Access.user.gold = Access.buyResult.gold;
				}
				else if (Access.jsonResult == 12)
				{
					ThrowError(data, 12);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
				
			case "up_score_shop_buy":
				if (Access.jsonResult == 0)
				{
					Access.scoreBuyResult = ByteConvert.JsonToStruct<ScoreBuyResult>(data);
					Access.user.score = Access.scoreBuyResult.score;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
				
			case "up_shop_bag_buy":
				if (Access.jsonResult == 0)
				{
					Access.user.gold = ByteConvert.JsonToStruct<BuySpreeResult>(data).gold;
				}
				else if (Access.jsonResult == 12)
				{
					ThrowError(data, 12);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;			
				
			case "up_shop_char_get":
			case "up_shop_char_renew":
				if (Access.jsonResult == 0)
				{
					Access.shopCardList = ByteConvert.JsonToStruct<ShopCardList>(data);
					Access.user.copper = Access.shopCardList.copper;
				}
				else if (Access.jsonResult == 13)
				{
					ThrowError(data, 13);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
				
			case "up_shop_char_buy":
				if (Access.jsonResult == 0)
				{
					Access.buyCardResult = ByteConvert.JsonToStruct<BuyCardResult>(data);
					Access.user.gold = Access.buyCardResult.gold;
					Access.user.copper = Access.buyCardResult.copper;
				}
				else if (Access.jsonResult == 12)
				{
					ThrowError(data, 12);
				}

				else if (Access.jsonResult == 127)
				{
					// Result 127 only stores the message: no Error event is queued, and the flag
					// at the end becomes -1.
					Access.error.content = data;
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
			//--Recharge--
			case "up_charge_proc2":
				if (Access.jsonResult == 0)
				{
					Access.mRechargeResult = ByteConvert.JsonToStruct<RechargeResult>(data);
					Access.user.gold = Access.mRechargeResult.allGlod;
					Access.user.vip = (byte)Access.mRechargeResult.vipLevel;
					gameStates.Enqueue(GameState.Recharge);
				}
				else 
				{
					ThrowError(data, 0);
				}
				return;
				
			
			case "up_secret_enter":
				if (Access.jsonResult == 0)
				{
					Access.mMazeMap = ByteConvert.JsonToStruct<MazeMap>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
				
			case "up_secret_go":
				if (Access.jsonResult == 0)
				{
					Access.mMazeGo = ByteConvert.JsonToStruct<MazeGo>(data);
				}
				else 
				{
					ThrowError(data, 0);
				}
				break;
		}
		// Reached only by cases ending in `break` and by unknown names: 0 means success (1),
		// anything else means -1.
		Access.optionFlag = Access.jsonResult == 0 ? 1 : -1;
	}
	#endregion
	
	private static void Send(byte[] data)
	{			
		try
		{
			// Runs on whichever thread calls it, including the timer and socket threads.
			client.Send(data);
		} catch (Exception err)
		{
			// Any failure, including sending before a socket exists, queues a connection error
			// with code 1 and tears the whole session down.
			ThrowError("网络连接发生错误，请重新连接", 1);
			Debug.Log(err.Message);
			Close();
		}
	}
	
	#region Property
	
	public static ushort MainCmd 
	{
		// Reads the last parsed header, so the value is current only while a packet is being
		// dispatched.
		get {return packHead.command.main;}
	}
	
	public static ushort SubCmd 
	{
		get {return packHead.command.sub;}
	}
	
	public static float CurTimeOut 
	{
		get {return timeOut;}
	}
	
	public static bool IsClose 
	{
		// True if the socket or either thread is missing or stopped, so a session counts as open
		// only after both `Connect` and `StartTimeOut` have run.
		get {return (client == null || timerThread == null || socketThread == null || !client.Connected || !timerThread.IsAlive || !socketThread.IsAlive);}
	}

	#endregion
	
	private static int GetPlatformSN()
    {
        // The value returned here (1, 2 or 0) is sent as the platform index in login and register
        // requests.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return 1;
            case RuntimePlatform.IPhonePlayer:
                return 2;
            default:
                return 0;
        }
    }
}
