[System.Serializable]
public class AuthUserApiResponse
{
    public bool ok;
    public UserData user;
    public string error;
}
