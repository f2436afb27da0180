// Test helper: boots the game through the player's engine with its own data folder and steps frames with a fixed delta.
using System;
using System.IO;
using UnityEngine.Headless;
using Xunit;

namespace WWFlyers.Tests
{
    /// Tests that boot the engine run one at a time.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection { }

    public sealed class Game : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "wwtest-" + Guid.NewGuid().ToString("N"));

        public Game(params string[] args)
        {
            Engine.Boot(typeof(GameUI).Assembly, args, Data);
            Frames(2);
        }

        public static void Frames(int n, float dt = 0.02f)
        {
            for (int i = 0; i < n; i++) Engine.Step(dt);
        }

        /// Steps frames until done() holds, at most max frames; returns done().
        public static bool Until(Func<bool> done, int max = 3000, float dt = 0.02f)
        {
            for (int i = 0; i < max && !done(); i++) Engine.Step(dt);
            return done();
        }

        public void Dispose()
        {
            Engine.Shutdown();
            Person.Reset();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
