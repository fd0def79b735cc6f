/*
 * Plain record of player progress; GameLogic saves and loads these fields in a fixed binary order.
 */
using System;

[Serializable]
public class PlayerData
{
    public bool _bNoAdsBought;
    public int _gamesPlayed;
    public int _highestScore;
    public int _enemiesKilled;
    public int _bulletsShot;
    public DateTime _lastLoginDate;
    public int _secondChancesCount;
}
