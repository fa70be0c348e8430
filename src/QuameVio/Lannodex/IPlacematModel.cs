namespace QuameVio.Lannodex
{
    /// <summary>The characters and decorations of a placemat, and the location it shows.</summary>
    public interface IPlacematModel
    {
        NpcPlacematData[] Npcs { get; set; }

        string LocationId { get; }
    }
}
