using System;
using UnityEngine;

public class DiscordScript : MonoBehaviour
{
    //Discord rich presence: the menus and the match set State, Details and the timestamp type, then call UpdateRPC
    public long clientId;
    public bool EnabledDiscord;
    public string State;
    public string Details;
    public StampType TimestampsType;

    Discord.Discord discord;

    public enum StampType
    {
        Elapsed
    }

    void Start()
    {
        discord = new Discord.Discord(clientId, (UInt64)Discord.CreateFlags.NoRequireDiscord);
    }

    void Update()
    {
        discord.RunCallbacks();
    }

    public void UpdateRPC()
    {
        Discord.Activity activity = new Discord.Activity { State = State, Details = Details };
        if (TimestampsType == StampType.Elapsed)
        {
            activity.Timestamps.Start = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); //the elapsed timer starts now
        }
        discord.GetActivityManager().UpdateActivity(activity, result => { });
    }
}
