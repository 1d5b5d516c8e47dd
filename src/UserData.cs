[System.Serializable]
public class UserData
{
    public string username;
    public int cc;
    public int rc;
}
