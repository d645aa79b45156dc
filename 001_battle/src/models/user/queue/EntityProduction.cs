/*
 * Pairs an entity id with the time its production ends.
 */
namespace models.user.queue
{
	public class EntityProduction
	{
        public int id;
        public long productionEndTime;
		
		public EntityProduction()
		{
		}
	}
}
