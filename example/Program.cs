using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the host's part. It builds the editor's scene, then runs the stand-in player loop on
    /// standard input, so the program starts as Unity would start it.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            SceneBuilder.Build();
            Player.Run(Console.In);
        }
    }
}
