/// <summary>
/// Represents a link attribute; both constructors pass their arguments straight to
/// InteractiveObjectAttribut and add no state.
/// </summary>
public class InteractiveObjectLink : InteractiveObjectAttribut
{
    public InteractiveObjectLink(string t, string u) : base(t, u)
    {
    }

    public InteractiveObjectLink(string t, string u, int p) : base(t, u, p)
    {

    }
}
