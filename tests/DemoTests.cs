/*
 * Checks in the Demo scene that one second of axis input moves the player along x, with the camera
 * following five units above it.
 */
using UnityEngine;
using Xunit;

public class DemoTests : Harness
{
    [Fact]
    public void AxesMoveThePlayerAndTheCameraFollows()
    {
        Open("Demo");
        var player = Object.FindObjectOfType<Player>();
        var camera = Camera.main.transform;
        Do("keys 1 0", "wait 1");
        Assert.True(player.transform.position.x > 5);
        Assert.Equal(0, player.transform.position.z, 3);
        Assert.True(camera.position.x > 4);
        Assert.Equal(5, camera.position.y - player.transform.position.y, 3);
        Assert.NotEqual(new Material().color, player.GetComponent<MeshRenderer>().material.color);
    }
}
