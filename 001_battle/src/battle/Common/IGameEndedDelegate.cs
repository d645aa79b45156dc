/*
 * Callback contract with one parameterless invoke method that returns nothing.
 */
namespace battle.Common
{
	public interface IGameEndedDelegate
	{
		void invoke();
	}
}
