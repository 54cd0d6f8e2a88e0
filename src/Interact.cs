/*
 * Each frame on the owning client, casts a ray from the camera along its forward direction, up to
 * maxDist and only against interactableLayer. When it hits an object with both Interactable and
 * Door, a prompt is shown over the door, and pressing E calls the door's Interact. The prompt text
 * follows the door's doorOpen flag. The prompt is hidden when the ray misses or when the hit
 * object has Interactable without Door. Update relies on interactUI having been found in
 * OnStartAuthority.
 */
using UnityEngine;
using Mirror;
using TMPro;
using Debug = UnityEngine.Debug;


public class Interact : NetworkBehaviour
{
    public Transform camera;
    public float maxDist;
    public LayerMask interactableLayer;
    public Transform interactUI;

    public override void OnStartAuthority()
    {
        // Looked up only for the owner, because Update returns early for every other copy.
        interactUI = GameObject.Find("HUD/GameHUD/Binds/Interact").transform; //Finds the objects in the game
    }

    void Update()
    {
        if (!hasAuthority) { return; } //Checks to see if the player owns this gameobject

        RaycastHit hit; //Gets the ray hit 

        if (Physics.Raycast(camera.transform.position, camera.transform.forward, out hit, maxDist, interactableLayer))
        { //raycast used to connect interactable objects to a gameobject
            
            if (hit.collider.gameObject.GetComponent<Interactable>())
            { //Checks if the ray collider is hitting an interactable object
                
                if(hit.collider.gameObject.GetComponent<Door>())
                { //Checks the ray collider if hitting a door 
                    
                    // GetKeyDown is true only on the frame the key goes down, so holding E calls
                    // Interact once.
                    if(Input.GetKeyDown("e"))
                    { //checks if u are pressing an interact key to open a door
                        hit.collider.gameObject.GetComponent<Door>().Interact(); //interacts with the object 
                    }
                    
                    if(!hit.collider.gameObject.GetComponent<Door>().doorOpen) 
                    { //checks to see if the door is closed and updates the button to instruct player
                        interactUI.GetComponent<TextMeshProUGUI>().text = "Press 'E' to Open Door";
                    }   
                    else 
                    { //checks to see if the door is open and updates the button to instruct player
                        interactUI.GetComponent<TextMeshProUGUI>().text = "Press 'E' to Close Door";
                    }

                    // The collider's bounds centre is set as a world position first. Its local
                    // position is then scaled by the canvas scale factor, and z is set to 0.
                    // Example: local (100, 50, z) with a scale factor of 2 becomes (200, 100, 0).
                    interactUI.position = hit.collider.bounds.center; //sets the position to be the pivot point of the objects collider
                    // The HUD is found by name again on every frame that a door is targeted.
                    float canvasScale = GameObject.Find("HUD").GetComponent<Canvas>().scaleFactor; //grabs a float that has the scaling of the canvas so the position of interact ui does not leave screen
                    interactUI.localPosition = new Vector3(interactUI.localPosition.x * canvasScale, interactUI.localPosition.y * canvasScale, 0); //gets the pivot position of an object to change screen with the canvas scaling
                    interactUI.gameObject.SetActive(true); //shows the interact button

                }
                else
                {
                    interactUI.gameObject.SetActive(false); //Turns off the interact ui if they are not looking at an interactable object
                }
            }

        }
        else
        {
            interactUI.gameObject.SetActive(false); //Turns off the interact ui if they are not looking at an interactable object
        }
    }
}
