/*
 * Builds each Quest from its data and the save service that holds its progress.
 */
namespace QuameVio.Lannodex
{
    public static class QuestFactory
    {
        public static Quest GetQuest(QuestData data, LannodexSaveService saveService)
        {
            return new Quest(data, saveService);
        }
    }
}
