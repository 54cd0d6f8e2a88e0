/*
 * Checks that one frame lets AssignRole split ten players into three mafia, four villagers and a
 * single doctor, wizard and vengeful, leaving the player list unchanged, and that with seven
 * players p0 is not always a villager.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AssignRoleTests : GameTest
{
    [Fact]
    public void StartDrawsThreeMafiaADoctorAWizardAVengefulAndFourVillagers()
    {
        EngineHost.Reset();
        AssignRole roles = new GameObject("Roles").AddComponent<AssignRole>();
        string[] names = Enumerable.Range(0, 10).Select(i => "p" + i).ToArray();
        roles.players.AddRange(names);

        EngineHost.Frame();

        Assert.Equal(3, roles.mafia.Count);
        Assert.Equal(4, roles.villgers.Count);
        string[] all = roles.mafia.Concat(roles.villgers).Concat(new[] { roles.doctor, roles.wizard, roles.vengeful }).ToArray();
        Assert.Equal(names.OrderBy(n => n), all.OrderBy(n => n));
        Assert.Equal(names, roles.players);

        bool firstDrawn = false;
        // Each try runs Start on a fresh AssignRole; thirty draws make a false failure unlikely
        // unless p0 is always a villager.
        for (int i = 0; i < 30 && !firstDrawn; i++)
        {
            AssignRole seven = new GameObject("Seven").AddComponent<AssignRole>();
            seven.players.AddRange(names.Take(7));
            EngineHost.Frame();
            firstDrawn = !seven.villgers.Contains("p0");
        }
        Assert.True(firstDrawn);
    }
}
