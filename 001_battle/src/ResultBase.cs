/// <summary>
/// Fields shared by every reply RestClient decodes: the maintenance window start and end.
/// </summary>
public class ResultBase {
	public long maintenanceStart;
	public long maintenanceEnd;
}
