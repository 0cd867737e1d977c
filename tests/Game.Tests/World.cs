using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world: no objects, time at zero, a fresh data folder.</summary>
public abstract class World : IDisposable {
    protected World() {
        Engine.Reset();
        Application.dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    }

    public void Dispose() => Engine.Reset();
}
