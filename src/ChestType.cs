/// <summary>The chests a reward comes in.</summary>
public enum ChestType
{
    None,
    NoChest,
    Wood,
    Silver,
    Gold,
    Jeweled,
    Rainbow,
    Hefty1,
    Hefty2,
    Hefty3
}
