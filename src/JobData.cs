/// <summary>
/// A job building's state; the server keeps the job history, so nothing of it lives here yet
/// beyond the link to the entity.
/// </summary>
public class JobData : BaseComponentPersistentData
{
}
