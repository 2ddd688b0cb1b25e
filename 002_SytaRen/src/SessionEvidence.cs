/// <summary>
/// One piece of evidence from a session for a reading problem.
/// </summary>
public class SessionEvidence
{
}
