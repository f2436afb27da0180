// The WW Flyers player: boots the headless engine on the game assembly and runs its frames in real time until Quit.
using System;
using System.Reflection;
using UnityEngine.Headless;

static class Program
{
    static int Main(string[] args)
    {
        Engine.Boot(Assembly.Load("Assembly-CSharp"), args, Environment.GetEnvironmentVariable("WWFLYERS_DATA"));
        Engine.Run(60);
        Engine.Shutdown();
        return 0;
    }
}
