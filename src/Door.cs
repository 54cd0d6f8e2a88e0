using UnityEngine;

public class Door : Interactable
{
    //animate the door opening and closing
    public bool doorOpen = false;
    public Animator houseAnimator;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public override void Interact()
    {
        //start animation of openning door and set to true if false, otherwise close
        doorOpen = !doorOpen;
        houseAnimator.SetBool("DoorIsOpen", doorOpen);
    }
}
