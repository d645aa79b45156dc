/*
 * Component contract with a get and set pair for its associated Entity.
 */
namespace battle.EntityEngine
{
	public interface IComponent
	{
		Entity GetEntity();
		void SetEntity(Entity entity);
	}
}
