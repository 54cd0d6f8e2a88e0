using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

//this UI teletype script will simply create a loop of the print "." string to the text variable parameters
public class TeleType : MonoBehaviour
{
    public TextMeshProUGUI text;
    IEnumerator Start()
    {
        //store the default text first
        string textDefault = text.text;
        int counter = 3; //timer to check three "." each time before going back to the default text string

        while (true)
        {
            //add the "." string to the current text field
            text.text += ".";

            //check if counter hits zero
            if (counter == 0)
            {
                //set the text field back to default text
                text.text = textDefault;
                //reset the counter
                counter = 4;
            }

            counter--;

            //wait for 0.5 seconds before beginning the loop again
            yield return new WaitForSeconds(0.5f);
        }
    }
}
