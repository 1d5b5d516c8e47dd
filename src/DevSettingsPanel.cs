/*
 * Builds a developer panel of slider rows, one per GameManager tuning value, and writes each
 * slider change straight into GameManager.instance. The rows are created one second after Start
 * and take their starting values from GameManager.instance at that moment. A change flows from
 * DevOptionItem.OnChanged to the matching handler here, which writes the field and then raises the
 * static OnChanged.
 */
using System.Collections;
using UnityEngine;

public class DevSettingsPanel : MonoBehaviour
{
    /// <summary>
    /// The event carries no arguments, so listeners learn that some setting changed but not which
    /// one, and must reread GameManager.instance.
    /// </summary>
    public static System.Action OnChanged;
    public static DevSettingsPanel instance;
    public Transform contentParent;
    public DevOptionItem devOptionItemPrefab;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        StartCoroutine(CoroutinePopulate());
    }

    IEnumerator CoroutinePopulate()
    {
        // Waits one second of scaled game time, so a time scale of zero holds the rows back.
        yield return new WaitForSeconds(1);
        Populate();
    }

    /// <summary>
    /// Rows appear under contentParent in creation order, not in the numbering of the local
    /// variables. Setup runs before each handler is subscribed, so a row's starting value does not
    /// write back into GameManager.
    /// </summary>
    private void Populate()
    {
        // Puck Force
        DevOptionItem devOptionItem1 = Instantiate(devOptionItemPrefab, contentParent);
        devOptionItem1.Setup("Puck Force", 40, 120, GameManager.instance.puckForce);
        devOptionItem1.OnChanged += OnPuckForceChanged;

        // Puck Launch - Max Length
        DevOptionItem devOptionItem2 = Instantiate(devOptionItemPrefab, contentParent);
        devOptionItem2.Setup("Puck Launch Max Length", 1, 10, GameManager.instance.puckDragClampMax);
        devOptionItem2.OnChanged += OnPuckDragClampMaxChanged;
        
        // Puck Launch - Min Length
        DevOptionItem devOptionItem4 = Instantiate(devOptionItemPrefab, contentParent);
        devOptionItem4.Setup("Puck Launch Min Length", 0, 2, GameManager.instance.puckDragMinClamp);
        devOptionItem4.OnChanged += OnPuckDragClampMinChanged;
        
        // Ball Drag
        DevOptionItem devOptionItem5 = Instantiate(devOptionItemPrefab, contentParent);
        // The row labelled Ball Drag reads and writes ballMoveTime.
        devOptionItem5.Setup("Ball Drag", 0, 10, GameManager.instance.ballMoveTime);
        devOptionItem5.OnChanged += OnBallMoveTimeChanged;
        
        // Puck Mass
        DevOptionItem devOptionItem3 = Instantiate(devOptionItemPrefab, contentParent);
        devOptionItem3.Setup("Puck Mass", 1, 50, GameManager.instance.puckMass);
        devOptionItem3.OnChanged += OnPuckMassChanged;
        
        // Puck Drag
        DevOptionItem devOptionItem6 = Instantiate(devOptionItemPrefab, contentParent);
        devOptionItem6.Setup("Puck Drag", 0, 10, GameManager.instance.puckDrag);
        devOptionItem6.OnChanged += OnPuckDragChanged;
    }

    private void OnPuckForceChanged(float value)
    {
        GameManager.instance.puckForce = value;
        OnChanged?.Invoke();
    }

    private void OnPuckDragClampMaxChanged(float value)
    {
        GameManager.instance.puckDragClampMax = value;
        OnChanged?.Invoke();
    }
    
    private void OnPuckDragClampMinChanged(float value)
    {
        GameManager.instance.puckDragMinClamp = value;
        OnChanged?.Invoke();
    }

    private void OnBallMoveTimeChanged(float value)
    {
        GameManager.instance.ballMoveTime = value;
        OnChanged?.Invoke();
    }

    private void OnPuckMassChanged(float value)
    {
        GameManager.instance.puckMass = value;
        OnChanged?.Invoke();
    }

    private void OnPuckDragChanged(float value)
    {
        GameManager.instance.puckDrag = value;
        OnChanged?.Invoke();
    }
}
