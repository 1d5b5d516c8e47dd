[System.Serializable]
public class AuthApiResponse
{
    public bool ok;
    public string token;
    public string error;
}
