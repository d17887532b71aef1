using System;
using Microsoft.Xna.Framework;

namespace Frag_Your_Friends
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Components.Add(new VirtualGamePad(game));
                game.Run();
            }
        }
    }
}
