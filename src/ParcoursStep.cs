/*
 * One step of a tour: the sound of its link (empty for a step without sound), with the name of
 * the step, the uid of the point of interest it leads to and its text.
 */
public class ParcoursStep : InteractiveObjectSound
{
    private string targetUid;
    private string text;

    public ParcoursStep(string n, string target, string link, string t) : base(n, link)
    {
        targetUid = target;
        text = t;
    }

    public string Name
    {
        get { return title; }
    }

    public string TargetUID
    {
        get { return targetUid; }
    }

    public string Text
    {
        get { return text; }
    }
}
