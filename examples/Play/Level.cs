using UnityEngine;

// The host's part of a scene: unloads what is loaded and builds the example level from the game's classes,
// setting their public fields as a scene would. Layer 8 is the level, layer 9 the block's cubes.
public class Level
{
    public const int LevelLayer = 8;
    public const int BlockLayer = 9;

    public PlayerMovement player;

    public static Level Build()
    {
        // Unloads any earlier level and sets loadedLevel to 0, which Program takes as not yet
        // complete.
        Application.LoadLevel(0);
        Level level = new Level();

        // Tiles sit at y -1 with tops at -0.5, under cubes at heights 0 and 1. x 3 and (8,0) come
        // below with the button and rotator, and x 6 is left for the trapdoor.
        Tile(0, 0);
        Tile(1, 0);
        Tile(2, 0);
        Tile(4, 0);
        Tile(5, 0);
        Tile(7, 0);
        Tile(8, 1);
        Tile(8, 2).tag = "Goal";

        // The hinge is the door's origin; as the scene has it the door hangs open from it, and a quarter turn shuts it.
        GameObject trapdoor = new GameObject("Trapdoor");
        trapdoor.layer = LevelLayer;
        // Open, the -90 turn puts the box centre at (5.55, -1.1), below the hole. Shut, at
        // rotation 0, it is at (6, -0.55) with its top at -0.5, level with the tiles.
        trapdoor.transform.position = new Vector3(5.5f, -0.6f, 0f);
        trapdoor.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
        BoxCollider door = trapdoor.AddComponent<BoxCollider>();
        door.center = new Vector3(0.5f, 0.05f, 0f);
        door.size = new Vector3(1f, 0.1f, 1f);
        trapdoor.AddComponent<Trapdoor>();

        WorldButton button = Tile(3, 0).AddComponent<WorldButton>();
        button.targets = new GameObject[] { trapdoor };
        button.clickSFX = Sound("Click");
        button.playerLayerMask = 1 << BlockLayer;

        RotatorBlock rotator = Tile(8, 0).AddComponent<RotatorBlock>();
        rotator.rotationDegrees = 90f;
        rotator.playerLayerMask = 1 << BlockLayer;
        rotator.rotationSFX = Sound("Rotation");

        GameObject block = new GameObject("Block");
        level.player = block.AddComponent<PlayerMovement>();
        level.player.cubes = new Transform[] { Cube(block, 0f), Cube(block, 1f) };
        // Midway between the cubes at heights 0 and 1.
        level.player.centerOfMass = Child(block, "CenterOfMass", 0.5f);
        // Layer 8 only, so the block's own cubes on layer 9 are outside it.
        level.player.levelMask = 1 << LevelLayer;
        level.player.moveSpeed = 300f;
        level.player.moveSpeedVariance = 100f;
        level.player.scrapeSound = Sound("Scrape", "scrape1", "scrape2");
        level.player.hitSound = Sound("Hit", "hit1", "hit2");
        level.player.goalSound = Sound("Goal");

        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        new GameObject("Ambience").AddComponent<RandomSoundSpawner>().audioToSpawn = Sound("Wind");
        return level;
    }

    public static void Run(float seconds)
    {
        // Whole frames of 1/60 s: 6 s is 360 frames and 0.4 s is 24.
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); ++i)
        {
            Engine.RunFrame(1f / 60f);
        }
    }

    // A mouse drag: the button goes down in one frame and up in the next.
    public static void Swipe(float dx, float dy)
    {
        // Input reads the button at the start of each frame, so it is set before each Run.
        Input.mousePosition = new Vector3(200f, 200f, 0f);
        Input.mouseButtonHeld = true;
        Run(1f / 60f);
        Input.mousePosition += new Vector3(dx, dy, 0f);
        Input.mouseButtonHeld = false;
        Run(1f / 60f);
    }

    public string State()
    {
        string text = "block";
        foreach (Transform cube in player.cubes)
        {
            Vector3 p = cube.position;
            text += $" ({Mathf.RoundToInt(p.x)},{Mathf.RoundToInt(p.y)},{Mathf.RoundToInt(p.z)})";
        }
        // Casts 1 unit down from (6,0,0). With no tile at x 6, only the shut door's top at -0.5
        // lies in reach.
        bool open = !Physics.Raycast(new Vector3(6f, 0f, 0f), -Vector3.up, 1f, 1 << LevelLayer);
        return text + ", trapdoor " + (open ? "open" : "shut");
    }

    static GameObject Tile(int x, int z)
    {
        GameObject tile = new GameObject("Tile");
        tile.layer = LevelLayer;
        tile.transform.position = new Vector3(x, -1f, z);
        tile.AddComponent<BoxCollider>();
        return tile;
    }

    static Transform Child(GameObject parent, string name, float height)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = new Vector3(0f, height, 0f);
        return child.transform;
    }

    static Transform Cube(GameObject block, float height)
    {
        Transform cube = Child(block, "Cube", height);
        cube.gameObject.layer = BlockLayer;
        cube.gameObject.AddComponent<BoxCollider>();
        return cube;
    }

    // A prefab: an inactive object with an AudioSource, and SetRandomAudioClip where it has clips to choose from.
    static GameObject Sound(string name, params string[] clipNames)
    {
        GameObject prefab = new GameObject(name);
        // Being inactive, the prefab is missed by FindObjectsOfType and the frame loop. Only its
        // clones, which come out active, are found.
        prefab.SetActive(false);
        prefab.AddComponent<AudioSource>();
        if (clipNames.Length > 0)
        {
            prefab.AddComponent<SetRandomAudioClip>().possibleClips = System.Array.ConvertAll(clipNames, clipName => new AudioClip { name = clipName });
        }
        return prefab;
    }
}
