/// <summary>
/// One step in the turn manager's action or reaction queue. PerformAction is called every frame
/// while the entry is at the front; it returns true once the entry is done and can be dequeued.
/// </summary>
public interface IActionQueueEntry
{
    bool PerformAction();
}
