/*
 * Runs the same cloud loop as a Mirror NetworkBehaviour: the server moves the clouds and spawns or
 * destroys them through NetworkServer, so clients see the same objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class CloudsLoopNetwork : NetworkBehaviour
{
    public Vector3 startPos, endPos;
    public float speed;
    public GameObject clouds;
    public GameObject cloud, nextCloud;
    [SyncVar]
    List<GameObject> cloudslist = new List<GameObject>();
    [SyncVar]
    bool canAdd = true;
   
        /// <summary>
        /// ServerCallback keeps this Update from running on clients; on the server it reads
        /// cloudslist[0], which OnStartServer fills, so that method must have run first.
        /// </summary>
        [ServerCallback]
        private void Update()
        {
            if (Vector3.Distance(cloudslist[0].transform.position, endPos) > 1)
            {
                cloudslist[0].transform.position = Vector3.MoveTowards(cloudslist[0].transform.position, endPos, Time.deltaTime * speed);
            }


            if (Vector3.Distance(cloudslist[0].transform.position, endPos) <= Vector3.Distance(startPos, endPos) / 2 && canAdd)
            {
                // Follow-up clouds start at startPos.x / 1.9 while the first starts at x 0; with
                // startPos (20,0,0) and endPos (-20,0,0) the first is already 20 from the end, the
                // halfway mark, so a second cloud spawns on the first server frame.
                nextCloud = Instantiate(clouds, new Vector3(startPos.x / 1.9f, startPos.y, startPos.z), Quaternion.identity);
                NetworkServer.Spawn(nextCloud);
                canAdd = false;
            }
            if (nextCloud != null)
            {
                if (Vector3.Distance(cloudslist[0].transform.position, endPos) <= 1)
                {
                    NetworkServer.Destroy(cloudslist[0]);
                    canAdd = true;
                    cloudslist[0] = nextCloud;
                }

            }
            if (nextCloud != null && Vector3.Distance(nextCloud.transform.position, endPos) > 1 && nextCloud)
            {
                nextCloud.transform.position = Vector3.MoveTowards(nextCloud.transform.position, endPos, Time.deltaTime * speed);
            }
            if (nextCloud != null)
            {
                if (Vector3.Distance(nextCloud.transform.position, endPos) <= 0.1f)
                {
                    Destroy(nextCloud);
                    canAdd = true;
                }
            }

        }

    public override void OnStartServer()
    {
        GameObject temp = Instantiate(clouds, new Vector3(0, startPos.y, startPos.z), Quaternion.identity);
        NetworkServer.Spawn(temp);
        cloudslist.Add(temp);
    }
    
}
