/*
 * The difficulty levels a quest can carry, from easy to hard.
 */
namespace QuameVio.Lannodex
{
    public enum QuestDifficulty
    {
        easy,
        medium,
        hard
    }
}
