
/*
 * Pairs an entity id with a count.
 */
namespace models.user.queue
{
	public class EntityCount
	{
        public int id;
		public int count;
		public EntityCount()
		{
		}
	}
}
