/// <summary>
/// Names the three kinds of CalDAV resource: event, task and collection.
/// </summary>
public enum CalDavResourceType : int
{
    Event = 0,
    Task = 1,
    Collection = 2,
}
