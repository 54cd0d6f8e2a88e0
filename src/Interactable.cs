using UnityEngine;

//The purpose of this class is so that all objects that can be interacted with will share a same interface to inherit from
public abstract class Interactable : MonoBehaviour
{
    public abstract void Interact();
}
