/*
 * Gives the two genders a character model can have.
 */
namespace QuameVio.Lannodex
{
    public enum NpcGender
    {
        MALE,
        FEMALE
    }
}
