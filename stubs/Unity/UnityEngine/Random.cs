// Stand-in for UnityEngine.Random: the game only names it in a using alias (GameRoom.cs), it calls nothing on it.
namespace UnityEngine
{
    public static class Random
    {
    }
}
