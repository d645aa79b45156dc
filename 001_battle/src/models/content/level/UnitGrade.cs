/*
 * Plain data record of an id with health, attack and speed grades.
 */
namespace models.content.level
{
	public class UnitGrade
	{
		public int id;
		public int healthGrade;
		public int attackGrade;
		public int speedGrade;
	}
}
