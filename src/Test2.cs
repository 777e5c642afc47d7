/*
 * Waits one second after start, then starts ActiveAnima moving target by 500 on x.
 */
using UnityEngine;
using System.Collections;


public class Test2 : MonoBehaviour
{
       public Test test;
       public GameObject target;

	IEnumerator Start ()
       {

              yield return new WaitForSeconds(1);

              ActiveAnima.Begin(target, new Vector3(500f, 0, 0), ActiveAnima.Style.Move, 3);
	}

       void SendMsg()
       {
              print("success");
       }

}
