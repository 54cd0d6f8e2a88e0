// Stand-in for the Discord Game SDK's C# binding, only the members that DiscordScript calls. It
// stands for the Discord client: it keeps the activity set last and prints it as one line.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum CreateFlags
    {
        NoRequireDiscord = 1,
    }

    public enum Result
    {
        Ok = 0,
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityTimestamps Timestamps;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        internal readonly List<Action> callbacks = new List<Action>();
        public Activity activity;

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            this.activity = activity;
            string since = activity.Timestamps.Start == 0 ? "" : DateTimeOffset.FromUnixTimeSeconds(activity.Timestamps.Start).ToString(" | 'elapsed since' HH:mm:ss");
            Console.WriteLine($"Discord presence: {activity.Details} | {activity.State}{since}");
            callbacks.Add(() => callback(Result.Ok));
        }
    }

    public class Discord
    {
        readonly ActivityManager activityManager = new ActivityManager();

        public Discord(long clientId, ulong flags)
        {
        }

        public ActivityManager GetActivityManager() => activityManager;

        public void RunCallbacks()
        {
            Action[] pending = activityManager.callbacks.ToArray();
            activityManager.callbacks.Clear();
            foreach (Action callback in pending)
            {
                callback();
            }
        }
    }
}
