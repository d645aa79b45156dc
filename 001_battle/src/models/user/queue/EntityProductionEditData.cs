/*
 * Bundles several queue edits into one object; each edit is an entity id paired with an integer
 * action code.
 */
namespace models.user.queue
{
    public class EntityProductionEditData
    {
        public QueueAction[] actions;

        public EntityProductionEditData(QueueAction[] actions)
        {
            this.actions = actions;
        }
    }

    public class QueueAction
    {
        public int id;
        public int action;

        public QueueAction(int id, int action)
        {
            this.id = id;
            this.action = action;
        }
    }
}
