/*
 * Scrolls a cloud prefab from startPos toward endPos, and once the current cloud is past halfway,
 * spawns a second cloud at startPos to take over, so the sky never empties.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudsLoop : MonoBehaviour
{
    public Vector3 startPos, endPos;
    public float speed;
    public GameObject clouds;
    public GameObject cloud, nextCloud;
    List<GameObject> cloudslist = new List<GameObject>();
    /// <summary>
    /// canAdd allows one follow-up cloud at a time; it is cleared on spawning and set again when a
    /// cloud is handed over or removed.
    /// </summary>
    bool canAdd = true;
    // Start is called before the first frame update
    void Start()
    {
        // The first cloud starts part way along, at startPos.x / 1.9; with startPos (20,0,0) and
        // endPos (-20,0,0) it sits at about x 10.5, which is 30.5 from the end, so the next cloud
        // spawns once that distance falls to 20.
        cloudslist.Add(Instantiate(clouds, new Vector3(startPos.x / 1.9f, startPos.y, startPos.z), Quaternion.identity));
    }

    private void Update()
    {
        if (Vector3.Distance(cloudslist[0].transform.position, endPos) > 1)
        {
            cloudslist[0].transform.position = Vector3.MoveTowards(cloudslist[0].transform.position, endPos, Time.deltaTime * speed);
        }


        if (Vector3.Distance(cloudslist[0].transform.position, endPos) <= Vector3.Distance(startPos, endPos) / 2 && canAdd)
        {
            nextCloud = Instantiate(clouds, startPos, Quaternion.identity);
            canAdd = false;
        }
        if(nextCloud != null)
        {
            if(Vector3.Distance(cloudslist[0].transform.position, endPos) <= 1)
            {
                Destroy(cloudslist[0]);
                canAdd = true;
                cloudslist[0] = nextCloud;
            }
            
        }
        if (nextCloud != null && Vector3.Distance(nextCloud.transform.position, endPos) > 1 && nextCloud)
        {
            nextCloud.transform.position = Vector3.MoveTowards(nextCloud.transform.position, endPos, Time.deltaTime * speed);
        }
        if(nextCloud != null)
        {
            if (Vector3.Distance(nextCloud.transform.position, endPos) <= 0.1f)
            {
                Destroy(nextCloud);
                canAdd = true;
            }
        }
        
    }
}
