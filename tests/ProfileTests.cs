/*
 * Checks the account profile fetched over HTTP once a session is set, the changes posted back to
 * it, and the local profile file. Results are read from DBManager, the Profile panel and the log.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProfileTests : GameTest
{
    const string Profile = Menu + "Profile/";

    [Fact]
    public void TheProfileIsFetchedShownAndItsUsernameNamesTheLeader()
    {
        Host();
        Assert.Equal("Alice", Text(Lobby + "Name0"));
        Do("click " + Lobby + "Leave", "click " + Menu + "Play/Back", "click " + Menu + "Main/Profile");
        Assert.Equal(new[] { "Alice", "alice@example.com", "3", "250", "120 $" },
            new[] { "Username", "Email", "Level", "Exp", "Coins" }.Select(f => Text(Profile + f)));
        // The inventory is kept as one comma-separated string.
        Assert.Equal("knife,hat", DBManager.inv);
    }

    [Theory]
    [InlineData("abc123", "wrong", "password invalid")]
    [InlineData("nobody", "secret", "session invalid")]
    public void AWrongPasswordOrSessionLogsNotLoggedInAndFillsNothing(string session, string password, string error)
    {
        Start(session, password);
        Do("wait 0.1");
        Assert.Contains("Not Logged In. Error: " + error, Log);
        Assert.Null(DBManager.username);
        Assert.Null(DBManager.coins);
    }

    [Fact]
    public void ChangesArePostedThenTheProfileIsFetchedAgain()
    {
        Start("abc123");
        Do("wait 0.1", "call DBManager DBManager.addInv sword", "wait 0.1");
        Assert.Equal("knife,hat,sword", DBManager.inv);
        // Each change is posted and the profile is then fetched again, so after the wait DBManager
        // holds the server's values.
        Do("call DBManager DBManager.removeInv knife", "call DBManager DBManager.sendD coins 99", "wait 0.1");
        Assert.Equal("hat,sword", DBManager.inv);
        Assert.Equal("99", DBManager.coins);
        // An unknown field is rejected and an error is logged.
        Do("call DBManager DBManager.sendD gems 5", "wait 0.1");
        Assert.Contains("Error: An unknown error occured!", Log);
    }

    [Fact]
    public void TheProfileFileIsSavedAndLoadedOrTheGuestProfileIsGiven()
    {
        string file = Path.Combine(Application.persistentDataPath, "profile.mfdat");
        // With no saved file yet, loading gives the guest profile.
        Assert.Equal("GUEST_PLAYER", Data.LoadProfile().username);
        Data.SaveProfile(new ProfileData("Alice", 3, 250, 120));
        ProfileData loaded = Data.LoadProfile();
        Assert.Equal(("Alice", 3, 250, 120), (loaded.username, loaded.level, loaded.xp, loaded.cash));
        // A corrupt file also falls back to the guest profile instead of throwing.
        File.WriteAllText(file, "{ not json");
        Assert.Equal("GUEST_PLAYER", Data.LoadProfile().username);
    }
}
