/// <summary>
/// Result of CQConnectorInterface.CheckandGetFMDependants: key tells whether the dependents have
/// to be resolved, value holds the dependent paths.
/// </summary>
public class CustomPair : java.lang.Object
{
    public bool key;
    public java.util.List value;
}
