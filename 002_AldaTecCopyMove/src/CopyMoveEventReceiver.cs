/*
 * Abstract receiver with two empty virtual transaction hooks; subclasses override only the ones
 * they need.
 */
namespace AldaTec.CopyMove
{
    public abstract class CopyMoveEventReceiver
    {
        public virtual void OnBeforeTransaction(CopyMoveEventProperties properties)
        {
        }

        public virtual void OnAfterTransaction(CopyMoveEventProperties properties)
        {
        }
    }
}
