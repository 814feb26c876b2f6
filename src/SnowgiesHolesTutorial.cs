/*
 * Runs a fixed tutorial sequence: 1.5 seconds after start the first hole cover plays its hit
 * animation, and 2.2 seconds later the second cover plays its die animation.
 */
using UnityEngine;
using System.Collections;

public class SnowgiesHolesTutorial : MonoBehaviour {

    public HoleCoverTutorial cover1;
    public HoleCoverTutorial cover2;
   
   void Start () 
       {
           StartCoroutine(Animations());
       } 
       
       IEnumerator Animations()
       {
           yield return new WaitForSeconds(1.5f);
           
           cover1.HitAnim();
           
           yield return new WaitForSeconds(2.2f);
           
           cover2.DieAnim();
       }
}
