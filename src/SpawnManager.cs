/// <summary>
/// Zombies alive from every SpawnSystem; spawners stop while aliveZombies has reached maxAlive
/// (0 or less: no limit).
/// </summary>
public static class SpawnManager
{
    public static int aliveZombies;
    public static int maxAlive;
}
