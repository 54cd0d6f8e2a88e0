/*
 * Declares a component with no members, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class VoteMenuHandler : MonoBehaviour
{
    
}
