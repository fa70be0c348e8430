/*
 * The groups a quest can belong to: gameplay, social or decoration.
 */
namespace QuameVio.Lannodex
{
    public enum QuestGroup
    {
        gameplay,
        social,
        decoration
    }
}
