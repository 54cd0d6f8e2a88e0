/*
 * Defines Start, Update and OnAnimatorMove with empty bodies. Because OnAnimatorMove exists, an
 * Animator on this object leaves root motion to it, and it applies none.
 */
using UnityEngine;

public class OnAnimationMove : MonoBehaviour
{
   
    void Start()
    {
        
    }

    void Update()
    {
        
    }
    void OnAnimatorMove() {
         
    }
}
