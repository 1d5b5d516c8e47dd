using System;

public static class GameEvents
{
    public static Action<Puck> OnSelectedPuckChanged;
}
