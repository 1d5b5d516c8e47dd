/*
 * Moves a networked player by its owner's input under server authority. The owning client sends
 * its axes by command, or writes them directly when it is also the server, and the server moves
 * the player. The server also picks a random color, which the SyncVar hook applies to the
 * material.
 */
using UnityEngine;
using Mirror;

public class Player : NetworkBehaviour
{
    [SerializeField] private float movingSpeed;
    [SyncVar] private Vector2 input;
    [SyncVar(hook = nameof(OnColorChanged))] private Color color;

    private void Start()
    {
        if (isServer)
        {
            SetPlayer();
        }

        if (isLocalPlayer)
        {
            FindObjectOfType<CameraFollower>().SetTarget(transform);
        }
    }

    void SetPlayer()
    {
        color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
    }
    
    void OnColorChanged(Color oldValue, Color newValue)
    {
        GetComponent<MeshRenderer>().material.color = newValue;
    }
    
    void Update() 
    {
        if (isLocalPlayer)
        {
            Vector2 _input = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
            if (isServer)
            {
                input = _input;
            }
            else CmdSetInput(_input);
        }

        if (isServer)
        {
            // The vertical axis drives Z, so the player moves on the X-Z plane.
            transform.Translate(new Vector3(input.x, 0f, input.y) * movingSpeed * Time.deltaTime);
        }
    }

    [Command]
    void CmdSetInput(Vector2 _input)
    {
        input = _input;
    }
}
