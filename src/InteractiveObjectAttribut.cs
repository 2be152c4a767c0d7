/*
 * One element of an interactive object's window: its title, its address and its number.
 */
public class InteractiveObjectAttribut
{
    protected string title;
    protected string url;
    protected int number;

    public InteractiveObjectAttribut(string t, string u)
    {
        title = t;
        url = u;
    }

    public InteractiveObjectAttribut(string t, string u, int p)
    {
        title = t;
        url = u;
        number = p;
    }

    public string Title
    {
        get { return title; }
    }

    public string Url
    {
        get { return url; }
    }

    public int Number
    {
        get { return number; }
    }
}
