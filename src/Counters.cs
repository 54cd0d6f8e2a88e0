/*
 * Refreshes the FPS and ping labels every Delay seconds through a coroutine that starts a fresh
 * copy of itself after each wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class Counters : MonoBehaviour
{
    public Text FpsCounter;
    public Text PingCounter;

    public int Delay = 1;

    void Start()
    {
        StartCoroutine(StartCounting());
    }

    IEnumerator StartCounting()
    {
        // FPS comes from a single frame's unscaled delta, so 0.016 s gives 62 after the cast
        // truncates 62.5.
        int FPS = (int)(1 / Time.unscaledDeltaTime);
        FpsCounter.text = "FPS: " + FPS;
        
        {
            // rtt is in seconds, so 0.0456 becomes 46 ms; a value of 999 or more shows a fixed
            // 999ms label instead.
            double LocalPing = System.Math.Round(NetworkTime.rtt * 1000);
            if (LocalPing < 999)
            {
                PingCounter.text = "Ping: " + LocalPing + "ms";
            }
            else
            {
                PingCounter.text = "RTT: " + "999ms";
            }
        }

        yield return new WaitForSeconds(Delay);
        
        StartCoroutine(StartCounting());
    }
}
