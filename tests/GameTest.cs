using System;
using UnityEngine;

/// <summary>
/// Each test starts a fresh run of the game: no objects, the clock at zero, Random seeded.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        EngineLoop.Reset();
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }
}
