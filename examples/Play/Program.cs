using System;
using UnityEngine;

// Plays the example level: one command a line on standard input, then 6 s of frames and the block's state.
public static class Program
{
    public static void Main()
    {
        Level level = Level.Build();
        // One frame first, so Start runs. Moves made before it are ignored.
        Level.Run(1f / 60f);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Command(level, line))
            {
                Console.WriteLine("unknown command: " + line);
            }
            else if (Application.loadedLevel != 0)
            {
                // Any other index means the goal asked for a load, and the level's objects are
                // already gone.
                Console.WriteLine("level complete: level " + Application.loadedLevel + " asked for");
                return;
            }
            else
            {
                Console.WriteLine(level.State());
            }
        }
    }

    // up, down, left and right as the on-screen arrows give them; swipe DX DY as a mouse drag.
    public static bool Command(Level level, string line)
    {
        string command = line.Trim();
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float dx = 0f;
        float dy = 0f;
        if (command == "up")
        {
            level.player.MoveUp();
        }
        else if (command == "down")
        {
            level.player.MoveDown();
        }
        else if (command == "left")
        {
            level.player.MoveLeft();
        }
        else if (command == "right")
        {
            level.player.MoveRight();
        }
        else if (words.Length == 3 && words[0] == "swipe" && float.TryParse(words[1], out dx) && float.TryParse(words[2], out dy))
        {
            Level.Swipe(dx, dy);
        }
        else
        {
            return false;
        }
        // Six seconds lets a roll, a fall and the return to the start finish before the state is
        // read.
        Level.Run(6f);
        return true;
    }
}
