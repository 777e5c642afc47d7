/*
 * Holds small Unity checks. A click plays the frame animation from its start, Test0 starts a
 * coroutine that prints before and after a two-second wait, and Test2 stops all coroutines on this
 * component. Text reads a text file, joins each address line with its following lines into one
 * entry, and writes the entries to another file, one per line.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Text.RegularExpressions;


public class Test:MonoBehaviour
{
       public Texture2D tex;
       public FrameAnimation anim;
       public MonoBehaviour t2;

	void Start () {
	}

       void OnClick()
       {
              // Plays the animation with both arguments at 0.
              anim.Play(0,0);
       }

       public void Test0()
       {
              StartCoroutine(Test1());
       }

       IEnumerator Test1()
       {
              print("begin");
              yield return new WaitForSeconds (2);
              print("end");
       }

       public void Test2()
       {
              // Also stops a Test1 still waiting, so "end" is never printed.
              StopAllCoroutines();
       }

       void Text()
       {
              byte[] bytes = FileHelper.ReadFile("d:/temp/http.txt");

              string text = Encoding.UTF8.GetString(bytes);
              text = text.Trim();
              string[] lines = text.Split('\n');
              List<string> ips = new List<string>();
              string oneAddr = string.Empty;

              Regex regex = new Regex("[0-9]");
              for (int i = 0; i < lines.Length; i++)
              {
                     lines[i] = lines[i].Replace("\n",string.Empty).Trim(' ');
                     // Skips blank lines and any line holding both a comma and a digit.
                     if (string.IsNullOrEmpty(lines[i])||(lines[i].Contains(",") && regex.IsMatch( lines[i]))) continue;
                     
                     if (lines[i].Contains(".") && lines[i].Contains(":"))
                     {
                            // An address is written out when the next one starts; the last one after the loop.
                            if (!string.IsNullOrEmpty(oneAddr)) ips.Add(oneAddr.Replace("\n",string.Empty));
                            // A line with both '.' and ':' starts an entry ending in '@'. HTTP or
                            // SOCKS lines are appended with '#', and other lines are appended as
                            // they are, so "a.b:1", "HTTP", "x" becomes "a.b:1@HTTP#x".
                            oneAddr = lines[i].Trim()+"@";
                     }
                     else if (lines[i].Contains("HTTP")||lines[i].Contains("SOCKS"))
                            oneAddr += lines[i].Trim() + "#";
                     else
                            oneAddr += lines[i].Trim();

              }
              if (!string.IsNullOrEmpty(oneAddr)) ips.Add(oneAddr.Replace("\n",string.Empty));

              text = string.Join("\n", ips.ToArray());
              FileHelper.WriteFile("d:/temp/http2.txt", Encoding.UTF8.GetBytes(text));
       }
}
