/// <summary>
/// One-letter codes selecting a map tooltip kind, with NOTHING for none.
/// </summary>
public struct MapToolTipType
{
    public const string NOTHING = "";
    public const string STGRAT = "G";
    public const string PORCHE = "P";
    public const string CROIX = "X";
}
