/*
 * Keeps one static instance, destroying the whole object of any later duplicate in Awake, and
 * writes the application version into a text label at start.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class StatCanvas : MonoBehaviour
{

    public static StatCanvas instance;
    public TMP_Text txtVersion;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    void Start()
    {
        txtVersion.text = "v " + Application.version;
    }
}
