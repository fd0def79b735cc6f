public enum PickupType
{
    weapon
}
