[System.Serializable]
public class PurchaseRcApiResponse
{
    public bool ok;
    public string error;
}
