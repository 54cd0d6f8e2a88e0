/*
 * Holds a player's username, level, xp and cash as public fields that JsonUtility can serialize;
 * the parameterless constructor yields a guest profile with zeros.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ProfileData
{
    public string username;
    public int level;
    public int xp;
    public int cash;

    public ProfileData()
    {
        username = "GUEST_PLAYER";
        level = 0;
        xp = 0;
        cash = 0;
    }

    public ProfileData(string _username, int _level, int _xp, int _cash)
    {
        username = _username;
        level = _level;
        xp = _xp;
        cash = _cash;
    }
}
