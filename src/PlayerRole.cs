public enum PlayerRole
{
    Villager,
    Mafia,
    Doctor,
    Wizard,
    Vengeful
}
