/*
 * xUnit facts that rebuild the example level each time, which first unloads the previous fact's
 * objects and coroutines. They drive the block through Program.Command or PlayerMovement's calls,
 * then check the Level.State text, the block's pose, or the sound clones that Sounds finds by
 * their "(Clone)" suffix.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's rules, played on the example's level through the stand-in's frames.
public class GameTests
{
    /// <summary>
    /// "Shut" means the downward probe at x 6 hits the door. Turned back to identity, the door's
    /// box spans x 5.5 to 6.5 with its top at y -0.5; hanging at -90 it spans only x 5.5 to 5.6, so
    /// the probe misses.
    /// </summary>
    const string AtStart = "block (0,0,0) (0,1,0), trapdoor open";
    const string OnButton = "block (3,1,0) (3,0,0), trapdoor shut";

    static Level StartLevel()
    {
        Level level = Level.Build();
        Level.Run(1f / 60f);
        return level;
    }

    static string Play(Level level, params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.True(Program.Command(level, command));
        }
        return level.State();
    }

    static AudioSource[] Sounds(string prefabName)
    {
        return Object.FindObjectsOfType<AudioSource>().Where(sound => sound.gameObject.name == prefabName + "(Clone)").ToArray();
    }

    [Fact]
    public void TheBlockIgnoresMovesUntilTheLevelStarts()
    {
        // No frame has run yet, so GameStateManager.Start has not called HandleLevelStarted, and
        // this first move is dropped.
        Level level = Level.Build();
        level.player.MoveRight();
        Level.Run(1f);
        Assert.Equal(AtStart, level.State());
        level.player.MoveRight();
        Level.Run(1f);
        Assert.Equal("block (1,0,0) (2,0,0), trapdoor open", level.State());
    }

    [Fact]
    public void ArrowsRollTheBlockOverAnEdgeOntoTheGridWithTheirSounds()
    {
        Level level = StartLevel();
        Assert.Equal("block (1,0,0) (2,0,0), trapdoor open", Play(level, "right"));
        Assert.Equal(new Vector3(1f, 0f, 0f), level.player.transform.position);
        // A roll right is a -90 turn about z, which eulerAngles wraps to 270; exact equality
        // requires the pose to land on the grid.
        Assert.Equal(new Vector3(0f, 0f, 270f), level.player.transform.eulerAngles);
        Assert.Single(Sounds("Scrape"));
        Assert.Single(Sounds("Hit"));
        Assert.Equal(AtStart, Play(level, "left"));
    }

    [Fact]
    public void ASwipeRollsTheWayOfTheDragAndAShortOneDoesNothing()
    {
        Level level = StartLevel();
        Assert.Equal("block (1,0,0) (2,0,0), trapdoor open", Play(level, "swipe 60 5"));
        Assert.Equal("block (1,0,0) (2,0,0), trapdoor open", Play(level, "swipe 4 3"));
        Assert.Equal(AtStart, Play(level, "swipe -50 10"));
        // A mostly vertical drag rolls toward +z, where there is no tile at (0,1), so only the
        // cubes' z is checked 0.4 s in.
        Level.Swipe(5f, 60f);
        Level.Run(0.4f);
        Assert.All(level.player.cubes, cube => Assert.True(cube.position.z > 0.5f));
    }

    [Fact]
    public void AnUnheldBlockFallsAndComesBackUprightAtItsStart()
    {
        Level level = StartLevel();
        level.player.MoveDown();
        Level.Run(1f);
        Assert.All(level.player.cubes, cube => Assert.True(cube.position.y < -1f && cube.position.z < -0.5f));
        Level.Run(5f);
        Assert.Equal(AtStart, level.State());
    }

    [Fact]
    public void TheButtonSwingsTheTrapdoorAndAFallPutsItBack()
    {
        Level level = StartLevel();
        Assert.Equal(OnButton, Play(level, "right", "right"));
        Assert.Single(Sounds("Click"));
        Assert.Equal("block (6,0,0) (6,1,0), trapdoor shut", Play(level, "right", "right"));
        Assert.Equal(AtStart, Play(level, "down"));
        Assert.Equal(OnButton, Play(level, "right", "right"));
        // Leaving the button and coming back presses it again, which toggles the door open. The
        // next two rolls then end upright over the gap at x 6, and the block falls back to the
        // start.
        Assert.Equal("block (3,1,0) (3,0,0), trapdoor open", Play(level, "left", "right"));
        Assert.Equal(AtStart, Play(level, "right", "right"));
    }

    [Fact]
    public void TheRotatorTurnsTheBlockOntoTheWayToTheGoalAndTheGoalAsksForTheNextLevel()
    {
        Level level = StartLevel();
        // The fifth roll ends lying on tiles 7 and 8. The rotator on tile 8 then turns the block a
        // quarter turn onto the line of tiles (8,0) and (8,1).
        Assert.Equal("block (8,0,1) (8,0,0), trapdoor shut", Play(level, "right", "right", "right", "right", "right"));
        Assert.Single(Sounds("Rotation"));
        level.player.MoveUp();
        Level.Run(1.5f);
        Assert.True(level.player.transform.position.y < -1f);
        Assert.Single(Sounds("Goal"));
        // Level 1 is asked for only a second later, because LoadNextLevel first waits
        // nextLevelDelay (2 s by default) of game time.
        Assert.Equal(0, Application.loadedLevel);
        Level.Run(1f);
        Assert.Equal(1, Application.loadedLevel);
    }

    [Fact]
    public void ForceMoveWaitsForTheRollAndIgnoresASecondCallWhileItWaits()
    {
        Level level = StartLevel();
        level.player.MoveRight();
        // Only the first ForceMove takes effect, adding a second roll right, so the block ends on
        // the button.
        level.player.ForceMove(PlayerMovement.PlayerMoveDirection.MOVE_X);
        level.player.ForceMove(PlayerMovement.PlayerMoveDirection.MOVE_NEG_X);
        Level.Run(2f);
        Assert.Equal(OnButton, level.State());
    }

    [Fact]
    public void TheAmbientSoundSpawnsAgainAndAgainWithinItsDelays()
    {
        StartLevel();
        List<float> spawnTimes = new List<float>();
        for (int frame = 0; frame < 1200; ++frame)
        {
            int spawned = Sounds("Wind").Length;
            Level.Run(1f / 60f);
            if (Sounds("Wind").Length > spawned)
            {
                spawnTimes.Add(Time.time);
            }
        }
        // Spawn times are known only to the frame, so each gap gets a little slack; the 1200
        // frames make 20 s.
        Assert.True(spawnTimes.Count >= 9);
        for (int i = 1; i < spawnTimes.Count; ++i)
        {
            Assert.InRange(spawnTimes[i] - spawnTimes[i - 1], 0.999f, 2.02f);
        }
    }

    [Fact]
    public void ARandomClipSoundPlaysOneOfItsClipsWhenSetToPlayOnAwake()
    {
        Level level = StartLevel();
        // Clones copy this field, so only the scrape clone plays. Both still pick a clip from
        // possibleClips, an array the shallow copy shares with the prefab.
        level.player.hitSound.GetComponent<AudioSource>().playOnAwake = false;
        Play(level, "right");
        AudioSource scrape = Assert.Single(Sounds("Scrape"));
        AudioSource hit = Assert.Single(Sounds("Hit"));
        Assert.Contains(scrape.clip, scrape.GetComponent<SetRandomAudioClip>().possibleClips);
        Assert.Contains(hit.clip, hit.GetComponent<SetRandomAudioClip>().possibleClips);
        Assert.True(scrape.isPlaying);
        Assert.False(hit.isPlaying);
    }
}
