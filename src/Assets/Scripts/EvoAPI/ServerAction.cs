/// <summary>
/// Field names are serialized as they stand, so renaming one changes the data format.
/// </summary>
[System.Serializable]
public class ServerAction {
    public int i;
    public int e;
    public int p;
    public int s;
    public int c;
    public int cc;
    public int t;
    public int a;
    public int d;
    public int pp;    // Personal Deck Player index
    public int ps;    // Personal deck index
    public int iaf;
}
