/*
 * Picks six distinct names from players at random, turns three of them into mafia, and gives the
 * wizard, doctor and vengeful roles to the three left in selected; names never picked stay in
 * villgers.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssignRole : MonoBehaviour
{
    public List<string> players = new List<string>();
    public List<string> villgers = new List<string>();
    public List<string> selected = new List<string>();
    public List<string> mafia = new List<string>();

    public string vengeful, doctor, wizard;

    // Start is called before the first frame update
    void Start()
    {
        // villgers begins as a copy of players and loses each picked name, so players needs at
        // least six distinct names or the redraw loop below never ends.
        villgers = new List<string>(players);
        for (int i = 0; i < 6; i++)
        {
            int rand = -1;
            while (rand == -1)
            {
                rand = UnityEngine.Random.Range(0, players.Count);
                if (this.selected.Contains(players[rand]))
                {
                    rand = -1;
                }
            }
            if (!this.selected.Contains(players[rand]))
            {
                this.selected.Add(players[rand]);
                villgers.Remove(players[rand]);
            }
        }

        //Mafia
        for (int i = 0; i < 3; i++)
        {
            int rand = -1;
            while (rand == -1)
            {
                rand = UnityEngine.Random.Range(0, selected.Count);
                if (this.mafia.Contains(selected[rand]))
                {
                    rand = -1;
                }
            }
            if (!this.mafia.Contains(selected[rand]))
            {
                this.mafia.Add(this.selected[rand]);
                // Moving each mafia pick out of selected leaves exactly three names there for the
                // single roles.
                selected.Remove(this.selected[rand]);
            }
        }
        //Mafia
        //Wizard
        int wizardN = Random.Range(0, selected.Count);
        wizard = selected[wizardN];

        int medicN = 0;
        // The indices are now 0 to 2, so this redraws only when wizardN is 0; for example, wizardN
        // 2 leaves the doctor at index 0.
        while (medicN == wizardN && medicN <= 3)
        {
            medicN = Random.Range(0, selected.Count);
        }
        doctor = selected[medicN];

        int vengefulN = 0;
        // Redraws until the index differs from both; in that example 0 matches medicN, so it
        // rerolls until it gets 1.
        while (vengefulN == medicN && medicN <= 3 || vengefulN == wizardN && medicN <= 3)
        {
            vengefulN = Random.Range(0, selected.Count);
        }
        vengeful = selected[vengefulN];
    }

    // Update is called once per frame
    void Update()
    {

    }
}
