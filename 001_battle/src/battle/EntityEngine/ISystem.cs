/*
 * System contract: takes a BattleEngine, hears entity attach and detach events, and updates.
 */
namespace battle.EntityEngine
{
	public interface ISystem
	{
		void SetBattleEngine(BattleEngine battleEngine);
		void EntityAttached(Entity entity);
		void EntityDetached(Entity entity);
		void Update();
	}
}
