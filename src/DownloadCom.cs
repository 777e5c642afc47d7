/*
 * Downloads a file with WebClient and shows its progress in a label and a texture's uvRect. The
 * WebClient callbacks write percent, totalBytes, err and done, and Update polls these each frame.
 * On success, Update installs the file at path and destroys this object. On failure it asks the
 * user, and DownLoadErr either restarts with the saved url and path or quits.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using UnityEngine;

public class DownloadCom:MonoBehaviour
{
	public UILabel text;
	public UITexture front;
	private string url=string.Empty;
	private string path=string.Empty;
	private int percent=0;
	private long totalBytes=0;
	private bool done=false;
	private bool err=false;
	private bool isDownload=false;
	private Rect curPer;

	private void Update ()
	{
		if(isDownload&&(totalBytes>0||done))
		{
			// Dividing by 1048576 gives megabytes, so 5242880 bytes shows as 5.00MB.
			text.text=percent+"% ("+(totalBytes/1048576.00f).ToString("f2")+"MB)";
			
			curPer=front.uvRect;
			// The width is the fraction done, so 40 percent shows 0.4 of the texture.
			curPer.width=percent/100f;
			front.uvRect=curPer;
		   
			if(done)
			{
				isDownload=false;
				if(err)
				{
					Messenger.Broadcast<string,SystemBoxStyle,Callback<bool>>(MessageType.SystemBoxEnter,"下载意外中断，您是否重新下载？",SystemBoxStyle.Choose,DownLoadErr);
				}
				else
				{
						if(!err)
						{
						SDKComponent.InstallAPK(path);
						}
						Destroy(gameObject);
				}
			}
		}
	}

	void DownLoadErr (bool flag)
	{
		if(flag)
			Download(url,path);
		else
			Application.Quit();
	}

	public void Download(string url,string path)
	{
		this.url=url;
		this.path=path;
		percent=0;
		totalBytes=0;
		done=false;
		err=false;

		// The folder is everything before the last slash; a path with no slash makes LastIndexOf
		// return -1 and Substring throw.
		string pathDic = path.Substring(0, path.LastIndexOf("/"));
		if (!Directory.Exists(pathDic))
		{
			Directory.CreateDirectory(pathDic);
		}

		 var httpClient = new WebClient();
		 httpClient.DownloadFileAsync(new Uri(url), path);

		httpClient.DownloadProgressChanged+= delegate(object sender, DownloadProgressChangedEventArgs arg) 
		{
			totalBytes=arg.TotalBytesToReceive;
			percent=arg.ProgressPercentage;
			Debug.Log(percent);
		};
		httpClient.DownloadFileCompleted+= delegate(object sender, AsyncCompletedEventArgs arg) 
		{
			// A cancelled download counts as a failure, just like an error.
			err=arg.Error!=null||arg.Cancelled;
			done=true;
		};
        isDownload=true;
	}
} 
